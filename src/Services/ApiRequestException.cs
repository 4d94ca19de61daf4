/*
 * Exception for a failed API call that keeps the HTTP status, server error code, server message,
 * URL and raw body for callers to inspect.
 */
namespace EvroVan.Services;

public sealed class ApiRequestException : Exception
{
    public ApiRequestException(int? statusCode, string? errorCode, string? serverMessage, string url, string? rawBody)
        : base(BuildMessage(statusCode, serverMessage, url))
    {
        StatusCode = statusCode;
        ErrorCode = errorCode;
        ServerMessage = serverMessage;
        Url = url;
        RawBody = rawBody;
    }

    public int? StatusCode { get; }
    public string? ErrorCode { get; }
    public string? ServerMessage { get; }
    public string Url { get; }
    public string? RawBody { get; }

    /// <summary>
    /// The status and the server message are each added only when present. Example: status 404 with
    /// message "not found" gives "API request failed: HTTP 404 - not found (url)".
    /// </summary>
    private static string BuildMessage(int? statusCode, string? serverMessage, string url)
    {
        var message = "API request failed";
        if (statusCode.HasValue)
        {
            message += $": HTTP {statusCode}";
        }
        if (!string.IsNullOrWhiteSpace(serverMessage))
        {
            message += " - " + serverMessage;
        }

        return message + " (" + url + ")";
    }
}

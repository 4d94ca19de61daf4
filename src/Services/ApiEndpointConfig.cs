/*
 * Resolves the backend API base URL, preferring a value fetched from a remote config document,
 * then one cached on disk, then the built-in default. The resolved value is kept in memory, and a
 * semaphore serializes fetches so concurrent callers wait on one remote request instead of issuing
 * several. The cache file is written only from remote results, never from the cached or default
 * value. Every returned or stored URL is trimmed of surrounding whitespace and trailing slashes.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace EvroVan.Services;

public sealed class ApiEndpointConfig
{
    public const string DefaultApiBaseUrl = "https://api.acg.zendalin.example/api/v1";
    public const string RemoteConfigUrl = "https://app.zendalin.example/app.txt";
    public const string UpdateConfigUrl = "https://app.zendalin.example/node.txt";
    public const string AuthCallbackUri = "ninananticensor-pc://auth/callback";
    public const string PurchaseCallbackUri = "ninananticensor-pc://purchase/callback";

    private readonly string cachePath;
    /// <summary>
    /// Initial count 1 makes this a mutex that can be held across awaits around the
    /// fetch-and-assign step.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1, 1);
    /// <summary>
    /// Null until something is resolved. The constructor seeds it from the cache file, so a cached
    /// URL lets ResolveBackendBaseUrlAsync skip the remote fetch entirely.
    /// </summary>
    private string? backendBaseUrl;

    public ApiEndpointConfig(string appDataDirectory)
    {
        Directory.CreateDirectory(appDataDirectory);
        cachePath = Path.Combine(appDataDirectory, "api-endpoint.json");
        backendBaseUrl = LoadCachedBackendBaseUrl();
    }

    public async Task<string> ResolveBackendBaseUrlAsync(
        HttpClient client,
        CancellationToken cancellationToken = default)
    {
        // Fast path without taking the lock. Once set, the value changes only through
        // RefreshBackendBaseUrlAsync.
        if (!string.IsNullOrWhiteSpace(backendBaseUrl))
        {
            return backendBaseUrl;
        }

        await semaphore.WaitAsync(cancellationToken);
        try
        {
            // Checked again under the lock because another caller may have resolved the value
            // while this one was waiting.
            if (!string.IsNullOrWhiteSpace(backendBaseUrl))
            {
                return backendBaseUrl;
            }

            var remote = await FetchRemoteBackendBaseUrlAsync(client, cancellationToken);
            // Fallback order is remote, then cache, then default. For example, if the fetch fails
            // and no cache file exists, the result is the default URL with any trailing slash
            // removed.
            backendBaseUrl = remote ?? LoadCachedBackendBaseUrl() ?? NormalizeBaseUrl(DefaultApiBaseUrl);
            if (remote is not null)
            {
                CacheBackendBaseUrl(remote);
            }

            return backendBaseUrl;
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Unlike ResolveBackendBaseUrlAsync, this always fetches remotely, even when a value is
    /// already held, and replaces the field with the outcome.
    /// </summary>
    public async Task<string> RefreshBackendBaseUrlAsync(
        HttpClient client,
        CancellationToken cancellationToken = default)
    {
        await semaphore.WaitAsync(cancellationToken);
        try
        {
            var remote = await FetchRemoteBackendBaseUrlAsync(client, cancellationToken);
            backendBaseUrl = remote ?? LoadCachedBackendBaseUrl() ?? NormalizeBaseUrl(DefaultApiBaseUrl);
            if (remote is not null)
            {
                CacheBackendBaseUrl(remote);
            }

            return backendBaseUrl;
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Returns null on a non-success status, network error, cancellation or unusable content, so
    /// callers fall back rather than fail.
    /// </summary>
    private async Task<string?> FetchRemoteBackendBaseUrlAsync(HttpClient client, CancellationToken cancellationToken)
    {
        try
        {
            using var response = await client.GetAsync(RemoteConfigUrl, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var raw = await response.Content.ReadAsStringAsync(cancellationToken);
            return ParseBackendBaseUrl(raw);
        }
        catch
        {
            return null;
        }
    }

    private static string? ParseBackendBaseUrl(string raw)
    {
        try
        {
            // Primary path: parse the body as JSON and read its backendBaseUrl string.
            var value = JsonNode.Parse(raw)?["backendBaseUrl"]?.GetValue<string?>();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return NormalizeBaseUrl(value);
            }
        }
        catch (JsonException)
        {
        }

        // Used when the body is not valid JSON or lacks a non-blank value: the regex captures the
        // quoted backendBaseUrl value and allows backslash-escaped characters inside the quotes.
        var match = Regex.Match(raw, "\"backendBaseUrl\"\\s*:\\s*\"((?:\\\\.|[^\"\\\\])*)\"", RegexOptions.Singleline);
        if (!match.Success)
        {
            return null;
        }

        // Only the escaped-slash sequence is unescaped here. Any other escape in the captured text
        // is kept as written.
        return NormalizeBaseUrl(match.Groups[1].Value.Replace("\\/", "/"));
    }

    private void CacheBackendBaseUrl(string value)
    {
        var root = new JsonObject
        {
            ["backendBaseUrl"] = NormalizeBaseUrl(value),
        };
        // Replaces the whole cache file. A write error propagates to whichever of Resolve or
        // Refresh called this.
        File.WriteAllText(cachePath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    private string? LoadCachedBackendBaseUrl()
    {
        if (!File.Exists(cachePath))
        {
            return null;
        }

        try
        {
            // Any read or parse failure yields null, so a damaged cache falls through to the
            // default.
            var root = JsonNode.Parse(File.ReadAllText(cachePath));
            var value = root?["backendBaseUrl"]?.GetValue<string?>();
            return string.IsNullOrWhiteSpace(value) ? null : NormalizeBaseUrl(value);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Example: " a/b// " becomes "a/b".
    /// </summary>
    private static string NormalizeBaseUrl(string value) => value.Trim().TrimEnd('/');
}

/*
 * Builds an HttpClient on a new SocketsHttpHandler limited to TLS 1.2 with renegotiation allowed.
 * The timeout is 100 seconds unless the caller supplies one.
 */
using System.Net.Http;
using System.Security.Authentication;

namespace EvroVan.Services;

internal static class NetworkHttpClientFactory
{
    public static HttpClient Create(TimeSpan? timeout = null)
    {
        var handler = new SocketsHttpHandler
        {
            SslOptions = { AllowRenegotiation = true, EnabledSslProtocols = SslProtocols.Tls12 },
        };

        return new HttpClient(handler) { Timeout = timeout ?? TimeSpan.FromSeconds(100) };
    }
}

/*
 * Tests the order in which ApiEndpointConfig resolves the backend address: first the remote
 * config, then the cached api-endpoint.json, and last DefaultApiBaseUrl. Requests go through a
 * fake HttpMessageHandler that answers only the remote config address and counts calls, so each
 * test can tell whether the remote was asked. xUnit creates a new class instance for each test, so
 * every test gets a fresh temporary folder, and Dispose deletes it.
 */
using System.Net;
using EvroVan.Services;
using Xunit;

namespace EvroVan.Tests;

public sealed class ApiEndpointConfigTests : IDisposable
{
    /// <summary>
    /// A new GUID for each instance keeps cache files from leaking between tests.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "evrovan-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose() => Directory.Delete(folder, recursive: true);

    [Fact]
    public async Task ResolvesRemoteUrlCachesItAndReusesTheCacheWhenTheRemoteFails()
    {
        var remote = new RemoteConfigServer(_ => Answer(HttpStatusCode.OK, "{\"backendBaseUrl\": \"  https://api.one.example/api/v1/ \"}"));
        var url = await new ApiEndpointConfig(folder).ResolveBackendBaseUrlAsync(new HttpClient(remote));
        Assert.Equal("https://api.one.example/api/v1", url);
        Assert.Equal(1, remote.Calls);
        Assert.Contains("https://api.one.example/api/v1", File.ReadAllText(Path.Combine(folder, "api-endpoint.json")));

        var failing = new RemoteConfigServer(_ => Answer(HttpStatusCode.InternalServerError, ""));
        // A new instance over the same folder returns the cached address. Calls stays 0, so once a
        // cache file exists the remote is not contacted during resolve.
        Assert.Equal("https://api.one.example/api/v1", await new ApiEndpointConfig(folder).ResolveBackendBaseUrlAsync(new HttpClient(failing)));
        Assert.Equal(0, failing.Calls);
    }

    [Fact]
    public async Task ReadsTheFieldFromABodyThatIsNotValidJson()
    {
        // The body is not valid JSON and its slashes are escaped as \/. The field is still read
        // and unescaped, and the trailing slash is dropped.
        var remote = new RemoteConfigServer(_ => Answer(HttpStatusCode.OK, "config: {\"backendBaseUrl\" : \"https:\\/\\/api.two.example\\/api\\/v1\\/\", broken"));
        Assert.Equal("https://api.two.example/api/v1", await new ApiEndpointConfig(folder).ResolveBackendBaseUrlAsync(new HttpClient(remote)));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task FallsBackToTheDefaultWithNoCacheAndAFailingRemote(bool throws)
    {
        // When throws is false, the 404 answer still carries a usable backendBaseUrl. The expected
        // default shows that a body is ignored when the status is not a success.
        var remote = new RemoteConfigServer(_ => throws ? throw new HttpRequestException("unreachable") : Answer(HttpStatusCode.NotFound, "{\"backendBaseUrl\": \"https://x.example\"}"));
        Assert.Equal(ApiEndpointConfig.DefaultApiBaseUrl, await new ApiEndpointConfig(folder).ResolveBackendBaseUrlAsync(new HttpClient(remote)));
        Assert.Equal(1, remote.Calls);
        // Falling back to the default writes no cache file.
        Assert.False(File.Exists(Path.Combine(folder, "api-endpoint.json")));
    }

    [Fact]
    public async Task RefreshFetchesAgainAndReplacesTheHeldUrl()
    {
        var body = "{\"backendBaseUrl\": \"https://api.old.example\"}";
        var remote = new RemoteConfigServer(_ => Answer(HttpStatusCode.OK, body));
        var config = new ApiEndpointConfig(folder);
        var client = new HttpClient(remote);
        await config.ResolveBackendBaseUrlAsync(client);

        // The handler's lambda captures body, so reassigning it changes the next answer.
        body = "{\"backendBaseUrl\": \"https://api.new.example\"}";
        Assert.Equal("https://api.new.example", await config.RefreshBackendBaseUrlAsync(client));
        Assert.Equal("https://api.new.example", await config.ResolveBackendBaseUrlAsync(client));
        // The resolve after the refresh returns the new address without a third request, so
        // refresh replaces the held value.
        Assert.Equal(2, remote.Calls);
    }

    private static HttpResponseMessage Answer(HttpStatusCode status, string body)
        => new(status) { Content = new StringContent(body) };

    /// <summary>
    /// Answers the remote config address as the remote config server would and counts its calls;
    /// nothing reaches the real host.
    /// </summary>
    private sealed class RemoteConfigServer(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public int Calls { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            // Any other address gets an empty 404, but it still counts as a call.
            return request.RequestUri?.ToString() == ApiEndpointConfig.RemoteConfigUrl
                ? Task.FromResult(answer(request))
                : Task.FromResult(Answer(HttpStatusCode.NotFound, ""));
        }
    }
}

/*
 * Unit tests for AppVersionInfo.IsNewer, DeviceKeyStore persistence, ApiRequestException message
 * text and the JsonObject read helpers. With the build's code of 120, the version rows trace as
 * follows: remote code 121 is newer, and a minSupported of 121 forces true even with code 0. Code
 * 120 with "9.9.9" is false, so a non-zero code decides over the version string. With code 0 the
 * strings are compared: "1.2.1" beats "1.2.0", and an equal version is not newer.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using EvroVan.Services;
using Xunit;

namespace EvroVan.Tests;

public sealed class ServiceTests
{
    // The build sets Version 1.2.0 and VersionCode 120 in Directory.Build.props.
    [Theory]
    [InlineData("0.0.1", 0, 121, true)]
    [InlineData("0.0.1", 121, 0, true)]
    [InlineData("9.9.9", 120, 0, false)]
    [InlineData("1.2.1", 0, 0, true)]
    [InlineData("1.2.0", 0, 0, false)]
    public void DecidesWhetherTheRemoteVersionIsNewer(string version, int code, int minSupported, bool expected)
        => Assert.Equal(expected, AppVersionInfo.IsNewer(version, code, minSupported));

    [Fact]
    public void KeepsTheDeviceIdAcrossInstancesAndTreatsAMissingOrCorruptFileAsNone()
    {
        var folder = Path.Combine(Path.GetTempPath(), "evrovan-tests-" + Guid.NewGuid().ToString("N"));
        try
        {
            // The folder does not exist yet, and a missing file reads as no ID.
            Assert.Null(new DeviceKeyStore(folder).LoadDeviceId());
            new DeviceKeyStore(folder).SaveDeviceId("device-42");
            // Separate instances over one folder share the ID through device.json.
            Assert.Equal("device-42", new DeviceKeyStore(folder).LoadDeviceId());

            // Unparsable content reads as null rather than throwing.
            File.WriteAllText(Path.Combine(folder, "device.json"), "{ not json");
            Assert.Null(new DeviceKeyStore(folder).LoadDeviceId());
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    /// <summary>
    /// A null status and a whitespace message drop the "HTTP status - message" part, leaving only
    /// the prefix and the URL.
    /// </summary>
    [Theory]
    [InlineData(404, "not found", "API request failed: HTTP 404 - not found (https://api.example/x)")]
    [InlineData(null, " ", "API request failed (https://api.example/x)")]
    public void BuildsTheApiErrorText(int? status, string? message, string expected)
        => Assert.Equal(expected, new ApiRequestException(status, null, message, "https://api.example/x", null).Message);

    [Fact]
    public void ReadsJsonFieldsWithTheirFallbacks()
    {
        // Numbers are stored partly as strings to exercise conversion. "42" parses as an int, 4.5
        // is not an int so OptionalInt returns the fallback 7, a JSON null uses the string
        // fallback, the text "null" reads as null, and "TRUE" parses as true.
        var obj = JsonNode.Parse("""{"count":"42","ratio":4.5,"name":null,"text":"null","flag":"TRUE","price":"1.5","child":{}}""")!.AsObject();

        // The exception message names the missing key.
        Assert.Contains("missing", Assert.Throws<InvalidOperationException>(() => obj.RequiredString("missing")).Message);
        Assert.Contains("absent", Assert.Throws<InvalidOperationException>(() => obj.RequiredObject("absent")).Message);
        Assert.NotNull(obj.RequiredObject("child"));
        Assert.Equal(42, obj.OptionalInt("count"));
        Assert.Equal(7, obj.OptionalInt("ratio", 7));
        Assert.Null(obj.OptionalIntOrNull("none"));
        Assert.Equal("fallback", obj.OptionalString("name", "fallback"));
        Assert.Null(obj.OptionalStringOrNull("text"));
        Assert.True(obj.OptionalBool("flag"));
        Assert.Equal(4.5, obj.OptionalDouble("ratio"));

        // A decimal string keeps its dot under a locale with comma decimals.
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so parsing that followed the current culture would
        // misread "1.5".
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5, obj.OptionalDouble("price"));
        }
        finally
        {
            // Restores the thread's culture so later tests run under the original locale.
            CultureInfo.CurrentCulture = culture;
        }
    }
}

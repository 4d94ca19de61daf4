/*
 * Reports the running assembly's version and its integer version code, and decides whether a
 * remote release counts as newer.
 */
using System.Reflection;

namespace EvroVan.Services;

public static class AppVersionInfo
{
    public static string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";

    public static int VersionCode { get; } = ReadVersionCode();

    /// <summary>
    /// Checks run in order. A minimum supported code above ours forces true. Otherwise a positive
    /// remote code is compared with ours. Otherwise the version strings are compared, giving false
    /// if either fails to parse.
    /// </summary>
    public static bool IsNewer(string remoteVersion, int remoteVersionCode, int minSupportedVersionCode)
    {
        if (minSupportedVersionCode > VersionCode)
        {
            return true;
        }

        if (remoteVersionCode > 0)
        {
            return remoteVersionCode > VersionCode;
        }

        return System.Version.TryParse(remoteVersion, out var remote) &&
               System.Version.TryParse(Version, out var current) &&
               remote > current;
    }

    private static int ReadVersionCode()
    {
        var attribute = Assembly.GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => attribute.Key == "VersionCode");
        // Missing or non-numeric metadata yields 0.
        return int.TryParse(attribute?.Value, out var versionCode) ? versionCode : 0;
    }
}

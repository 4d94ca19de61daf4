using System.Runtime.Versioning;
using Microsoft.Win32;

namespace EvroVan.Services;

/// <summary>
/// Registers a custom link scheme for the current user, pointing it at this exe.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowsProtocolRegistration
{
    /// <summary>
    /// Writes HKCU\Software\Classes\&lt;scheme&gt; so that opening a link of the scheme starts this
    /// exe with the link as its argument.
    /// </summary>
    public static void Register(string scheme, string displayName)
    {
        using var key = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{scheme}");
        key.SetValue(string.Empty, $"URL:{displayName}");
        key.SetValue("URL Protocol", string.Empty);
        using var command = key.CreateSubKey(@"shell\open\command");
        command.SetValue(string.Empty, $"\"{Environment.ProcessPath}\" \"%1\"");
    }
}

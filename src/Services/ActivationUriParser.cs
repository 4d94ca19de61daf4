using System.Text.RegularExpressions;
using Microsoft.Windows.AppLifecycle;
using Windows.ApplicationModel.Activation;

namespace EvroVan.Services;

/// <summary>
/// Finds the link that started or reactivated the app; only an absolute URI of the scheme the app
/// registers counts.
/// </summary>
public static class ActivationUriParser
{
    private const string Scheme = "ninananticensor-pc";

    /// <summary>
    /// The protocol activation's link, or for a launch the first link in its arguments (for an
    /// unpackaged app the command line, where a part may be quoted); else null.
    /// </summary>
    public static Uri? TryParse(AppActivationArguments args) => args.Kind switch
    {
        ExtendedActivationKind.Protocol => Accept((args.Data as IProtocolActivatedEventArgs)?.Uri),
        ExtendedActivationKind.Launch => FirstLink(SplitCommandLine((args.Data as ILaunchActivatedEventArgs)?.Arguments)),
        _ => null,
    };

    /// <summary>
    /// The first link among the process's command-line arguments after the program path.
    /// </summary>
    public static Uri? TryParseCommandLine() => FirstLink(Environment.GetCommandLineArgs().Skip(1));

    private static IEnumerable<string> SplitCommandLine(string? commandLine)
        => Regex.Matches(commandLine ?? string.Empty, "\"([^\"]*)\"|\\S+")
            .Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Value);

    private static Uri? FirstLink(IEnumerable<string> parts)
        => parts.Select(part => Accept(Uri.TryCreate(part, UriKind.Absolute, out var uri) ? uri : null))
            .FirstOrDefault(uri => uri is not null);

    private static Uri? Accept(Uri? uri)
        => uri?.Scheme == Scheme ? uri : null;
}

namespace App.Updates;

/// <summary>Command-line arguments Program.Main recognises.</summary>
internal static class AppPublicApiLiterals
{
    /// <summary>Started by the tray: updates are disabled and the seal check is strict.</summary>
    internal const string TrayStartArgument = "--tray-start";
    /// <summary>The only argument of a tray launch that ends after the seal check.</summary>
    internal const string TrayOnlyArgument = "--tray-only";
    /// <summary>The only argument of an uninstall request, handled by ConsoleRequestRunner.</summary>
    internal const string UninstallArgument = "--uninstall";
}

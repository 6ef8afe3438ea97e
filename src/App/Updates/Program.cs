/*
 * Parses startup arguments and decides whether to exit early or start the GUI. The tray-start flag
 * is recorded as UpdateDisabled and then stripped from the arguments. Runtime verification runs
 * next; any failure ends with exit code 2. Tray-only and uninstall requests return without a GUI.
 * Otherwise Velopack runs, the single-instance guard is taken and Avalonia starts.
 */
using System.Diagnostics;
using Avalonia;
using LANLARIO.App;
using Velopack;

namespace App.Updates;

// Avalonia entry point.
internal static class Program
{
    internal static bool UpdateDisabled { get; private set; }

    [STAThread]
    public static void Main(string[] args)
    {
        var applicationStart = Stopwatch.GetTimestamp();

        var updateDisabled = args.Contains(AppPublicApiLiterals.TrayStartArgument, StringComparer.Ordinal);
        UpdateDisabled = updateDisabled;
        // Once the flag is removed, [tray-start, tray-only] becomes [tray-only] and counts as
        // tray-only.
        args = [.. args.Where(arg => arg != AppPublicApiLiterals.TrayStartArgument)];

        var trayOnly = args.Length == 1 && args[0] == AppPublicApiLiterals.TrayOnlyArgument;
        var trayStart = Stopwatch.GetTimestamp();

        try
        {
            RuntimeSealGuard.VerifyInstalledRuntime(updateDisabled);
        }
        catch (Exception)
        {
            Environment.ExitCode = 2;
            if (!trayOnly)
                SingleInstanceGuard.ShowAlreadyRunningMessage();
            return;
        }

        // Timings are recorded only for a plain launch with no remaining arguments.
        if (args.Length == 0)
            StartupTimingReporter.SetTimestamps(applicationStart, trayStart, Stopwatch.GetTimestamp());

        if (trayOnly)
            return;

        if (args.Length == 1 && args[0] == AppPublicApiLiterals.UninstallArgument)
        {
            // No GUI is started for this request.
            Environment.ExitCode = ConsoleRequestRunner.ProcessRequest();
            return;
        }

        RunVelopack();

        using var singleInstance = SingleInstanceGuard.TryAcquire(true);
        // On Windows, a null guard ends startup; the using keeps an acquired guard held until
        // Avalonia returns.
        if (System.OperatingSystem.IsWindows() && singleInstance is null) return;

        RunAvalonia(args);
    }

    private static void RunVelopack()
    {
        // Auto-apply on startup is turned off.
        VelopackApp.Build()
            .SetAutoApplyOnStartup(false)
            .Run();
    }

    private static void RunAvalonia(string[] args)
    {
        BuildAppBuilder()
            .StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAppBuilder()
    {
        return AppBuilder.Configure<LANLARIO.App.App>()
            .UsePlatformDetect();
    }
}

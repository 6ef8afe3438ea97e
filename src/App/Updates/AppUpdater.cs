/*
 * Wraps Velopack's UpdateManager around an UpdateSource built from UpdateConfig, with one
 * HttpClient for the instance's lifetime. CheckAsync stores the update it finds in pending, and
 * DownloadAsync and ApplyAndRestart act on that stored update. Both throw
 * InvalidOperationException until a check has found one. TryLoad gives null instead of an updater
 * when updates are off, unconfigured, or construction fails. Dispose releases the client.
 */
using Velopack;
using Velopack.Locators;

namespace App.Updates;

/// <summary>Velopack's UpdateManager over the signed UpdateSource.</summary>
internal sealed class AppUpdater : IUpdateService, IDisposable
{
    /// <summary>
    /// The infinite timeout keeps HttpClient's default 100-second limit from cutting off a long
    /// package download.
    /// </summary>
    private readonly HttpClient client = new() { Timeout = Timeout.InfiniteTimeSpan };
    private readonly UpdateManager manager;
    private UpdateInfo? pending;

    internal AppUpdater(UpdateConfig config, string? freshnessPath, IVelopackLocator? locator = null)
    {
        manager = new UpdateManager(new UpdateSource(client, config, freshnessPath), new UpdateOptions { ExplicitChannel = config.Channel }, locator);
    }

    /// <summary>
    /// Null when updates are disabled (tray start), not configured, or Velopack has no locator
    /// (VelopackApp did not run in this process).
    /// </summary>
    internal static IUpdateService? TryLoad()
    {
        if (Program.UpdateDisabled || UpdateConfig.Load() is not { } config) return null;
        var freshnessPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LANLARIO", "updates", "sequence");
        try { return new AppUpdater(config, freshnessPath); }
        catch (InvalidOperationException) { return null; }
    }

    public bool IsInstalled => manager.IsInstalled;

    public async Task<UpdateCheckResult?> CheckAsync()
    {
        // Each check overwrites pending, so a check that finds nothing makes the next download or
        // apply throw.
        pending = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
        return pending is null ? null : new UpdateCheckResult(pending);
    }

    public Task DownloadAsync(Action<int> progress, CancellationToken token) =>
        manager.DownloadUpdatesAsync(pending ?? throw new InvalidOperationException(), progress, token);

    public void ApplyAndRestart() => manager.ApplyUpdatesAndRestart(pending?.TargetFullRelease ?? throw new InvalidOperationException());

    public void Dispose() => client.Dispose();
}

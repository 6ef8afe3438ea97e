using System.Diagnostics;
using System.Security.Cryptography;
using App.Updates;
using Velopack.Locators;

namespace Program.Tests;

/// <summary>The signed update source against the stand-in feed, and page previews through the stand-in renderer.</summary>
public sealed class UpdatesTests : IAsyncLifetime
{
    private readonly string feed = Directory.CreateTempSubdirectory().FullName;
    private Process? server;
    private Uri baseUri = null!;

    public async ValueTask InitializeAsync()
    {
        var script = Path.Combine(RepoRoot(), "stubs", "update-feed", "update-feed.py");
        using (var write = Process.Start("python3", [script, "write", feed, "--channel", "linux", "--channel", "beta"]))
            await write.WaitForExitAsync();
        server = Process.Start(new ProcessStartInfo("python3", [script, "serve", feed, "--port", "0"]) { RedirectStandardOutput = true })!;
        // "Serving HTTP on 127.0.0.1 port N (http://127.0.0.1:N/) ..."
        var line = await server.StandardOutput.ReadLineAsync();
        baseUri = new Uri(line!.Split('(', ')')[1]);
    }

    public ValueTask DisposeAsync()
    {
        server?.Kill();
        server?.Dispose();
        Directory.Delete(feed, true);
        return ValueTask.CompletedTask;
    }

    private UpdateSource Source() =>
        new(new HttpClient(), new UpdateConfig("linux", baseUri, File.ReadAllText(Path.Combine(feed, "update-public.pem"))));

    [Fact]
    public async Task UpdateServiceCheckReportsOfferedVersion()
    {
        using var updater = new AppUpdater(new UpdateConfig("linux", baseUri, File.ReadAllText(Path.Combine(feed, "update-public.pem"))), null,
            new TestVelopackLocator(PdfBrand.AppInstanceId, "1.0.0", Directory.CreateTempSubdirectory().FullName, null));

        var result = await updater.CheckAsync();

        Assert.Equal("1.0.1", result!.Version());
        Assert.Equal(new FileInfo(Path.Combine(feed, "LANLARIO-1.0.1-full.nupkg")).Length, result.PackageSize());
    }

    [Fact]
    public async Task TamperedOrOtherChannelManifestIsRefused()
    {
        // Both channels are signed with the pinned key; only the channel in the preimage differs.
        var manifest = Path.Combine(feed, "releases.linux.json");
        File.Copy(Path.Combine(feed, "releases.beta.json"), manifest, true);
        File.Copy(Path.Combine(feed, "releases.beta.json.signature"), manifest + ".signature", true);
        await Assert.ThrowsAsync<CryptographicException>(() => Source().GetReleaseFeed(null!, PdfBrand.AppInstanceId, "linux"));

        var body = File.ReadAllBytes(Path.Combine(feed, "releases.beta.json"));
        body[body.Length / 2] ^= 1;
        File.WriteAllBytes(Path.Combine(feed, "releases.beta.json"), body);
        var beta = new UpdateSource(new HttpClient(), new UpdateConfig("beta", baseUri, File.ReadAllText(Path.Combine(feed, "update-public.pem"))));
        await Assert.ThrowsAsync<CryptographicException>(() => beta.GetReleaseFeed(null!, PdfBrand.AppInstanceId, "beta"));
        // A request for a channel the source was not made for is refused before any fetch.
        await Assert.ThrowsAsync<InvalidDataException>(() => Source().GetReleaseFeed(null!, PdfBrand.AppInstanceId, "beta"));
    }

    [Fact]
    public async Task PageRendererReturnsPngOfPageAndPageCount()
    {
        AppContext.SetData("LANLARIO.DecoderExe", "/usr/bin/pdftoppm");
        var pdf = PdfFixtures.TextPdf(["first"], ["second"], ["third"]);

        var page = await PageRenderer.RenderPageAsync(pdf, 1, CancellationToken.None);

        Assert.Equal(3, page.GetPageCount());
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], page.GetPreviewPng()[..4]);
        // A page past the end and a file the worker can't read both end as the code says.
        await Assert.ThrowsAsync<InvalidDataException>(() => PageRenderer.RenderPageAsync(pdf, 3, CancellationToken.None));
        await Assert.ThrowsAsync<InvalidDataException>(() => PageRenderer.RenderPageAsync("not a pdf"u8.ToArray(), 0, CancellationToken.None));
    }

    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Program.csproj"))) dir = dir.Parent!;
        return dir.FullName;
    }
}

// Program.Main sets the update switch that the window's update test reads: the two never run at once.
[Collection("Program.Main")]
public sealed class ConsoleRequestTests
{
    [Fact]
    public void TrayOnlyStartReturnsAfterTheSealCheck()
    {
        try
        {
            // A build from source has no seal catalogue: the plain check passes, the strict one
            // (tray-start flag) fails with exit code 2; neither opens a window.
            App.Updates.Program.Main([AppPublicApiLiterals.TrayOnlyArgument]);
            Assert.Equal(0, Environment.ExitCode);
            App.Updates.Program.Main([AppPublicApiLiterals.TrayStartArgument, AppPublicApiLiterals.TrayOnlyArgument]);
            Assert.Equal(2, Environment.ExitCode);
        }
        finally
        {
            Environment.ExitCode = 0;
        }
    }

    [Fact]
    public void UninstallRequestRemovesUserDataAndKeepsWorkers()
    {
        var paths = WorkspacePaths.CreateFromBaseDirectory();
        Directory.CreateDirectory(Path.GetDirectoryName(paths.ReportFile)!);
        File.WriteAllText(paths.ReportFile, "report");
        Directory.CreateDirectory(Path.Combine(paths.OutputFolder, "sub"));
        Directory.CreateDirectory(paths.ArchiveFolder);

        Assert.Equal(0, ConsoleRequestRunner.ProcessRequest());

        Assert.False(File.Exists(paths.ReportFile));
        Assert.False(Directory.Exists(paths.OutputFolder));
        Assert.False(Directory.Exists(paths.ArchiveFolder));
        Assert.True(File.Exists(paths.PageRendererWorker));
    }
}

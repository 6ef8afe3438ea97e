using System.Diagnostics;

namespace Program.Tests;

/// <summary>Runs stubs/licence-server/licence_server.py on a free port of 127.0.0.1.</summary>
internal sealed class LicenceServerStandIn : IAsyncDisposable
{
    private readonly Process process;

    private LicenceServerStandIn(Process process, Uri baseAddress)
    {
        this.process = process;
        BaseAddress = baseAddress;
    }

    public Uri BaseAddress { get; }

    public static async Task<LicenceServerStandIn> StartAsync(int port = 0)
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "stubs", "licence-server", "licence_server.py")))
            directory = directory.Parent ?? throw new FileNotFoundException("licence_server.py");
        var process = Process.Start(new ProcessStartInfo("python3", [Path.Combine(directory.FullName, "stubs", "licence-server", "licence_server.py"), port.ToString()])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        var line = await process.StandardOutput.ReadLineAsync() ?? throw new InvalidOperationException("The licence stand-in did not start.");
        return new LicenceServerStandIn(process, new Uri(line));
    }

    public async ValueTask DisposeAsync()
    {
        process.Kill();
        await process.WaitForExitAsync();
        process.Dispose();
    }
}

/*
 * Sends a document to an external worker process and reads back its field mapping. The request is
 * one JSON line built from the document's semantic source. Both output streams are drained under
 * size caps while the request is written, and the process must exit within two minutes, a limit
 * linked to the caller's token. Only a zero exit code plus a JSON line with Fields, Sources and
 * Issues all present counts as an answer. Any failure kills the process tree before the exception
 * leaves.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using InvoiceParsing;
using LANLARIO.Commercial;
using LANLARIO.Contracts;

namespace LANLARIO.Extraction;

/// <summary>
/// Runs the mapping worker process: one request line (the document's numbered text lines) on
/// stdin, one JSON answer line on stdout.
/// </summary>
public sealed class LocalMappingWorkerClient(string pythonExecutable, string workerScript) : IInvoiceMappingWorker
{
    /// <summary>
    /// Covers the whole exchange: writing the request, reading output and waiting for exit, not
    /// just process start.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);
    private readonly string _pythonExecutable = Validated(pythonExecutable, nameof(pythonExecutable));
    private readonly string _workerScript = Path.GetFullPath(Validated(workerScript, nameof(workerScript)));

    public async Task<MappingResponse> MapAsync(DocumentAnalysis document, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(document);
        if (!File.Exists(_workerScript)) throw new FileNotFoundException("Mapping worker not found.", _workerScript);
        var requestJson = JsonSerializer.Serialize(
            new AnalysisEnvelope(SemanticSourceBuilder.Build(document)), AnalysisJsonContext.Default.AnalysisEnvelope);

        using var process = new SafeWorkerProcess { StartInfo = StartInfo() };
        if (!process.Start()) throw new InvalidOperationException("Mapping worker did not start.");
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(Timeout);
        try
        {
            // Both reads start before the request is written and before the exit wait, so a worker
            // that fills a pipe is never left blocked while nobody reads it; caps are 256 KiB for
            // stderr and 16 MiB for stdout.
            var errorTask = process.ReadBoundedAsync(process.StandardError, 256 * 1024, cts.Token);
            var outputTask = process.ReadBoundedAsync(process.StandardOutput, 16 * 1024 * 1024, cts.Token);
            await process.StandardInput.WriteLineAsync(requestJson.AsMemory(), cts.Token).ConfigureAwait(false);
            process.StandardInput.Close();
            await process.WaitForExitAsync(cts.Token).ConfigureAwait(false);
            _ = await errorTask.ConfigureAwait(false);
            var output = await outputTask.ConfigureAwait(false);
            // The last line starting with '{' is the answer; other output is ignored.
            var responseLine = output.Split('\n').LastOrDefault(line => line.TrimStart().StartsWith('{'));
            // A non-zero exit code fails the call even when a JSON line was printed.
            if (process.ExitCode != 0 || string.IsNullOrWhiteSpace(responseLine))
                throw new InvalidDataException("Mapping worker gave no answer.");
            var response = JsonSerializer.Deserialize(responseLine, AnalysisJsonContext.Default.MappingResponse);
            // An answer without its maps or issue list is malformed, like unreadable JSON.
            if (response?.Fields is null || response.Sources is null || response.Issues is null)
                throw new InvalidDataException("Mapping worker answer is incomplete.");
            return response;
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            KillSafely(process);
            throw new TimeoutException("Mapping worker timed out.");
        }
        catch
        {
            KillSafely(process);
            throw;
        }
    }

    private ProcessStartInfo StartInfo()
    {
        // UTF-8 without a byte-order mark on stdin, so the first byte the worker reads is the
        // request's opening brace.
        var info = new ProcessStartInfo
        {
            FileName = _pythonExecutable,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8
        };
        info.ArgumentList.Add(_workerScript);
        return info;
    }

    private static void KillSafely(SafeWorkerProcess process)
    {
        // An InvalidOperationException during cleanup is swallowed, so the caller sees the
        // original failure instead.
        try { if (!process.HasExited) process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
    }

    private static string Validated(string value, string parameter) =>
        string.IsNullOrWhiteSpace(value) ? throw new ArgumentException("Mapping worker setting is empty.", parameter) : value.Trim();
}

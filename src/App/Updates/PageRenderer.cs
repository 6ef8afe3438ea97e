/*
 * Decodes one page of a PDF by running the native worker in its own process. The bytes go to a
 * fresh temp directory, and the worker gets the decoder path, source path, output path and page
 * index as arguments. Its stdout and stderr are read with size caps under a 15-second timeout
 * linked to the caller's token. The exit code, reported page count and output size are checked
 * before the output bytes are returned with the page count. On every path, a still-running worker
 * is killed with its process tree and the temp directory is deleted.
 */
using System.Diagnostics;
using LANLARIO.App;
using LANLARIO.Commercial;

namespace App.Updates;

// Runs the native worker as a subprocess per call. Each call is independently
// supervised with a wall-clock cap and hard output cap. Communication is
// length-bounded stdio.
internal static class PageRenderer
{
    internal static async Task<DocumentAnalysisResult> RenderPageAsync(byte[] pdfBytes, int pageIndex, CancellationToken cancellationToken)
    {
        var workerPath = WorkspacePaths.CreateFromBaseDirectory().GetPageRendererWorker();
        var decoderPath = Path.Combine(AppContext.BaseDirectory, ArtifactsPolicy.PayloadPath, AppRuntimePaths.ExtractedDirectory, WorkerAssetLocations.DecoderExe);
        // Both executables are checked before any temp directory is created, so a missing install
        // leaves nothing on disk.
        if (!File.Exists(workerPath) || !File.Exists(decoderPath)) throw new InvalidOperationException(WorkerErrorMessages.DecoderNotInstalled);

        // A new GUID-named directory per call keeps concurrent calls from sharing source or output
        // files.
        var workDir = Path.Combine(Path.GetTempPath(), AppRuntimePaths.TempRootName, AppRuntimePaths.BinaryDecodeTempSubdirectory, Guid.NewGuid().ToString(AppIdentityLiterals.Format));
        Directory.CreateDirectory(workDir);
        try
        {
            var sourcePath = Path.Combine(workDir, WorkerAssetLocations.BinaryImage);
            var outputPath = Path.Combine(workDir, WorkerAssetLocations.DecodedOutput);
            await File.WriteAllBytesAsync(sourcePath, pdfBytes, cancellationToken).ConfigureAwait(false);

            var info = new ProcessStartInfo(workerPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // ArgumentList passes each value as a separate argument, so paths containing spaces
            // need no manual quoting.
            foreach (var arg in new[]
            {
                AppIdentityLiterals.WorkerBinaryDecodeArgument,
                AppRuntimePaths.ExtractedDirectory,
                decoderPath,
                sourcePath,
                outputPath,
                pageIndex.ToString(System.Globalization.CultureInfo.InvariantCulture),
            })
            {
                info.ArgumentList.Add(arg);
            }

            using var process = new SafeWorkerProcess { StartInfo = info };
            using var processCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The 15-second cap covers start, both stream reads and the exit wait; the caller's
            // cancellation still flows through the linked token.
            processCancellation.CancelAfter(TimeSpan.FromSeconds(15));
            try
            {
                if (!process.Start()) throw new InvalidOperationException(GuiWorkerErrorMessages.ProcessStartFailed);
                // Both streams are drained concurrently before waiting for exit, with caps of 16
                // MiB for stdout and 256 KiB for stderr, so a full pipe buffer cannot stall the
                // worker.
                var stdoutTask = process.ReadBoundedAsync(process.StandardOutput, 16 * 1024 * 1024, processCancellation.Token);
                var stderrTask = process.ReadBoundedAsync(process.StandardError, 256 * 1024, processCancellation.Token);
                await process.WaitForExitAsync(processCancellation.Token).ConfigureAwait(false);
                var stdout = await stdoutTask.ConfigureAwait(false);
                // Stderr is awaited only to finish draining; its text is discarded.
                _ = await stderrTask.ConfigureAwait(false);
                // Success needs exit code 0, a stdout integer larger than pageIndex, and an output
                // file of at most 12 MiB; for pageIndex 2, stdout "3" passes and "2" fails.
                if (process.ExitCode != 0 || !int.TryParse(stdout.Trim(), out var reportedPages) || reportedPages <= pageIndex ||
                    !File.Exists(outputPath) || new FileInfo(outputPath).Length > 12 * 1024 * 1024)
                    throw new InvalidDataException(WorkerErrorMessages.BinaryDecodeFailed);
                // This read uses the caller's token, so the 15-second cap does not apply to it.
                var data = await File.ReadAllBytesAsync(outputPath, cancellationToken).ConfigureAwait(false);
                return new DocumentAnalysisResult(data, reportedPages);
            }
            finally
            {
                try
                {
                    // This runs after success, failure or timeout; InvalidOperationException is
                    // ignored, for instance when the process never started.
                    if (!process.HasExited)
                    {
                        process.Kill(entireProcessTree: true);
                        await process.WaitForExitAsync().ConfigureAwait(false);
                    }
                }
                catch (InvalidOperationException) { }
            }
        }
        finally
        {
            // Cleanup errors are swallowed so they cannot replace the returned result or the
            // original exception.
            try { Directory.Delete(workDir, recursive: true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}

/*
 * Runs OCR on a PDF by starting an external Python worker, sending it one JSON request on standard
 * input and parsing the last JSON-looking line of its standard output as the response.
 * RecognizeAsync checks its input and the runtime paths, writes the PDF into a new temporary
 * folder for each call, and runs the worker under a token linked to a timeout. It deletes the
 * folder afterwards whether the call succeeds or fails. Worker pages are merged into a baseline
 * analysis by ApplyOcrResults, and on any failure or timeout the process tree is killed before the
 * exception propagates.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using App.Text;
using OcrWorkerMessages;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Ocr;

public sealed class PaddleOcrWorkerClient : IDocumentOcrEngine
{
    /// <summary>
    /// Used when the constructor receives a null timeout.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(3);

    private readonly string pythonExecutable;
    private readonly string workerScript;
    private readonly string detectionModelDirectory;
    private readonly string recognitionModelDirectory;
    private readonly TimeSpan timeout;

    public PaddleOcrWorkerClient(
        string pythonExecutable,
        string workerScript,
        string detectionModelDirectory,
        string recognitionModelDirectory,
        TimeSpan? timeout = null)
    {
        // Each path is trimmed and resolved against the current directory once, at construction,
        // so later checks and worker arguments use absolute paths.
        this.pythonExecutable = Require(pythonExecutable, nameof(pythonExecutable));
        this.workerScript = Require(workerScript, nameof(workerScript));
        this.detectionModelDirectory = Require(detectionModelDirectory, nameof(detectionModelDirectory));
        this.recognitionModelDirectory = Require(recognitionModelDirectory, nameof(recognitionModelDirectory));
        this.timeout = timeout ?? DefaultTimeout;
        // A zero or negative timeout is rejected because CancelAfter would end every call at once
        // or fail.
        if (this.timeout <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(timeout));
        }
    }

    public async Task<DocumentAnalysis> RecognizeAsync(
        ReadOnlyMemory<byte> pdfBytes,
        DocumentAnalysis baseline,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(baseline);
        if (pdfBytes.IsEmpty)
        {
            throw new InvalidDataException("PDF haline getirilemedi.");
        }
        // Existence is checked on every call, since files or model folders may be removed after
        // construction.
        EnsureRuntimePaths();

        // The 32-digit GUID gives concurrent calls separate folders, so the fixed file name
        // document.pdf never collides.
        var temporaryRoot = Path.Combine(Path.GetTempPath(), "LANLARIO", "ocr-jobs", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temporaryRoot);
        var pdfPath = Path.Combine(temporaryRoot, "document.pdf");

        try
        {
            await File.WriteAllBytesAsync(pdfPath, pdfBytes.ToArray(), cancellationToken).ConfigureAwait(false);
            using var process = new SafeWorkerProcess { StartInfo = BuildStartInfo() };
            if (!process.Start())
            {
                throw new InvalidOperationException("PaddleOCR worker başlatılamadı.");
            }

            // This token ends on either caller cancellation or the timeout, and the exception
            // filter below tells the two apart.
            using var operation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            operation.CancelAfter(timeout);

            try
            {
                var request = JsonSerializer.Serialize(new WorkerRequest("recognize", "1.0", pdfPath), WorkerJsonOptions.Default.WorkerRequest);
                await process.StandardInput.WriteLineAsync(request.AsMemory(), operation.Token).ConfigureAwait(false);
                // Closing input marks the end of the single-line request for the worker.
                process.StandardInput.Close();

                // Both streams are read before waiting for exit. Otherwise a full pipe could block
                // the worker and the wait would last until the timeout. The limits are 256 KiB for
                // error output and 16 MiB for standard output.
                var errorTask = process.ReadBoundedAsync(process.StandardError, 256 * 1024, operation.Token);
                var outputTask = process.ReadBoundedAsync(process.StandardOutput, 16 * 1024 * 1024, operation.Token);
                await process.WaitForExitAsync(operation.Token).ConfigureAwait(false);
                // Error output is drained but not used.
                await errorTask.ConfigureAwait(false);
                var output = await outputTask.ConfigureAwait(false);
                // The worker may print log text first. For output "loading\n{...}\n", the last
                // line that starts with '{' (or with the table marker) after trimming is chosen,
                // and the empty trailing piece is skipped.
                var responseLine = output
                    .Split('\n')
                    .LastOrDefault(line => line.TrimStart().StartsWith('{')
                        || line.TrimStart().StartsWith(StringTable.GetString72(), StringComparison.Ordinal));
                if (string.IsNullOrWhiteSpace(responseLine))
                {
                    throw new InvalidOperationException("PaddleOCR worker JSON çıktısı üretmedi.");
                }

                var result = JsonSerializer.Deserialize(responseLine, WorkerJsonOptions.Default.WorkerResponse)
                    ?? throw new InvalidOperationException("PaddleOCR worker yanıtı okunamadı.");
                // A result is accepted only if the success flag is set, the command is echoed
                // back, and the exit code is 0. If the worker sent an error message, that message
                // is used.
                if (!result.Succeeded || result.Command != "recognize" || process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.IsNullOrWhiteSpace(result.ErrorMessage)
                        ? "PaddleOCR worker işlemi tamamlanamadı."
                        : result.ErrorMessage);
                }

                // A null page list counts as empty, so every baseline page is kept unchanged.
                return ApplyOcrResults(baseline, result.Pages ?? []);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                TryKill(process);
                throw new TimeoutException("PaddleOCR worker zaman aşımına uğradı.");
            }
            catch
            {
                TryKill(process);
                throw;
            }
        }
        finally
        {
            TryDeleteDirectory(temporaryRoot);
        }
    }

    internal static DocumentAnalysis ApplyOcrResults(
        DocumentAnalysis baseline,
        IReadOnlyList<PageOcrResult> pages)
    {
        // ToDictionary throws ArgumentException if the worker reports the same page number twice.
        var ocrPages = pages.ToDictionary(page => page.PageNumber);
        var pageOutputs = baseline.Pages.Select(page =>
        {
            // Digital-text pages and pages the worker skipped keep their baseline content. Worker
            // pages with no match in the baseline are dropped.
            if (page.IsDigitalTextPage || !ocrPages.TryGetValue(page.PageNumber, out var producedPage))
            {
                return page;
            }

            // Elements with blank text are discarded, and confidence is forced into 0..1, so 1.2
            // becomes 1.0 and -0.1 becomes 0.0.
            var elements = producedPage.Elements
                .Where(element => !string.IsNullOrWhiteSpace(element.Text))
                .Select(element => new TextElement(
                    element.Text,
                    new NormalizedBoundingBox(
                        element.X,
                        element.Y,
                        element.Width,
                        element.Height).Clamp(),
                    Math.Clamp(element.Confidence, 0.0, 1.0),
                    TextElementSource.Paddle))
                .ToArray();

            // When the worker gives no page text, the text is rebuilt from the elements, so
            // "Total" and "12.50" give "Total 12.50".
            return page with
            {
                Text = producedPage.Text ?? string.Join(' ', elements.Select(element => element.Text)),
                Elements = elements,
                OcrUsed = true
            };
        }).ToArray();

        return baseline with { Pages = pageOutputs };
    }

    /// <summary>
    /// The Python flags -I, -S, -B and -E isolate the interpreter from user site packages and
    /// PYTHON* environment variables, and stop it writing .pyc files. ArgumentList passes each path
    /// as its own argument, so no quoting is needed. UTF8Encoding(false) keeps a byte-order mark
    /// off the JSON request.
    /// </summary>
    private ProcessStartInfo BuildStartInfo()
    {
        return new ProcessStartInfo
        {
            FileName = pythonExecutable,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            ArgumentList =
            {
                "-I", "-S", "-B", "-E",
                workerScript,
                "--det-model-dir", detectionModelDirectory,
                "--rec-model-dir", recognitionModelDirectory
            }
        };
    }

    private void EnsureRuntimePaths()
    {
        RequireFile(pythonExecutable, "PaddleOCR Python çalıştırıcı");
        RequireFile(workerScript, "PaddleOCR worker betiği");
        if (!Directory.Exists(detectionModelDirectory))
        {
            throw new DirectoryNotFoundException("PaddleOCR algılama modeli klasörü bulunamadı.");
        }
        if (!Directory.Exists(recognitionModelDirectory))
        {
            throw new DirectoryNotFoundException("PaddleOCR tanıma modeli klasörü bulunamadı.");
        }
    }

    private static void RequireFile(string path, string displayName)
    {
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(displayName + " bulunamadı.", path);
        }
    }

    /// <summary>
    /// A blank path fails with the parameter's name. Otherwise the trimmed path is returned as an
    /// absolute path.
    /// </summary>
    private static string Require(string path, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("Yol boş olamaz.", parameterName);
        }

        return Path.GetFullPath(path.Trim());
    }

    /// <summary>
    /// Killing the whole tree also stops any child processes the worker started.
    /// </summary>
    private static void TryKill(SafeWorkerProcess process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
        catch (InvalidOperationException)
        {
            // The process may exit between the active-state check and Kill.
        }
    }

    /// <summary>
    /// Only IO and access errors are swallowed here. Any other exception would escape from the
    /// finally block in RecognizeAsync.
    /// </summary>
    private static void TryDeleteDirectory(string directory)
    {
        try
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, recursive: true);
            }
        }
        catch (IOException)
        {
            // Temporary cleanup is best effort and must not alter the OCR result.
        }
        catch (UnauthorizedAccessException)
        {
            // Temporary cleanup is best effort and must not alter the OCR result.
        }
    }
}

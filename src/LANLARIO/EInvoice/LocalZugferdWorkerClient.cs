/*
 * Runs a Java worker jar as a child process to produce either a ZUGFeRD PDF from a source PDF, or
 * a payment statement PDF that is then attached to the invoice. Both public methods build a JSON
 * request, make the output path absolute and create its folder, then hand off to RunAsync.
 * RunAsync starts the process, may perform a nonce-based permit handshake over stdin and stdout,
 * sends the request, and reads stderr and stdout with size limits. Success needs a reply line with
 * Ok set and the expected type, exit code zero, and an output file at the requested path of at
 * most 128 MiB. Timeouts, failures and caller cancellation all kill the worker's process tree.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using App.Localization;
using App.Serialization;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Domain;

namespace LANLARIO.EInvoice;

/// <summary>
/// Executes the isolated Java worker. Oversized protocol output or workers that
/// ignore cancellation are terminated.
/// </summary>
public sealed class LocalZugferdWorkerClient(
    string javaExecutable,
    string workerJar,
    TimeSpan? timeout = null,
    WorkerPermitIssuer? permitIssuer = null) : IZugferdPdfGenerator
{
    private const string ProtocolVersion = "1";
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(2);
    private readonly string _javaExecutable = Validated(javaExecutable, nameof(javaExecutable));
    private readonly string _workerJar = Validated(workerJar, nameof(workerJar));
    /// <summary>
    /// A null timeout falls back to two minutes; a zero or negative value throws here, at
    /// construction, rather than on the first call.
    /// </summary>
    private readonly TimeSpan _timeout = Positive(timeout ?? DefaultTimeout, nameof(timeout));
    private readonly WorkerPermitIssuer? _permitIssuer = permitIssuer;
    public async Task<GeneratedEInvoiceFile> GenerateAsync(Invoice invoice, string sourcePdfPath, string outputPdfPath, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        // Both paths are trimmed and made absolute, so the later check against the worker's
        // reported output path compares full paths.
        var sourcePath = Path.GetFullPath(Validated(sourcePdfPath, nameof(sourcePdfPath)));
        var resolvedOutput = Path.GetFullPath(Validated(outputPdfPath, nameof(outputPdfPath)));
        if (!File.Exists(sourcePath)) throw new FileNotFoundException("接続元 PDFが見つかりません。", sourcePath);
        Directory.CreateDirectory(Path.GetDirectoryName(resolvedOutput)!);

        var request = InvoiceMapper.MapInvoice(invoice, sourcePath, resolvedOutput);
        // Provenance is only asserted when this concrete client enforces an
        // isolated worker launch. Custom or future backends must not inherit it.
        if (_permitIssuer is not null)
        {
            await using var sourceHashStream = File.OpenRead(sourcePath);
            var digest = await SHA256.HashDataAsync(sourceHashStream, cancellationToken).ConfigureAwait(false);
            // With a permit issuer set, RenderedPdfPath becomes the lowercase hex SHA-256 of the
            // source PDF, a 64-character string that then becomes part of the request JSON hashed
            // during the handshake.
            request = request with { RenderedPdfPath = Convert.ToHexString(digest).ToLowerInvariant() };
        }
        var requestJson = JsonSerializer.Serialize(request, PaymentStatementJsonContext.Default.EInvoiceDocument);
        await RunAsync(requestJson, resolvedOutput, cancellationToken).ConfigureAwait(false);
        return new GeneratedEInvoiceFile(EInvoiceProfile.ZugferdEn16931, Path.GetFileName(resolvedOutput), resolvedOutput);
    }

    public async Task<Invoice> GeneratePaymentStatementAsync(Invoice invoice, string outputPdfPath, CancellationToken cancellationToken = default)
    {
        // No source PDF is involved here, and no digest replaces any field; the permit handshake
        // in RunAsync still runs when an issuer is configured.
        var statement = new InvoicePaymentStatementBuilder().Build(invoice);
        var resolvedOutput = Path.GetFullPath(Validated(outputPdfPath, nameof(outputPdfPath)));
        Directory.CreateDirectory(Path.GetDirectoryName(resolvedOutput)!);

        var requestJson = JsonSerializer.Serialize(
            new PaymentStatementDocument(ProtocolVersion, "ttf-pdfa3", resolvedOutput, statement),
            PaymentStatementJsonContext.Default.PaymentStatementDocument);
        await RunAsync(requestJson, resolvedOutput, cancellationToken).ConfigureAwait(false);
        // The whole PDF is read into memory; RunAsync has already rejected files over 128 MiB.
        var statementPdf = await File.ReadAllBytesAsync(resolvedOutput, cancellationToken).ConfigureAwait(false);
        return new InvoicePaymentStatementAttachment().Attach(invoice, statement, statementPdf);
    }

    private async Task RunAsync(string requestJson, string expectedOutput, CancellationToken cancellationToken)
    {
        using var process = new SafeWorkerProcess { StartInfo = StartInfo() };
        if (!process.Start()) throw new InvalidOperationException("ZUGFeRD Javaワーカーを起動できませんでした。");
        // The linked source fires on either caller cancellation or the timeout; the catch below
        // tells them apart by checking the caller's own token.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(_timeout);
        try
        {
            // Capture the bounded error stream before requesting generation. Enforcing
            // stderr caps is necessary even though diagnostics are discarded.
            var errorTask = process.ReadBoundedAsync(process.StandardError, 256 * 1024, cts.Token);
            // The handshake reads stdout one character at a time, so the bounded stdout reader
            // starts only after it and after stdin is closed, keeping two readers from competing
            // for one stream.
            if (_permitIssuer is not null) await WriteRequestAsync(process, requestJson, cts.Token).ConfigureAwait(false);
            await process.StandardInput.WriteLineAsync(requestJson.AsMemory(), cts.Token).ConfigureAwait(false);
            process.StandardInput.Close();
            var outputTask = process.ReadBoundedAsync(process.StandardOutput, 16 * 1024 * 1024, cts.Token);
            await process.WaitForExitAsync(cts.Token).ConfigureAwait(false);
            _ = await errorTask.ConfigureAwait(false);
            var stdout = await outputTask.ConfigureAwait(false);
            // Only the last line starting with the result or error prefix counts, so earlier log
            // lines on stdout are ignored.
            var responseLine = stdout.Split('\n').LastOrDefault(line => line.TrimStart().StartsWith(ZugferdWorkerProtocol.ResultPrefix, StringComparison.Ordinal) || line.TrimStart().StartsWith(ZugferdWorkerProtocol.ErrorPrefix, StringComparison.Ordinal));
            if (string.IsNullOrWhiteSpace(responseLine)) throw new InvalidOperationException("ZUGFeRD Javaワーカーの制御プロトコル応答がありません。");
            var response = JsonSerializer.Deserialize(responseLine, PaymentStatementJsonContext.Default.StatementBatch) ?? throw new InvalidOperationException("JSONの制御プロトコル応答を読み取れませんでした。");
            // An Ok reply is still rejected unless its Type equals the protocol version "1".
            if (!response.Ok || response.Type != ProtocolVersion)
            {
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(response.Error) ? "ZUGFeRD Javaワーカーが失敗しました。" : response.Error);
            }
            // Path comparison is case-insensitive on Windows and ordinal elsewhere; the size cap
            // of 128 MiB is 134,217,728 bytes.
            if (process.ExitCode != 0 || !File.Exists(expectedOutput) ||
                new FileInfo(expectedOutput).Length > 128L * 1024 * 1024 ||
                response.OutputPath is null || !Path.GetFullPath(response.OutputPath).Equals(expectedOutput, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                throw new InvalidOperationException("要求した成果物の生成を確認できませんでした。");
            }
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            KillSafely(process);
            throw new TimeoutException("ZUGFeRD Javaワーカーが制限時間内に完了しませんでした。");
        }
        catch
        {
            KillSafely(process);
            throw;
        }
    }

    private ProcessStartInfo StartInfo()
    {
        var info = new ProcessStartInfo
        {
            FileName = _javaExecutable,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8
        };
        // Arguments go through ArgumentList, so each one, including the jar path, is passed as a
        // separate argument without shell quoting.
        JavaWorkerEnvironment.Configure(info);
        info.ArgumentList.Add(StringTable.CachedString396());
        info.ArgumentList.Add("-jar");
        info.ArgumentList.Add(_workerJar);
        // Stdin remains open until after the launch attestation, so EOF never
        // replaces the explicit, permit-authorized request command.
        return info;
    }

    private async Task WriteRequestAsync(SafeWorkerProcess process, string requestJson, CancellationToken cancellationToken)
    {
        await process.StandardInput.WriteLineAsync((ZugferdWorkerProtocol.ReadyPrefix + "1").AsMemory(), cancellationToken).ConfigureAwait(false);
        // 257 slots allow a line of at most 256 characters before the newline; filling every slot
        // without a newline leaves length at 257, and the check below throws.
        var characters = new char[257];
        var length = 0;
        while (length < characters.Length)
        {
            // Reading one character per call stops exactly at the newline and bounds memory if the
            // worker never sends one.
            var read = await process.StandardOutput.ReadAsync(characters.AsMemory(length, 1), cancellationToken).ConfigureAwait(false);
            if (read != 1) throw new InvalidDataException("Javaワーカーが認可要求前に終了しました。");
            if (characters[length] == '\n') break;
            length++;
        }
        if (length == characters.Length) throw new InvalidDataException("Javaワーカーの認可要求が上限を超えました。");
        var line = new string(characters, 0, length);
        using var request = JsonDocument.Parse(line);
        var nonce = request.RootElement.GetProperty("nonce").GetString();
        // The nonce must be exactly 64 hex digits, the length of a hex SHA-256 value.
        if (nonce is not { Length: 64 } || !nonce.All(Uri.IsHexDigit)) throw new InvalidDataException("Javaワーカーの認可要求が不正です。");
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        // The digest covers the nonce plus a fixed string-table suffix, then the exact request
        // JSON, so the permit is tied to both this nonce and this request text.
        hash.AppendData(Encoding.UTF8.GetBytes(nonce + StringTable.GetString879()));
        hash.AppendData(Encoding.UTF8.GetBytes(requestJson));
        var mac = Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
        // The issuer gets the nonce and the lowercase hex digest and returns a JSON element; its
        // raw text is framed between the permit prefix and end marker.
        var permit = await _permitIssuer!.Invoke(nonce, mac, cancellationToken).ConfigureAwait(false);
        var permitLine = ZugferdWorkerProtocol.PermitPrefix + permit.GetRawText() + ZugferdWorkerProtocol.PermitEnd;
        await process.StandardInput.WriteLineAsync(permitLine.AsMemory(), cancellationToken).ConfigureAwait(false);
    }

    private static void KillSafely(SafeWorkerProcess process)
    {
        // The whole process tree is killed; InvalidOperationException, raised when there is no
        // process to act on, is swallowed so the original exception still propagates.
        try { if (!process.HasExited) process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
    }
    /// <summary>
    /// Rejects null, empty or whitespace-only values and returns the rest trimmed.
    /// </summary>
    private static string Validated(string value, string parameter) =>
        string.IsNullOrWhiteSpace(value) ? throw new ArgumentException("Javaワーカー設定が未指定です。", parameter) : value.Trim();
    private static TimeSpan Positive(TimeSpan value, string parameter) =>
        value > TimeSpan.Zero ? value : throw new ArgumentOutOfRangeException(parameter);
}

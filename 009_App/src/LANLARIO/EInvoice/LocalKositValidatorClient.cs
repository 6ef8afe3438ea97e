using System.Diagnostics;
using System.Text;
using System.Text.Json;
using App.Serialization;
using LANLARIO.Application;

namespace LANLARIO.EInvoice;

/// <summary>
/// Validates XRechnung XML with the local validator worker: java runs the rules jar with the
/// templates file as its argument, and one JSON line goes each way, as with
/// ImportedInvoiceValidator, whose report reading it shares.
/// </summary>
public sealed class LocalKositValidatorClient(string javaExecutable, string rulesFile, string templatesFile, TimeSpan? timeout = null) : IExternalInvoiceValidator
{
    /// <summary>
    /// A null timeout means two minutes.
    /// </summary>
    private readonly TimeSpan _timeout = timeout ?? TimeSpan.FromMinutes(2);

    public Task<TechnicalValidationResult> ValidateAsync(GeneratedEInvoice invoice, CancellationToken cancellationToken = default) =>
        ValidateXmlAsync(invoice.Content.ToArray(), cancellationToken);

    public async Task<TechnicalValidationResult> ValidateXmlAsync(byte[] xml, CancellationToken cancellationToken)
    {
        // A fresh GUID folder per call keeps concurrent validations apart.
        var root = Path.Combine(Path.GetTempPath(), "lanlario-einvoice", "validation", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        var path = Path.Combine(root, "validation.xml");
        try
        {
            await File.WriteAllBytesAsync(path, xml, cancellationToken).ConfigureAwait(false);
            var info = new ProcessStartInfo(javaExecutable)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardInputEncoding = new UTF8Encoding(false)
            };
            info.ArgumentList.Add("-jar");
            info.ArgumentList.Add(rulesFile);
            info.ArgumentList.Add(templatesFile);
            using var process = new Process { StartInfo = info };
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            linked.CancelAfter(_timeout);
            if (!process.Start())
            {
                throw new IOException("The validation process could not be started.");
            }
            try
            {
                var stdout = process.StandardOutput.ReadToEndAsync(linked.Token);
                var stderr = process.StandardError.ReadToEndAsync(linked.Token);
                await process.StandardInput.WriteLineAsync(JsonSerializer.Serialize(new ValidatorRequest("1", "ValidateXRechnung", path), ProtocolJsonContext.Default.ValidatorRequest).AsMemory(), linked.Token).ConfigureAwait(false);
                process.StandardInput.Close();
                await process.WaitForExitAsync(linked.Token).ConfigureAwait(false);
                _ = await stderr.ConfigureAwait(false);
                var final = (await stdout.ConfigureAwait(false)).Split('\n').LastOrDefault(v => v.TrimStart().StartsWith('{'));
                if (process.ExitCode != 0 || final is null)
                {
                    throw new InvalidDataException("The validation worker failed without a structured result.");
                }
                var response = JsonSerializer.Deserialize(final, ProtocolJsonContext.Default.ValidatorResponse);
                if (response is null || !response.Ok || response.Report is null)
                {
                    throw new InvalidDataException("The validation result was incomplete.");
                }
                return ImportedInvoiceValidator.ParseReport(response.Valid, response.Report);
            }
            finally
            {
                if (!process.HasExited) process.Kill(entireProcessTree: true);
            }
        }
        finally
        {
            try { Directory.Delete(root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}

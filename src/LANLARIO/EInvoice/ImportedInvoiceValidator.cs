/*
 * Validates an imported e-invoice by handing its bytes to an external Java worker and turning the
 * worker's XML report into a TechnicalValidationResult. ValidateAsync picks the temporary file
 * name from the original's extension and calls RunWorkerAsync. RunWorkerAsync writes the file to a
 * fresh temporary folder, sends one JSON request line on standard input, and reads the last JSON
 * line of standard output as the response. ParseReport then derives acceptance and the issue list
 * from the report XML, and the folder is deleted afterwards.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using App.Serialization;
using LANLARIO.Application;

namespace LANLARIO.EInvoice;

public sealed class ImportedInvoiceValidator(string javaExecutable, string workerJar)
{
    public Task<TechnicalValidationResult> ValidateAsync(EInvoiceOriginal original, CancellationToken cancellationToken = default)
    {
        // For .xml originals the bytes first go through EInvoiceReader and the result is
        // discarded, so any exception it raises reaches the caller before a worker process is
        // started.
        if (Path.GetExtension(original.FileName).Equals(".xml", StringComparison.OrdinalIgnoreCase))
        {
            _ = new EInvoiceReader().Read(original.CopyBytes());
        }

        // Only .zugferd is written as PDF; every other extension goes over as XML.
        // Caps the worker at two minutes even if the caller never cancels.
        return RunWorkerAsync(javaExecutable, [workerJar], "ValidateZUGFeRDTechnical",
            Path.GetExtension(original.FileName).Equals(".zugferd", StringComparison.OrdinalIgnoreCase) ? "validation.pdf" : "validation.xml",
            original.CopyBytes(), TimeSpan.FromMinutes(2), cancellationToken);
    }

    /// <summary>
    /// Runs the validator worker (java -jar with the given arguments) on the content written to a
    /// fresh folder under fileName, with one request line for action, and reads its report.
    /// </summary>
    internal static async Task<TechnicalValidationResult> RunWorkerAsync(string javaExecutable, string[] jarArguments, string action, string fileName, byte[] content, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // A new GUID folder per call keeps concurrent validations from overwriting each other's
        // input file.
        var root = Path.Combine(Path.GetTempPath(), "lanlario-einvoice", "validation", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        var path = Path.Combine(root, fileName);
        try
        {
            await File.WriteAllBytesAsync(path, content, cancellationToken).ConfigureAwait(false);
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
            foreach (var argument in jarArguments) info.ArgumentList.Add(argument);
            using var process = new Process { StartInfo = info };
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The linked source fires on either the caller's token or the timeout, and every later
            // await uses it.
            linked.CancelAfter(timeout);
            if (!process.Start())
            {
                throw new IOException("The validation process could not be started.");
            }
            try
            {
                // Both output streams are drained before the request is written and before waiting
                // for exit, so a full pipe buffer cannot stall the worker.
                var stdout = process.StandardOutput.ReadToEndAsync(linked.Token);
                var stderr = process.StandardError.ReadToEndAsync(linked.Token);
                await process.StandardInput.WriteLineAsync(JsonSerializer.Serialize(new ValidatorRequest("1", action, path), ProtocolJsonContext.Default.ValidatorRequest).AsMemory(), linked.Token).ConfigureAwait(false);
                // Closing standard input marks the end of the single request line.
                process.StandardInput.Close();
                await process.WaitForExitAsync(linked.Token).ConfigureAwait(false);
                // Standard error is awaited only to finish draining it; its text is not used.
                _ = await stderr.ConfigureAwait(false);
                // Picks the last line whose first non-blank character is '{'. For example, output
                // "starting\n{\"ok\":true,...}\n" splits into "starting", the JSON line and an
                // empty string, and the JSON line is chosen; a trailing '\r' is JSON whitespace
                // and still deserializes.
                var final = (await stdout.ConfigureAwait(false)).Split('\n').LastOrDefault(v => v.TrimStart().StartsWith('{'));
                if (process.ExitCode != 0 || final is null)
                {
                    throw new InvalidDataException("The validation worker failed without a structured result.");
                }
                var response = JsonSerializer.Deserialize<ValidatorResponse>(final, ProtocolJsonContext.Default.ValidatorResponse);
                // A response must report ok and carry a report; the valid flag is passed on and
                // checked by ParseReport.
                if (response is null || !response.Ok || response.Report is null)
                {
                    throw new InvalidDataException("The validation result was incomplete.");
                }
                return ParseReport(response.Valid, response.Report);
            }
            finally
            {
                // Reached on success, failure or cancellation; a worker still running, for example
                // after the timeout, is killed with its child processes.
                if (!process.HasExited) process.Kill(entireProcessTree: true);
            }
        }
        finally
        {
            // Only IO and access errors from cleanup are ignored, so they never replace the
            // method's own result or exception.
            try { Directory.Delete(root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    internal static TechnicalValidationResult ParseReport(bool exitValid, string xml)
    {
        using var reader = new StringReader(xml);
        using var xmlReader = System.Xml.XmlReader.Create(
            reader,
            new System.Xml.XmlReaderSettings
            {
                // Imported reports are untrusted even when produced by the local
                // process, so never expand entities or declare DTDs.
                DtdProcessing = System.Xml.DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = 8 * 1024 * 1024
            });
        var document = System.Xml.Linq.XDocument.Load(xmlReader);
        var assessments = document.Root?.Elements("assessment").ToArray() ?? [];
        // Acceptance needs the worker's valid flag, a root named validation-results, and exactly
        // one assessment child whose status is "accepted"; these names are matched without a
        // namespace.
        var accept = exitValid &&
            document.Root?.Name == "validation-results" &&
            assessments.Length == 1 &&
            (string?)assessments[0].Attribute("status") == "accepted";
        // Issue elements are matched by local name at any depth, so a namespace prefix does not
        // hide them.
        var issues = document.Descendants()
            .Where(element =>
            {
                var name = element.Name.LocalName;
                return name == "failed-assert" || name == "successful-report" || name == "notification";
            })
            .Select(element => new ValidationIssue(
                "ZUGFeRD",
                element.Value.Trim(),
                element.Name.LocalName == "successful-report" ? ValidationSeverity.Warning : ValidationSeverity.Error))
            .Where(issue => issue.Message.Length > 0)
            .Distinct()
            .Take(50)
            .ToList();
        // A rejected result with no error gets a generic one, so the list may reach 51 entries.
        if (!accept && issues.All(issue => issue.Severity != ValidationSeverity.Error))
        {
            issues.Add(new ValidationIssue("ZUGFeRD", "The technical validation result was not accepted.", ValidationSeverity.Error));
        }
        // Warnings alone do not fail the check: an accepted report with two successful-report
        // entries yields a valid result with two warnings.
        return new TechnicalValidationResult(accept && issues.All(issue => issue.Severity is not ValidationSeverity.Error), issues);
    }
}

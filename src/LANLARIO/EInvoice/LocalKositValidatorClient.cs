using LANLARIO.Application;

namespace LANLARIO.EInvoice;

/// <summary>
/// Validates XRechnung XML with the local validator worker: java runs the rules jar with the
/// templates file as its argument, and one JSON line goes each way, as with
/// ImportedInvoiceValidator, whose worker run and report reading it shares.
/// </summary>
public sealed class LocalKositValidatorClient(string javaExecutable, string rulesFile, string templatesFile, TimeSpan? timeout = null) : IExternalInvoiceValidator
{
    /// <summary>
    /// A null timeout means two minutes.
    /// </summary>
    private readonly TimeSpan _timeout = timeout ?? TimeSpan.FromMinutes(2);

    public Task<TechnicalValidationResult> ValidateAsync(GeneratedEInvoice invoice, CancellationToken cancellationToken = default) =>
        ValidateXmlAsync(invoice.Content.ToArray(), cancellationToken);

    public Task<TechnicalValidationResult> ValidateXmlAsync(byte[] xml, CancellationToken cancellationToken) =>
        ImportedInvoiceValidator.RunWorkerAsync(javaExecutable, [rulesFile, templatesFile], "ValidateXRechnung", "validation.xml", xml, _timeout, cancellationToken);
}

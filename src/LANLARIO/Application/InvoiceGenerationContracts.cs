/*
 * Contracts for turning an Invoice into an e-invoice: a business validator returning issues, a
 * generator producing a GeneratedEInvoice for a chosen profile, a PDF variant working from source
 * and output paths, and an external validator that checks a GeneratedEInvoice.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public enum EInvoiceProfile
{
    ZugferdEn16931,
    XRechnungUbl
}

public interface IInvoiceBusinessValidator
{
    IReadOnlyList<ValidationIssue> Validate(Invoice invoice);
}

public interface IEInvoiceGenerator
{
    Task<GeneratedEInvoice> GenerateAsync(
        Invoice invoice,
        EInvoiceProfile profile,
        CancellationToken cancellationToken = default);
}

public interface IZugferdPdfGenerator
{
    Task<GeneratedEInvoiceFile> GenerateAsync(
        Invoice invoice,
        string sourcePdfPath,
        string outputPdfPath,
        CancellationToken cancellationToken = default);
}

public interface IExternalInvoiceValidator
{
    Task<TechnicalValidationResult> ValidateAsync(
        GeneratedEInvoice invoice,
        CancellationToken cancellationToken = default);
}

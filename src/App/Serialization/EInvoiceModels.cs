namespace App.Serialization;

/// <summary>
/// Invoice attachment: name, description, MIME type, file name and raw content.
/// </summary>
internal sealed record Attachment(
    string Name,
    string Description,
    string MimeType,
    string FileName,
    byte[] Content);

/// <summary>
/// Invoice monetary totals.
/// </summary>
internal sealed record MonetaryTotals(
    decimal TaxExclusiveAmount,
    decimal? ChargeTotal,
    decimal? AllowanceTotal,
    decimal TaxTotal,
    decimal TaxInclusiveAmount,
    decimal PayableRounding,
    decimal? PrepaidAmount,
    decimal? DiscountTotal,
    decimal PayableAmount);

/// <summary>
/// Tax subtotal for a single rate or exemption.
/// </summary>
internal sealed record TaxSubtotal(
    bool IsTaxable,
    decimal Percent,
    string TaxSchemeId,
    string TaxSchemeName,
    string VatCategory,
    decimal? TaxableAmount,
    decimal? TaxAmount,
    decimal? RateAmount,
    string ExemptionReason,
    string ExemptionReasonCode);

/// <summary>
/// Invoice header: number and issue date.
/// </summary>
internal sealed record InvoiceHeader(
    string Id,
    string IssueDate);

/// <summary>
/// One invoice line of the export model, in the order the worker reads it.
/// </summary>
internal sealed record PaymentRecord(
    string Id,
    string Description,
    decimal Quantity,
    string UnitCode,
    decimal UnitPrice,
    decimal? Discount,
    decimal? Charge,
    decimal NetAmount,
    decimal? VatRate,
    string VatCategory,
    string? ExemptionReason,
    string? ExemptionReasonCode,
    decimal? PriceBaseQuantity,
    string? DiscountReason,
    string? ChargeReason);

/// <summary>
/// The worker's answer line: Type carries the protocol version, OutputPath the file it wrote.
/// </summary>
internal sealed record StatementBatch(
    bool Ok,
    string? Type,
    string? Error,
    string? OutputPath);

namespace LANLARIO.Domain;

/// <summary>
/// Transparency annotation preserved across the extraction adapters, validations, and
/// WireBundler output. Emitted only when the extraction adapter re-populated a value using
/// a later source than the primary mapping (e.g. Owner-this-claim totals when the primary
/// Financial Summary block only exposes the Amount-financed columns).
/// </summary>
/// <remarks>Code values are free-form short tokens — kebab-case preferred.</remarks>
public sealed record ExtractionReviewNote(
    string Code,
    string Message,
    IReadOnlyList<string> Fields);

/// <summary>
/// Minimal payment-statement payload for source-dialect e-invoice packaging.
/// Keep this primitive-only and transport-oriented; downstream packages can map it
/// into their own payment-means abstractions without widening the domain contract.
/// </summary>
public sealed record InvoicePaymentStatement(
    string Version,
    string? InvoiceNumber,
    string? InvoiceDate,
    string? Currency,
    string? SellerName,
    string? BuyerName,
    string? NetAmount,
    string? TaxAmount,
    string? GrossAmount,
    string? PrepaidAmount,
    string? RoundingAmount,
    string? PayableAmount,
    IReadOnlyList<PaymentStatementReceipt> Payments);

/// <summary>
/// Aggregate root for an e-invoice under EN 16931.
/// </summary>
public sealed record Invoice(
    InvoiceHeader Header,
    Party Seller,
    Party Buyer,
    PaymentInformation Payment,
    InvoiceReferences References,
    IReadOnlyList<InvoiceLine> Lines,
    IReadOnlyList<TaxBreakdown> Taxes,
    MonetaryTotals Totals)
{
    /// <summary>Document-level deductions or additional charges that are outside normalized lines.</summary>
    public IReadOnlyList<InvoiceAdjustment> Adjustments { get; init; } = Array.Empty<InvoiceAdjustment>();

    /// <summary>Payments already received against this total.</summary>
    public IReadOnlyList<ReceivedPayment> ReceivedPayments { get; init; } = Array.Empty<ReceivedPayment>();

    /// <summary>Supporting attachments or narrative appendices associated with the invoice.</summary>
    public IReadOnlyList<InvoiceSupportingDocument> SupportingDocuments { get; init; } = Array.Empty<InvoiceSupportingDocument>();

    /// <summary>
    /// Optional structured payment statement used when the source dialect can represent
    /// settlement details separately from the simple payment means block.
    /// </summary>
    public PaymentStatementBinding? PaymentStatement { get; init; }

    /// <summary>Explicit tax exemption entries preserved from the source document.</summary>
    public IReadOnlyList<TaxExemption> TaxExemptions { get; init; } = Array.Empty<TaxExemption>();

    /// <summary>
    /// Optional operator-facing audit notes recorded by an extraction adapter when a value was
    /// (re-)populated from a later anchored block than the primary source. Codes are free-form
    /// short strings (kebab-case); the <see cref="ExtractionReviewNote.Message"/> is human-readable. Empty when the
    /// extraction produced no deviations from its canonical mapping rules.
    /// </summary>
    public IReadOnlyList<ExtractionReviewNote> ExtractionNotes { get; init; } = Array.Empty<ExtractionReviewNote>();
}

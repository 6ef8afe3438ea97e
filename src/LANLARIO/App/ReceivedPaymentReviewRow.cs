using System.Collections.ObjectModel;

namespace LANLARIO.App;

// A supporting document included in the review as audit support only: its
// content is carried and fingerprinted, but not interpreted here.
public sealed class SupportingDocumentReviewRow
{
    /// <summary>
    /// Content is copied, so later changes to the caller's buffer affect neither the stored bytes
    /// nor the fingerprint.
    /// </summary>
    public SupportingDocumentReviewRow(string id, ReadOnlyMemory<byte> content)
    {
        Id = id;
        Content = content.ToArray();
        // The fingerprint is uppercase hex SHA-256, always 64 characters, and empty content still
        // yields one.
        ContentFingerprint = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Content.Span));
    }

    public string Id { get; }

    // Deliberately not exposed for editing: the reviewed content must remain the
    // extracted content, at any time during the review.
    public ReadOnlyMemory<byte> Content { get; }

    public string ContentFingerprint { get; }

    public string Reference { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string FileName { get; set; } = string.Empty;

    public string MimeType { get; init; } = ImportTexts.PdfMimeType;

    public string SourceHint { get; init; } = string.Empty;

    /// <summary>
    /// Shows at most one decimal: 1536 bytes gives 1.5 and 2048 gives 2, each followed by the
    /// suffix.
    /// </summary>
    public string SizeLabel => $"{Content.Length / 1024.0:0.#}{ImportTexts.KilobyteSuffix}";
}

// Presents one preserved received-payment entry for correction or explicit
// rejection.
public sealed class ReceivedPaymentReviewRow
{
    /// <summary>
    /// Each row gets its own identifier unless one is supplied at creation.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("D");

    // Nullable so an entry the review cannot yet classify is neither accepted nor
    // rejected before the user has decided. Boolean? binds to a three-state CheckBox.
    public bool? Received { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;

    public string InvoiceDate { get; set; } = string.Empty;

    public string PaymentDate { get; set; } = string.Empty;

    public string PaymentMonth { get; set; } = string.Empty;

    public string ReceiptReference { get; set; } = string.Empty;

    public string SourceHint { get; set; } = string.Empty;

    public ObservableCollection<ReceivedPaymentAllocationReviewRow> Allocations { get; } = new();
}

// One proposed allocation of a received payment to a VAT category.
public sealed class ReceivedPaymentAllocationReviewRow
{
    public string Id { get; init; } = Guid.NewGuid().ToString("D");

    public string VatCategory { get; set; } = VatCategoryCodes.StandardRate;

    public string VatRate { get; set; } = string.Empty;

    public string NetAmount { get; set; } = string.Empty;

    public string TaxAmount { get; set; } = string.Empty;

    public string GrossAmount { get; set; } = string.Empty;

    public string ExemptionReason { get; set; } = string.Empty;

    public string ExemptionReasonCode { get; set; } = string.Empty;

    public string SourceHint { get; init; } = string.Empty;

    /// <summary>
    /// Options come from a new InvoiceLineReviewRow, so allocations offer the same VAT categories
    /// as invoice lines.
    /// </summary>
    public IReadOnlyList<ReviewChoice> TaxOptions { get; } = new InvoiceLineReviewRow().VatCategoryOptions;

    /// <summary>
    /// Null when VatCategory matches no option. Setting null stores an empty code.
    /// </summary>
    public ReviewChoice? SelectedTaxCategory
    {
        get => TaxOptions.FirstOrDefault(option => option.Code == VatCategory);
        set => VatCategory = value?.Code ?? string.Empty;
    }
}

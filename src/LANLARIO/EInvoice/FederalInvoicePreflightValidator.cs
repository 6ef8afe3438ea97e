/*
 * Builds a list of submission warnings for an invoice by taking the XRechnung preflight results,
 * minus those whose Field is ValidationField.Text, and appending its own checks. These cover the
 * Leitweg buyer reference, the supplier number and purchase order when the caller says they were
 * communicated, a due date or payment terms, and the count and Base64-encoded size of supporting
 * documents. AddWhen works on the same list, so it can see issues already reported. Every issue
 * added here is a warning, appended in check order.
 */
using LANLARIO.Application;
using LANLARIO.Domain;

namespace LANLARIO.EInvoice;

/// <summary>
/// Preflights invoices for federal e-invoice submission on top of the XRechnung checks.
/// </summary>
public sealed class FederalInvoicePreflightValidator
{
    /// <summary>
    /// Compared with the estimated Base64 size of all attachments combined, not with their raw byte
    /// count.
    /// </summary>
    public const int MaximumUploadXmlBytes = 15_000_000;
    public const int MaximumEmbeddedDocuments = 200;

    public IReadOnlyList<ValidationIssue> Validate(
        Invoice invoice,
        bool supplierNumberCommunicated = false,
        bool purchaseOrderCommunicated = false)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        // A fresh validator runs on each call; its issues whose Field is ValidationField.Text are
        // filtered out before the federal checks append to the same list.
        var issues = new XRechnungPreflightValidator().Validate(invoice)
            .Where(b => b.Field != ValidationField.Text).ToList();

        var buyerReference = invoice.References.BuyerReference;
        // A missing, declined, absent or invalid value all give the same required warning; only a
        // valid reference can reach the manual-input branch.
        if (!buyerReference.HasValue || buyerReference.Status is FieldStatus.Declined or FieldStatus.Absent ||
            !LeitwegId.IsValid(buyerReference.Value))
        {
            issues.Add(new ValidationIssue(ValidationField.BuyerReference, "FEDERAL.BUYER_REFERENCE.REQUIRED",
                ValidationSeverity.Warning, ValidationField.Text));
        }
        else if (buyerReference.Status == FieldStatus.NeedsManualInput)
        {
            issues.Add(new ValidationIssue("EINVOICE.MANUAL_INPUT", "FEDERAL.LEITWEG.REPLACEMENT_REQUIRED",
                ValidationSeverity.Warning, ValidationField.Text));
        }

        if (supplierNumberCommunicated)
            AddWhen(invoice.Seller.Identifier, ValidationField.SellerIdentifier, "FEDERAL.SUPPLIER_NUMBER",
                "XRE 1.9 File Schema", issues);

        if (purchaseOrderCommunicated)
            AddWhen(invoice.References.PurchaseOrder, ValidationField.PurchaseOrder, "FEDERAL.PURCHASE_ORDER_REFERENCE",
                "XRE 2.1 Match Schema, ru-iRechnungPruefung.xsl R010: BT-13 is required when BT-110 is present", issues);

        DetectedField<DateOnly> dueDate = invoice.Payment.DueDate;
        DetectedField<string> paymentTerms = invoice.Payment.PaymentTerms;
        // Either a usable due date or usable nonblank payment terms is enough; the warning appears
        // only when both fail, e.g. no due date and terms that are only whitespace.
        var due = dueDate.HasValue && dueDate.Status is not (FieldStatus.Declined or FieldStatus.Absent);
        if (!due && !(paymentTerms.HasValue && !string.IsNullOrWhiteSpace(paymentTerms.Value) &&
            paymentTerms.Status is not (FieldStatus.Declined or FieldStatus.Absent)))
        {
            issues.Add(new ValidationIssue(ValidationField.DueDate, "FEDERAL.DUE_DATE.REQUIRED",
                ValidationSeverity.Warning, ValidationField.PaymentTerms));
        }

        // The test is strictly greater, so exactly 200 documents pass.
        if (invoice.SupportingDocuments.Count > MaximumEmbeddedDocuments)
        {
            issues.Add(new ValidationIssue(ValidationField.SupportingDocuments, "FEDERAL.ATTACHMENT_COUNT",
                ValidationSeverity.Warning, ValidationField.SupportingDocument));
        }

        // Base64 turns every 3 bytes, rounded up, into 4 characters: 10 bytes give 4 * ((10 + 2) /
        // 3) = 16. Summing as long keeps large totals from overflowing int.
        var encodedBytes = invoice.SupportingDocuments.Sum(b => 4L * ((b.Content.Length + 2L) / 3));
        issues.AddRange(CheckEmbeddedSize(encodedBytes));
        return issues;
    }

    /// <summary>
    /// A total equal to the limit passes; anything above it yields a single size warning.
    /// </summary>
    internal static IReadOnlyList<ValidationIssue> CheckEmbeddedSize(long encodedBytes) => encodedBytes <= MaximumUploadXmlBytes
        ? []
        : [new ValidationIssue(ValidationField.SupportingDocuments, "FEDERAL.ATTACHMENT_SIZE", ValidationSeverity.Warning, ValidationField.SupportingDocument)];

    /// <summary>Reports a missing field, or a field needing manual input unless that is already reported.</summary>
    private static void AddWhen(
        DetectedField<string> field,
        string scopedField,
        string code,
        string reference,
        ICollection<ValidationIssue> issues)
    {
        // A value that is present but blank counts as missing, just like a declined or absent one.
        if (!field.HasValue || string.IsNullOrWhiteSpace(field.Value) || field.Status is FieldStatus.Declined or FieldStatus.Absent)
        {
            issues.Add(new ValidationIssue(scopedField, code, ValidationSeverity.Warning, reference));
        }
        else if (field.Status == FieldStatus.NeedsManualInput && !issues.Any(b => b.Code == "EINVOICE.MANUAL_INPUT" && b.Field == reference))
        {
            // This is added only when no issue with code EINVOICE.MANUAL_INPUT and a Field equal
            // to reference is already in the list.
            issues.Add(new ValidationIssue("EINVOICE.MANUAL_INPUT", "EINVOICE.MANUAL_INPUT", ValidationSeverity.Warning, reference));
        }
    }
}

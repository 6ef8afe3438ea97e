using LANLARIO.App;
using LANLARIO.Application;

namespace App.Updates;

/// <summary>
/// Positional record, so equality compares the row arrays and dictionaries by reference, not by
/// content.
/// </summary>
internal sealed record ReviewSnapshot(
    Action OnComplete,
    InvoiceLineReviewRow[] InvoiceLineRows,
    TaxExemptionReviewRow[] TaxExemptionRows,
    PrecedingInvoiceReviewRow[] PrecedingInvoiceRows,
    InvoiceAdjustmentReviewRow[] AdjustmentRows,
    ReceivedPaymentReviewRow[] ReceivedPaymentRows,
    SupportingDocumentReviewRow[] SupportingDocumentRows,
    IReadOnlyDictionary<string, string> ReviewedValues,
    IReadOnlyDictionary<string, string> FailedValues,
    string FailedMessage,
    IReadOnlyList<ValidationIssue> Issues,
    string ValidationMessage,
    string Status,
    string Diagnostics,
    ReviewSnapshot2 OriginalConfirmation);

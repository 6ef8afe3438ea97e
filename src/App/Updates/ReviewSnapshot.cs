/*
 * Bundles everything one review screen needs in a single positional record: the completion
 * callback, six arrays of review rows, the reviewed and failed value maps, validation issues and
 * messages, status, diagnostics and a nested ReviewSnapshot2. The getter methods return the
 * record's own array references.
 */
using LANLARIO.App;
using LANLARIO.Application;

namespace App.Updates;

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
    ReviewSnapshot2 OriginalConfirmation)
{
    // The window restores the rows and runs the callbacks through these.
    public Action GetOnComplete() => OnComplete;
    /// <summary>
    /// Returns the array the record was built with, not a copy. Record equality compares such
    /// arrays by reference, not by contents.
    /// </summary>
    public InvoiceLineReviewRow[] GetInvoiceLineRows() => InvoiceLineRows;
    public TaxExemptionReviewRow[] GetTaxExemptionRows() => TaxExemptionRows;
    public PrecedingInvoiceReviewRow[] GetPrecedingInvoiceRows() => PrecedingInvoiceRows;
    public InvoiceAdjustmentReviewRow[] GetAdjustmentRows() => AdjustmentRows;
    public ReceivedPaymentReviewRow[] GetReceivedPaymentRows() => ReceivedPaymentRows;
    public SupportingDocumentReviewRow[] GetSupportingDocumentRows() => SupportingDocumentRows;
}

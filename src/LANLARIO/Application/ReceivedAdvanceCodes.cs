/*
 * Groups issue codes and their invoice field paths by check, so a validator can report a code
 * together with the field it concerns; all values are compile-time constants.
 */
namespace LANLARIO.Application;

// Issue codes and fields of InvoiceReceivedAdvanceValidator. The codes are not in the project; each
// holds its own name. Fields are property paths of the invoice.

internal static class TypeDetectionCodes
{
    public const string ConfirmationRequired = nameof(ConfirmationRequired);
    public const string ConfirmationRequiredField = "Header.DetectedType";
}

internal static class TypeFieldPolicyCodes
{
    public const string Supplied = nameof(Supplied);
}

internal static class AdvanceCodes
{
    public const string PositiveRequired = nameof(PositiveRequired);
    public const string FinalPaymentStatementForbidden = nameof(FinalPaymentStatementForbidden);
    public const string PaymentDateRequired = nameof(PaymentDateRequired);
    public const string AllocationConfirmationRequired = nameof(AllocationConfirmationRequired);
    public const string TaxGroupTotalExceeded = nameof(TaxGroupTotalExceeded);
    /// <summary>
    /// Takes its value from InvoiceDocumentFields.PrepaidAmount, so it changes with that constant
    /// rather than holding its own name.
    /// </summary>
    public const string PrepaidAmountField = InvoiceDocumentFields.PrepaidAmount;
    /// <summary>
    /// nameof yields only the member name, here "PaymentStatement", a top-level path unlike the
    /// nested "Header.DetectedType".
    /// </summary>
    public const string PaymentStatementField = nameof(Domain.Invoice.PaymentStatement);
    public const string TaxTotalGroupField = nameof(Domain.Invoice.Taxes);
}

internal static class TotalCodes
{
    public const string Positive = nameof(Positive);
}

internal static class NoteCodes
{
    public const string MaximumLength = nameof(MaximumLength);
}

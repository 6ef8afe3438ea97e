namespace LANLARIO.App;

/// <summary>
/// Issue-group and diagnostic texts of the review window. Their table is not in the repository,
/// so each returns its own name.
/// </summary>
internal static class UiT
{
    public static string BlockingIssuesNone => nameof(BlockingIssuesNone);
    public static string BusinessPartiesBuyer => nameof(BusinessPartiesBuyer);
    public static string BusinessPartiesInvoiceData => nameof(BusinessPartiesInvoiceData);
    public static string Description => nameof(Description);
    public static string DiagnosticCopied => nameof(DiagnosticCopied);
    public static string DiagnosticCopyFailed => nameof(DiagnosticCopyFailed);
    public static string DiagnosticDetailsCopied => nameof(DiagnosticDetailsCopied);
    public static string DiagnosticDetailsCopyFailed => nameof(DiagnosticDetailsCopyFailed);
    public static string GlobalIssues => nameof(GlobalIssues);
    public static string LineGross => nameof(LineGross);
    public static string LineNet => nameof(LineNet);
    public static string LineVat => nameof(LineVat);
    public static string LinesVat => nameof(LinesVat);
    public static string NetPrice => nameof(NetPrice);
    public static string PaymentTerms => nameof(PaymentTerms);
    public static string Qty => nameof(Qty);
    public static string TotalsAllowances => nameof(TotalsAllowances);
    public static string VatRateShort => nameof(VatRateShort);
}

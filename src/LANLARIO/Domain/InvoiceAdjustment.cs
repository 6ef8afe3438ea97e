namespace LANLARIO.Domain;

/// <summary>
/// Document-level allowance (discount) or charge (surcharge) applying to the
/// whole invoice rather than to an individual line. Mirrors UBL
/// <c>AllowanceCharge</c> where <c>ChargeIndicator = false</c> (allowance) or
/// <c>true</c> (charge).
/// </summary>
public sealed record InvoiceAdjustment(
    bool IsCharge,
    DetectedField<decimal> Amount,
    DetectedField<string> Reason,
    DetectedField<string>? ReasonCode,
    DetectedField<string>? VatCategory,
    DetectedField<decimal>? VatRate,
    DetectedField<decimal>? BaseAmount,
    DetectedField<decimal>? Percentage)
{
    /// <summary>
    /// For a charge that settles a received advance payment/prepayment, the
    /// server-issued id of that received prepayment. UBL emits
    /// <c>cac:PrepaymentId</c>. Always <see langword="null"/> for an
    /// allowance, a charge with no linked prepayment, or a charge that
    /// consumes more than one prepayment (UBL 2.x permits only one reference
    /// per charge; that case degrades gracefully to null).
    /// </summary>
    public string? ReceivedPaymentId { get; init; }
}

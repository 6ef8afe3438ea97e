/*
 * Holds an invoice's document-level money totals as detected fields, with the rounding amount kept
 * as an optional init property.
 */
namespace LANLARIO.Domain;

/// <summary>
/// Mirrors UBL <c>LegalMonetaryTotal</c>.
/// </summary>
public sealed record MonetaryTotals(
    DetectedField<decimal> LineNetAmount,
    DetectedField<decimal> AllowanceTotal,
    DetectedField<decimal> ChargeTotal,
    DetectedField<decimal> TaxExclusiveAmount,
    DetectedField<decimal> TaxAmount,
    DetectedField<decimal> TaxInclusiveAmount,
    DetectedField<decimal> PrepaidAmount,
    DetectedField<decimal> PayableAmount)
{
    /// <summary>
    /// When an initializer leaves this unset, it takes the value from Detected.Missing.
    /// </summary>
    public DetectedField<decimal> RoundingAmount { get; init; } = Detected.Missing<decimal>();
}

namespace LANLARIO.Domain;

/// <summary>
/// Portion of a receipt tied to one VAT line of the linked invoice (rate, category, and amounts).
/// </summary>
/// <param name="Id">Stable identifier for this allocation line within the receipt.</param>
/// <param name="VatCategory">VAT treatment for the applicable transaction according to the declaration.</param>
/// <param name="VatRate">Applicable VAT rate percentage for the applicable transaction according to the declaration of the payment.</param>
/// <param name="NetAmount">Taxable amount for this allocation, excluding VAT, according to the declaration of the payment.</param>
/// <param name="TaxAmount">VAT amount for this allocation according to the declaration of the payment.</param>
/// <param name="GrossAmount">Total amount for this allocation, including VAT, according to the declaration of the payment.</param>
/// <param name="ExemptionReason">Free-text reason when VAT is exempt and the evidence discloses it.</param>
/// <param name="ExemptionReasonCode">Exemption code when VAT is exempt and the evidence discloses it.</param>
public sealed record ReceivedPaymentAllocation(
    string Id,
    DetectedField<string> VatCategory,
    DetectedField<decimal> VatRate,
    DetectedField<decimal> NetAmount,
    DetectedField<decimal> TaxAmount,
    DetectedField<decimal> GrossAmount,
    DetectedField<string> ExemptionReason,
    DetectedField<string> ExemptionReasonCode);

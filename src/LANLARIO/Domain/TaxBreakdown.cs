namespace LANLARIO.Domain;

/// <summary>
/// Tax subtotal by category / rate. Mirrors UBL <c>TaxSubtotal</c>.
/// </summary>
public sealed record TaxBreakdown(
    string Category,
    decimal Rate,
    decimal TaxableAmount,
    decimal TaxAmount,
    string? ExemptionReason = null)
{
    /// <summary>
    /// Outside the constructor, so it stays null unless an initializer or with-expression sets it.
    /// </summary>
    public string? ExemptionReasonCode { get; init; }
}

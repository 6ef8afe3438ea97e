namespace LANLARIO.Domain;

/// <summary>
/// One row of the invoice's line-item table. BT-129 quantity, BT-131 net amount, BT-146 price,
/// BT-147 line discount and BT-152 invoiced item VAT rate.
/// </summary>
public sealed record InvoiceLine(
    string Id,
    int LineNumber,
    DetectedField<string> Description,
    DetectedField<decimal> Quantity,
    DetectedField<string> UnitCode,
    DetectedField<decimal> UnitPrice,
    DetectedField<decimal> Discount,
    DetectedField<decimal> Charge,
    DetectedField<decimal> NetAmount,
    DetectedField<decimal> VatRate,
    DetectedField<string> VatCategory)
{
    /// <summary>BT-149: the base quantity the line's unit price applies to.</summary>
    public DetectedField<decimal> PriceBaseQuantity { get; init; } = Detected.Missing<decimal>("not detected");

    /// <summary>BT-139: free-text reason for the line's discount.</summary>
    public DetectedField<string> DiscountReason { get; init; } = Detected.Missing<string>("not detected");

    /// <summary>BT-144: free-text reason for the line's charge.</summary>
    public DetectedField<string> ChargeReason { get; init; } = Detected.Missing<string>("not detected");
}

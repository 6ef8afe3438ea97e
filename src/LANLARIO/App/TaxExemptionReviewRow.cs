using System.Globalization;

namespace LANLARIO.App;

/// <summary>
/// One exempt tax group of the invoice, with the exemption reason and code held as entered text.
/// </summary>
public sealed class TaxExemptionReviewRow
{
    public string Category { get; init; } = string.Empty;
    public decimal Rate { get; init; }
    public string Reason { get; set; } = string.Empty;
    public string ReasonCode { get; set; } = string.Empty;
    public string SourceHint { get; init; } = string.Empty;
    public string Label => $"{Category} {Rate.ToString(CultureInfo.InvariantCulture)}";
}

/*
 * Holds one editable allowance or charge row for invoice review. Its string fields default to
 * empty, with kind and VAT category preset, and SelectedTaxCategory translates between the stored
 * category code and the matching option.
 */
using System.Collections.Generic;
using System.Linq;
using Localization;

namespace LANLARIO.App;

public sealed class InvoiceAdjustmentReviewRow
{
    public string Kind { get; set; } = Messages.Allowance;
    public string Amount { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string ReasonCode { get; set; } = string.Empty;
    public string VatCategory { get; set; } = Messages.SExempt;
    public string VatRate { get; set; } = string.Empty;
    public string BaseAmount { get; set; } = string.Empty;
    public string Percentage { get; set; } = string.Empty;
    public string SourceHint { get; init; } = string.Empty;
    public IReadOnlyList<string> KindOptions { get; } = [Messages.Allowance, Messages.Charge];
    public IReadOnlyList<ReviewChoice> TaxOptions { get; } = new InvoiceLineReviewRow().VatCategoryOptions;

    public ReviewChoice? SelectedTaxCategory
    {
        // Returns null when VatCategory matches no option code; setting null stores an empty
        // string.
        get => TaxOptions.FirstOrDefault(option => option.Code == VatCategory);
        set => VatCategory = value?.Code ?? string.Empty;
    }
}

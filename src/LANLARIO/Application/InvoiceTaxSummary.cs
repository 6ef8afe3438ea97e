using LANLARIO.Domain;

namespace LANLARIO.Application;

public static class InvoiceTaxSummary
{
    /// <summary>
    /// Category O (not subject to VAT) always yields rate 0, whatever VatRate holds. Other categories
    /// use VatRate, or 0 when it is absent.
    /// </summary>
    public static decimal Rate(InvoiceLine line)
        => line.VatCategory.HasValue && line.VatCategory.Value == VatCategories.NotTaxable
            ? 0m
            : line.VatRate.HasValue ? line.VatRate.Value : 0m;

    /// <summary>
    /// Lines and adjustments lacking an amount, a category, or a rate (for categories other than O)
    /// are left out. Charges add and allowances subtract. Tax per group is rounded away from zero,
    /// e.g. 12.50 at 7 gives 0.875, then 0.88.
    /// </summary>
    public static IReadOnlyList<TaxBreakdown> Build(Invoice invoice) =>
        invoice.Lines.Where(l => l.NetAmount.HasValue &&
                                 l.VatCategory.HasValue &&
                                 (l.VatRate.HasValue || l.VatCategory.Value == VatCategories.NotTaxable))
                     .Select(l => (l.VatCategory!.Value, Rate(l), l.NetAmount!.Value))
             .Concat(invoice.Adjustments.Where(a => a.Amount.HasValue &&
                                                  a.VatCategory.HasValue &&
                                                  (a.VatRate.HasValue || a.VatCategory.Value == VatCategories.NotTaxable)).Select(a =>
                 (a.VatCategory!.Value,
                  a.VatCategory.Value == VatCategories.NotTaxable ? 0m : a.VatRate!.Value,
                  a.IsCharge ? a.Amount!.Value : -a.Amount!.Value)))
             .GroupBy(l => (l.Item1, l.Item2))
             .Select(group =>
             {
                 // A matching TaxExemptions entry wins. Otherwise the reason comes from a matching
                 // Taxes entry, or null.
                 TaxExemption? extension = invoice.TaxExemptions.FirstOrDefault(
                     e => e.Category == group.Key.Item1 && e.Rate == group.Key.Item2);
                 TaxBreakdown? legacy = invoice.Taxes.FirstOrDefault(
                     t => t.Category == group.Key.Item1 && t.Rate == group.Key.Item2);
                 decimal taxable = group.Sum(l => l.Item3);
                 return new TaxBreakdown(group.Key.Item1, group.Key.Item2, taxable,
                     decimal.Round(taxable * group.Key.Item2 / 100m, 2,
                         MidpointRounding.AwayFromZero),
                     extension is not null ? Text(extension.Reason) : legacy?.ExemptionReason)
                 { ExemptionReasonCode = extension is not null ? Text(extension.ReasonCode) :
                      legacy?.ExemptionReasonCode };
             })
             .OrderBy(t => t.Category, StringComparer.Ordinal)
             .ThenBy(t => t.Rate)
             .ToArray();

    /// <summary>
    /// Blank values become null, and other values are trimmed.
    /// </summary>
    private static string? Text(DetectedField<string> field)
        => field.HasValue && !string.IsNullOrWhiteSpace(field.Value)
            ? field.Value.Trim() : null;
}

namespace LANLARIO.Application;

/// <summary>
/// EN 16931 VAT category codes (UNTDID 5305).
/// </summary>
internal static class VatCategories
{
    public const string Standard = "S";
    public const string ZeroRated = "Z";
    public const string Exempt = "E";
    public const string ReverseCharge = "AE";
    public const string IntraCommunitySupply = "K";
    public const string ExtraCommunitySupply = "G";
    public const string NotTaxable = "O";
}

/// <summary>
/// The two categories InvoiceAmountsValidator treats apart for document allowances and charges.
/// </summary>
internal static class AdjustmentVatCategoryCodes
{
    public const string Standard = VatCategories.Standard;
    public const string NotSubject = VatCategories.NotTaxable;
}

internal static class VatCategoryCode
{
    public const string ZeroRated = VatCategories.ZeroRated;
}

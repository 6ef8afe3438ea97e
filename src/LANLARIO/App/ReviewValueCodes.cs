namespace LANLARIO.App;

/// <summary>
/// Codes the review rows offer: EN 16931 VAT category codes (UNCL 5305) and UN/ECE
/// Recommendation 20 unit codes. The labels are hidden texts and return their own names.
/// </summary>
internal static class ReviewValueCodes
{
    public const string VatStandard = "S";
    public const string VatReduced = "AA";
    public const string VatZero = "Z";
    public const string VatReverseCharge = "AE";
    public const string VatIntraCommunityDelivery = "K";
    public const string VatExport = "G";
    public const string VatExempt = "E";
    public const string VatRateZero = "0";

    public const string UnitEach = "C62";
    public const string UnitKilogram = "KGM";
    public const string UnitGram = "GRM";
    public const string UnitLiter = "LTR";
    public const string UnitMilliliter = "MLT";
    public const string UnitMeter = "MTR";
    public const string UnitCentimeter = "CMT";
    public const string UnitMillimeter = "MMT";
    public const string UnitBox = "XBX";
    public const string UnitPackage = "XPK";
    public const string UnitHour = "HUR";

    public static string VatStandardLabel => nameof(VatStandardLabel);
    public static string VatReducedLabel => nameof(VatReducedLabel);
    public static string VatZeroLabel => nameof(VatZeroLabel);
    public static string VatReverseChargeLabel => nameof(VatReverseChargeLabel);
    public static string VatIntraCommunityDeliveryLabel => nameof(VatIntraCommunityDeliveryLabel);
    public static string VatExportLabel => nameof(VatExportLabel);
    public static string VatExemptLabel => nameof(VatExemptLabel);
}

/// <summary>EN 16931 VAT category code of received-payment allocations.</summary>
internal static class VatCategoryCodes
{
    public const string StandardRate = ReviewValueCodes.VatStandard;
}

/// <summary>Codes of business issues the review window reacts to.</summary>
internal static class ValidationCodes
{
    /// <summary>InvoiceServiceTimingValidator's code for an invoice with no delivery date or service period.</summary>
    public const string InvoiceSaleDate = "timing_missing";
}

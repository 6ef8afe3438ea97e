using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Rule codes, messages and field paths of InvoiceAmountsValidator. Paths take the forms the review
/// window reads: "Lines[i].Field", "Adjustments[i].Field" and "DocumentTotals.BT-n". Rule codes and
/// messages are not in the project; each holds its own name.
/// </summary>
internal static class EInvoiceValidator
{
    // Rule codes.
    public const string ErrorAccounting = nameof(ErrorAccounting);
    public const string ErrorBase = nameof(ErrorBase);
    public const string ErrorSemantic = nameof(ErrorSemantic);
    public const string ErrorTax = nameof(ErrorTax);
    public const string ErrorTaxPoint = nameof(ErrorTaxPoint);

    // Messages and message parts.
    public const string AcceptedTolerance = nameof(AcceptedTolerance);
    public const string AllowanceReasonBt = nameof(AllowanceReasonBt);
    public const string AllowanceReasonCode = nameof(AllowanceReasonCode);
    public const string AmountRange = nameof(AmountRange);
    public const string AmountTooLong = nameof(AmountTooLong);
    public const string Bt109Existing = nameof(Bt109Existing);
    public const string ChargeReasonCode = nameof(ChargeReasonCode);
    public const string CountIntegerExpected = nameof(CountIntegerExpected);
    public const string DecimalExpected = nameof(DecimalExpected);
    public const string DocumentTotal = nameof(DocumentTotal);
    public const string Ellipsis = nameof(Ellipsis);
    public const string EmptyCode = nameof(EmptyCode);
    public const string Found = nameof(Found);
    public const string LineArithmetic = nameof(LineArithmetic);
    public const string LineTotal = nameof(LineTotal);
    public const string MaxQuantityDecimals = nameof(MaxQuantityDecimals);
    public const string MinBaseQuantity = nameof(MinBaseQuantity);
    public const string MissingInvoiceNumber = nameof(MissingInvoiceNumber);
    public const string MissingTaxCategoryCode = nameof(MissingTaxCategoryCode);
    public const string NoLines = nameof(NoLines);
    public const string NonNegativeAmount = nameof(NonNegativeAmount);
    public const string NumericFormat = nameof(NumericFormat);
    public const string TaxTotal = nameof(TaxTotal);
    public const string Zero = nameof(Zero);

    /// <summary>
    /// Joins a line path to a property name ("Lines[0]." + "" + "Discount") and ends the BT-109
    /// message, so it adds nothing.
    /// </summary>
    public const string BR15TaxExclusiveAmount = "";

    /// <summary>
    /// Turns "Discount" or "Charge" into the reason property, "DiscountReason" or "ChargeReason".
    /// </summary>
    public const string MissingExpected = "Reason";

    // Number format of the BT-109 message. The culture is not in the project; the invariant
    // culture ("") keeps the format fixed without naming one.
    public const string CultureId = "";
    public const string Standard2 = "N2";

    // Document totals.
    public const string AmountPrefix = "DocumentTotals.";
    public const string DocTotal = AmountPrefix + "BT-106";
    public const string BT107 = AmountPrefix + "BT-107";
    public const string BT108 = AmountPrefix + "BT-108";
    public const string BT109 = AmountPrefix + "BT-109";
    public const string BT110 = AmountPrefix + "BT-110";
    public const string GrossTotal = AmountPrefix + "BT-112";
    public const string BT113 = AmountPrefix + "BT-113";
    public const string BalanceDue = AmountPrefix + "BT-115";

    // Invoice lines: "Lines[" + index + "]." + property.
    public const string LinePathPrefix = "Lines[";
    public const string LineQuantity = nameof(InvoiceLine.Quantity);
    public const string LineUnitPrice = nameof(InvoiceLine.UnitPrice);
    public const string LineNetAmount = "LineNetAmount";
    public const string LineDiscount = nameof(InvoiceLine.Discount);
    public const string LineCharge = nameof(InvoiceLine.Charge);
    public const string LinePriceBaseQuantity = nameof(InvoiceLine.PriceBaseQuantity);
    public const string LineDiscountReason = nameof(InvoiceLine.DiscountReason);
    public const string LineChargeReason = nameof(InvoiceLine.ChargeReason);

    // Document allowances and charges: "Adjustments[" + index + "]." + property.
    public const string DocumentAdjustmentPathPrefix = "Adjustments[";
    public const string DocumentAdjustmentAmount = nameof(InvoiceAdjustment.Amount);
    public const string DocumentAdjustmentBase = nameof(InvoiceAdjustment.BaseAmount);
    public const string DocumentAdjustmentReason = nameof(InvoiceAdjustment.Reason);
    public const string DocumentAdjustmentReasonCode = nameof(InvoiceAdjustment.ReasonCode);
    public const string DocumentAdjustmentCategory = nameof(InvoiceAdjustment.VatCategory);
    public const string DocumentAdjustmentVatRate = nameof(InvoiceAdjustment.VatRate);
    public const string DocumentAdjustmentPercentage = nameof(InvoiceAdjustment.Percentage);
}

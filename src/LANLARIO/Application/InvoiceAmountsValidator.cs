/*
 * Checks an invoice's monetary amounts and returns every problem it finds as an Error-severity
 * issue. Issues from InvoiceReceivedPaymentsValidator come first, then field checks on the totals,
 * per-line checks, and per-adjustment checks, all added to one list. Cross-checks follow: line net
 * sum, allowance and charge sums, tax-exclusive, tax, gross and payable totals. Each cross-check
 * runs only when every value it needs is present, so a missing field yields its own field issue
 * rather than a chain of mismatches. The two RequireField overloads report conflicting, missing
 * and low-confidence fields, and the decimal one also enforces two decimal places.
 */
using System.Globalization;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceAmountsValidator
{
    /// <summary>
    /// VAT category codes accepted on document adjustments; the comparer is Ordinal, so matching is
    /// case-sensitive.
    /// </summary>
    private static readonly HashSet<string> RateCategories = new(StringComparer.Ordinal) { AdjustmentVatCategoryCodes.Standard, "C", "E", "K", "L", "O", "Z" };
    /// <summary>
    /// Reason codes accepted on adjustments whose IsCharge is false.
    /// </summary>
    private static readonly HashSet<string> AllowanceReasonCodes = new(StringComparer.Ordinal) { "41", "60", "70", "71", "88", "95", "100", "102", "103", "104", "105", "H87", "ZZZ" };
    /// <summary>
    /// Reason codes accepted on adjustments whose IsCharge is true; a repeated entry is simply
    /// ignored by the set.
    /// </summary>
    private static readonly HashSet<string> ChargeReasonCodes = new(StringComparer.Ordinal) { "FC", "SAA", "SAD", "TAC", "TCS", "TSR", "TV", "WH", "AA", "AAA", "AAC", "AAD", "AAE", "AAF", "AAH", "AAI", "AAS", "AAT", "AAV", "AAY", "AAZ", "ABA", "ABB", "ABC", "ABD", "ABF", "ABK", "ABL", "ABN", "ABR", "ABS", "ABT", "ABU", "ACF", "ACG", "ACH", "ACI", "ACJ", "ACK", "ACL", "ACM", "ACS", "ADC", "ADE", "ADJ", "ADK", "ADL", "ADO", "ADQ", "ADR", "ADT", "ADW", "ADY", "ADZ", "AEA", "AEB", "AEC", "AED", "AEF", "AEH", "AEI", "AEJ", "AEK", "AEL", "AEM", "AEN", "AEO", "AEP", "AEQ", "AER", "AES", "AET", "AEU", "AEV", "AEW", "AEX", "AEY", "AEZ", "AF", "AFC", "AFF", "AFH", "AFI", "AFL", "AFP", "AFQ", "AFR", "AFS", "AFT", "AFU", "AFV", "AFW", "AFX", "AFY", "AFZ", "AGA", "AGC", "AGF", "AGG", "AGH", "AGI", "AGS", "AGU", "AH", "AIA", "AIC", "ALB", "ALC", "ALD", "ALE", "ALF", "ALG", "APD", "APE", "APF", "APH", "API", "APR", "APT", "ARD", "ASU", "ASW", "AT", "AWB", "AWH", "AWR", "AWT", "AY", "AZZ", "B", "B1", "B2", "B3", "B4", "B5", "B6", "C", "C2", "C3", "C4", "C5", "C6", "C7", "C8", "CAB", "CAC", "CAD", "CAE", "CAF", "CAI", "CAJ", "CAK", "CAL", "CAM", "CAN", "CAO", "CAP", "CAQ", "CAR", "CAS", "CAT", "CAU", "CAV", "CAW", "CAX", "CAY", "CAZ", "CD", "CG", "CJ", "CK", "CL", "CO", "CP", "CQ", "CR", "CS", "CST", "CT", "CV", "CZZ", "CZZ", "D", "DAB", "DAC", "DAD", "DAF", "DAG", "DAI", "DAJ", "DAK", "DAM", "DAN", "DAP", "DAQ", "DAS", "DAT", "DAU", "DAV", "DAW", "DAX", "DAZ", "DL", "DM", "DR", "DY", "EG", "EP", "ER", "F1", "F2", "F3", "F4", "F5", "F6", "FA", "FB", "FC", "FH", "FAB", "FAC", "FI", "FP", "G", "GAA", "GAB", "GAC", "GAD", "GAF", "GAG", "GAI", "GAS", "GAT", "GAU", "GAW", "GAX", "GAY", "GAZ", "GO", "H", "H2", "HH", "HM", "HR", "HWE", "HWH", "HWY", "HY", "I", "IAA", "IAB", "IAC", "IB", "IC", "IF", "IL", "IR", "IS", "IT", "J", "JN", "K", "KO", "KP", "L", "L1", "M", "M2", "M3", "M5", "M6", "M7", "M8", "M9", "MAE", "MI", "MR", "MRU", "MSU", "MT", "MU", "MV", "N1", "N2", "N7", "N9", "NAA", "NAB", "NAC", "NAD", "NAE", "NAF", "NH", "NW", "OA", "P9", "PA", "PAA", "PAB", "PAC", "PAD", "PAE", "PC", "PD", "PG", "PR", "Q3", "Q4", "Q5", "Q6", "Q7", "Q8", "Q9", "R1", "RAB", "RAC", "RAD", "RAF", "RD", "RF", "RH", "RJ", "RV", "RX", "RY", "RZ", "S2", "S3", "S4", "S5", "S9", "SA", "SAD", "SAE", "SAI", "SG", "SH", "SM", "SP", "SU", "SX", "TA", "TAB", "TAC", "TC", "TD", "TH", "TL", "TO", "TP", "TQ", "TR", "U1", "U2", "U3", "U4", "U5", "U6", "U7", "U9", "UAE", "UH1", "UD1", "UD1", "UD2", "UD2", "UD3", "UT", "V9", "VA", "VAB", "VAT", "VC", "VM", "W1", "W2", "W4", "W5", "W6", "W7", "W8", "W9", "WH", "WH1", "WR", "YY1", "YY2", "YY3", "YY4", "YY5", "YY9", "ZW", "ZZ" };

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        var issues = new List<ValidationIssue>();
        issues.AddRange(new InvoiceReceivedPaymentsValidator().Validate(invoice));
        var totals = invoice.Totals;
        // Each total is paired with the reference that, after AmountPrefix, becomes the issue
        // location; these five must be present.
        foreach (var (total, eincdoc) in new (DetectedField<decimal> Value, string Ref)[]
        {
            (totals.LineNetAmount, "BT-106"),
            (totals.TaxExclusiveAmount, "BT-109"),
            (totals.TaxAmount, "BT-110"),
            (totals.TaxInclusiveAmount, "BT-112"),
            (totals.PayableAmount, "BT-115")
        })
        {
            RequireField(total, EInvoiceValidator.AmountPrefix + eincdoc, required: true, ref issues);
        }

        // These totals may be absent; they are only flagged when conflicting, low-confidence or
        // given with more than two decimals.
        foreach (var (optional, eincdoc) in new (DetectedField<decimal> Value, string Ref)[]
        {
            (totals.AllowanceTotal, "BT-107"),
            (totals.ChargeTotal, "BT-108"),
            (totals.PrepaidAmount, "BT-113"),
            (totals.RoundingAmount, "BT-114")
        })
        {
            RequireField(optional, EInvoiceValidator.AmountPrefix + eincdoc, required: false, ref issues);
        }

        // This check is separate from the field check, so a negative prepaid amount can add a
        // second issue for the same field.
        if (totals.PrepaidAmount.HasValue && totals.PrepaidAmount.Value < 0)
        {
            Add(EInvoiceValidator.ErrorTaxPoint, EInvoiceValidator.BT113 + EInvoiceValidator.Ellipsis + EInvoiceValidator.NonNegativeAmount, EInvoiceValidator.BT113, ref issues);
        }

        for (var index = 0; index < invoice.Lines.Count; index++)
        {
            var line = invoice.Lines[index];
            // The index is zero-based, so the third line gets LinePathPrefix + "2].".
            var path = EInvoiceValidator.LinePathPrefix + index + "].";
            // Quantity, unit price and price base quantity use the generic overload explicitly to
            // skip the two-decimal rule; their precision is checked by the loop below instead.
            RequireField<decimal>(line.Quantity, path + EInvoiceValidator.LineQuantity, required: true, ref issues);
            RequireField<decimal>(line.UnitPrice, path + EInvoiceValidator.LineUnitPrice, required: true, ref issues);
            RequireField(line.NetAmount, path + EInvoiceValidator.LineNetAmount, required: true, ref issues);
            RequireField(line.Discount, path + EInvoiceValidator.LineDiscount, required: false, ref issues);
            RequireField(line.Charge, path + EInvoiceValidator.LineCharge, required: false, ref issues);
            RequireField<decimal>(line.PriceBaseQuantity, path + EInvoiceValidator.LinePriceBaseQuantity, required: false, ref issues);
            RequireField(line.DiscountReason, path + EInvoiceValidator.LineDiscountReason, required: false, ref issues);
            RequireField(line.ChargeReason, path + EInvoiceValidator.LineChargeReason, required: false, ref issues);
            foreach (var (total, name) in new (DetectedField<decimal> Value, string Name)[] { (line.Quantity, nameof(line.Quantity)), (line.UnitPrice, nameof(line.UnitPrice)), (line.PriceBaseQuantity, nameof(line.PriceBaseQuantity)) })
            {
                // A value equals its rounding to 18 places only if it has at most 18 fractional
                // digits; 0.1234567890123456789 (19 digits) is flagged.
                if (total.HasValue && total.Value != decimal.Round(total.Value, 18))
                {
                    Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.MaxQuantityDecimals, path + EInvoiceValidator.BR15TaxExclusiveAmount + name, ref issues);
                }
            }

            // A missing base quantity counts as 1; a present zero or negative one is flagged and
            // also blocks the arithmetic check further down.
            var basis = line.PriceBaseQuantity.HasValue ? line.PriceBaseQuantity.Value : decimal.One;
            if (basis <= 0)
                Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.MinBaseQuantity, path + EInvoiceValidator.LinePriceBaseQuantity, ref issues);

            // Discount and charge get the same three checks, each paired with its own reason
            // field.
            foreach (var (amount, reason, name) in new (DetectedField<decimal> Value, DetectedField<string> Reason, string Name)[] { (line.Discount, line.DiscountReason, nameof(line.Discount)), (line.Charge, line.ChargeReason, nameof(line.Charge)) })
            {
                if (amount.HasValue && amount.Value < 0)
                    Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.NonNegativeAmount, path + EInvoiceValidator.BR15TaxExclusiveAmount + name, ref issues);
                // A positive amount needs a present, non-blank reason; a blank reason counts as
                // missing here.
                if (amount.HasValue && amount.Value > 0 && (!reason.HasValue || string.IsNullOrWhiteSpace(reason.Value)))
                    Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.AllowanceReasonCode, path + EInvoiceValidator.BR15TaxExclusiveAmount + name + EInvoiceValidator.MissingExpected, ref issues);
                // Any present reason, even a blank one, needs a nonzero amount.
                if (reason.HasValue && (!amount.HasValue || amount.Value == 0))
                    Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.Zero, path + EInvoiceValidator.BR15TaxExclusiveAmount + name, ref issues);
            }

            // The arithmetic is only compared when all three inputs exist and the basis is
            // positive, which also keeps the basis out of a division by zero.
            if (line.Quantity.HasValue && line.UnitPrice.HasValue && line.NetAmount.HasValue && basis > 0)
            {
                try
                {
                    // The product is computed and discarded so that a decimal overflow throws here
                    // and is reported as a range issue instead of a mismatch.
                    _ = line.Quantity.Value * line.UnitPrice.Value;
                    // A missing discount or charge counts as 0 in the comparison.
                    if (!InvoiceLineArithmetic.MatchesOriginal(line.Quantity.Value, line.UnitPrice.Value, basis, line.Discount.HasValue ? line.Discount.Value : 0, line.Charge.HasValue ? line.Charge.Value : 0, line.NetAmount.Value))
                        Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.LineArithmetic, path + EInvoiceValidator.LineNetAmount, ref issues);
                }
                catch (OverflowException)
                {
                    Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.AmountRange, path + EInvoiceValidator.LineNetAmount, ref issues);
                }
            }
        }

        for (var index = 0; index < invoice.Adjustments.Count; index++)
        {
            var adjustment = invoice.Adjustments[index];
            var path = EInvoiceValidator.DocumentAdjustmentPathPrefix + index + "].";
            RequireField(adjustment.Amount, path + EInvoiceValidator.DocumentAdjustmentAmount, required: true, ref issues);
            RequireField(adjustment.BaseAmount, path + EInvoiceValidator.DocumentAdjustmentBase, required: false, ref issues);
            RequireField(adjustment.Reason, path + EInvoiceValidator.DocumentAdjustmentReason, required: false, ref issues);
            RequireField(adjustment.ReasonCode, path + EInvoiceValidator.DocumentAdjustmentReasonCode, required: false, ref issues);
            RequireField(adjustment.VatCategory, path + EInvoiceValidator.DocumentAdjustmentCategory, required: true, ref issues);
            // The rate is required unless the category is present and equals NotSubject; a missing
            // category therefore also makes the rate required.
            RequireField<decimal>(adjustment.VatRate, path + EInvoiceValidator.DocumentAdjustmentVatRate, !adjustment.VatCategory.HasValue || adjustment.VatCategory.Value != AdjustmentVatCategoryCodes.NotSubject, ref issues);
            RequireField<decimal>(adjustment.Percentage, path + EInvoiceValidator.DocumentAdjustmentPercentage, required: false, ref issues);
            if (adjustment.Amount.HasValue && adjustment.Amount.Value < 0)
                Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.Zero, path + EInvoiceValidator.DocumentAdjustmentAmount, ref issues);
            if (!adjustment.Reason.HasValue && !adjustment.ReasonCode.HasValue)
                Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.AllowanceReasonBt, path + EInvoiceValidator.DocumentAdjustmentReason, ref issues);
            // The code is looked up in the charge set or the allowance set, chosen by IsCharge.
            if (adjustment.ReasonCode.HasValue && !(adjustment.IsCharge ? ChargeReasonCodes : AllowanceReasonCodes).Contains(adjustment.ReasonCode.Value))
                Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.EmptyCode, path + EInvoiceValidator.DocumentAdjustmentReasonCode, ref issues);
            // Flagged when the category is not in RateCategories, when NotSubject carries any
            // rate, when Standard has a rate of 0 or less, or when any other category has a
            // nonzero rate. A missing rate alone is not flagged here; the required-field check
            // above covers it.
            if (adjustment.VatCategory.HasValue && (!RateCategories.Contains(adjustment.VatCategory.Value) || (adjustment.VatCategory.Value == AdjustmentVatCategoryCodes.NotSubject ? adjustment.VatRate.HasValue : adjustment.VatRate.HasValue && (adjustment.VatCategory.Value == AdjustmentVatCategoryCodes.Standard ? adjustment.VatRate.Value <= 0 : adjustment.VatRate.Value != 0))))
                Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.DecimalExpected, path + EInvoiceValidator.DocumentAdjustmentVatRate, ref issues);
            // A percentage needs a base amount, and neither may be negative.
            if (adjustment.Percentage.HasValue && (!adjustment.BaseAmount.HasValue || adjustment.Percentage.Value < 0 || adjustment.BaseAmount.Value < 0))
                Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.ChargeReasonCode, path + EInvoiceValidator.DocumentAdjustmentPercentage, ref issues);
            // The amount must equal base × percentage / 100 rounded to two places away from zero;
            // base 33.33 at 1.5 gives 0.49995, which must be stated as 0.50.
            if (adjustment.Percentage.HasValue && adjustment.BaseAmount.HasValue && adjustment.Amount.HasValue && decimal.Round(adjustment.BaseAmount.Value * adjustment.Percentage.Value / 100m, 2, MidpointRounding.AwayFromZero) != adjustment.Amount.Value)
                Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.LineArithmetic, path + EInvoiceValidator.DocumentAdjustmentAmount, ref issues);
        }

        // All sum checks need at least one line and a net amount on every line; with no lines,
        // only the gross and payable checks below run.
        if (invoice.Lines.Count > 0 && invoice.Lines.All(line => line.NetAmount.HasValue))
        {
            var lineNetTotal = invoice.Lines.Sum(line => line.NetAmount!.Value);
            if (totals.LineNetAmount.HasValue && lineNetTotal != totals.LineNetAmount.Value) Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.LineTotal, EInvoiceValidator.DocTotal, ref issues);
            // With no adjustments this holds trivially, and both sums are 0.
            if (invoice.Adjustments.All(adjustment => adjustment.Amount.HasValue))
            {
                var allowances = invoice.Adjustments.Where(adjustment => !adjustment.IsCharge).Sum(adjustment => adjustment.Amount!.Value);
                var charges = invoice.Adjustments.Where(adjustment => adjustment.IsCharge).Sum(adjustment => adjustment.Amount!.Value);
                // A missing total counts as 0, so adjustments present without an allowance or
                // charge total are flagged.
                if ((totals.AllowanceTotal.HasValue ? totals.AllowanceTotal.Value : 0) != allowances) Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.DocumentTotal, EInvoiceValidator.BT107, ref issues);
                if ((totals.ChargeTotal.HasValue ? totals.ChargeTotal.Value : 0) != charges) Add(EInvoiceValidator.ErrorSemantic, EInvoiceValidator.CountIntegerExpected, EInvoiceValidator.BT108, ref issues);
                // Expected tax-exclusive amount, for example line nets 100.00 + 50.00, allowances
                // 10.00 and charges 5.00 give 145.00.
                var bt109 = lineNetTotal - allowances + charges;
                if (totals.TaxExclusiveAmount.HasValue && bt109 != totals.TaxExclusiveAmount.Value)
                {
                    // The message shows the expected value, the found value and their absolute
                    // difference, formatted with Standard2 in the culture named by CultureId.
                    var culture = CultureInfo.GetCultureInfo(EInvoiceValidator.CultureId);
                    var difference = Math.Abs(totals.TaxExclusiveAmount.Value - bt109);
                    Add(EInvoiceValidator.ErrorTax, string.Create(culture, $"{EInvoiceValidator.Bt109Existing}{bt109.ToString(EInvoiceValidator.Standard2, culture)}{EInvoiceValidator.Found}{totals.TaxExclusiveAmount.Value.ToString(EInvoiceValidator.Standard2, culture)}{EInvoiceValidator.AcceptedTolerance}{difference.ToString(EInvoiceValidator.Standard2, culture)}{EInvoiceValidator.BR15TaxExclusiveAmount}"), EInvoiceValidator.BT109, ref issues);
                }
            }

            // The tax summary is only built when every line and adjustment has a category and a
            // rate (or is NotSubject), and every adjustment has an amount.
            if (invoice.Lines.All(line => line.VatCategory.HasValue && (line.VatRate.HasValue || line.VatCategory.Value == AdjustmentVatCategoryCodes.NotSubject)) && invoice.Adjustments.All(adjustment => adjustment.Amount.HasValue && adjustment.VatCategory.HasValue && (adjustment.VatRate.HasValue || adjustment.VatCategory.Value == AdjustmentVatCategoryCodes.NotSubject)))
            {
                // The comparison is exact, with no difference.
                if (totals.TaxAmount.HasValue && InvoiceTaxSummary.Build(invoice).Sum(breakdown => breakdown.TaxAmount) != totals.TaxAmount.Value)
                    Add(EInvoiceValidator.ErrorTax, EInvoiceValidator.TaxTotal, EInvoiceValidator.BT110, ref issues);
            }
        }

        // This uses only the three stated totals, so it runs even when lines or adjustments are
        // incomplete.
        if (totals.TaxExclusiveAmount.HasValue && totals.TaxAmount.HasValue && totals.TaxInclusiveAmount.HasValue && totals.TaxExclusiveAmount.Value + totals.TaxAmount.Value != totals.TaxInclusiveAmount.Value)
        {
            Add(EInvoiceValidator.ErrorTax, EInvoiceValidator.AmountTooLong, EInvoiceValidator.GrossTotal, ref issues);
        }

        if (totals.TaxInclusiveAmount.HasValue && totals.PayableAmount.HasValue)
        {
            // For example, inclusive 121.00, prepaid 20.00 and rounding 0.01 give 101.01 payable;
            // a missing prepaid or rounding amount counts as 0.
            var expected = totals.TaxInclusiveAmount.Value - (totals.PrepaidAmount.HasValue ? totals.PrepaidAmount.Value : 0) + (totals.RoundingAmount.HasValue ? totals.RoundingAmount.Value : 0);
            if (expected != totals.PayableAmount.Value)
                Add(EInvoiceValidator.ErrorTax, EInvoiceValidator.NoLines, EInvoiceValidator.BalanceDue, ref issues);
        }

        return issues;
    }

    /// <summary>
    /// Every issue created by this class goes through here with Error severity.
    /// </summary>
    private static void Add(string rule, string message, string location, ref List<ValidationIssue> issues) => issues.Add(new ValidationIssue(rule, message, ValidationSeverity.Error, location));

    /// <summary>
    /// A conflicting field, or a required field with no value, gets one issue and returns, so it is
    /// not also reported as low-confidence. An absent optional field adds nothing.
    /// </summary>
    private static void RequireField<T>(DetectedField<T> field, string location, bool required, ref List<ValidationIssue> issues)
    {
        if (field.Status == FieldStatus.Conflicting || (required && !field.HasValue))
        {
            Add(EInvoiceValidator.ErrorAccounting, EInvoiceValidator.MissingTaxCategoryCode, location, ref issues);
            return;
        }

        if (field.Status == FieldStatus.LowConfidence)
        {
            Add(EInvoiceValidator.ErrorBase, EInvoiceValidator.MissingInvoiceNumber, location, ref issues);
        }
    }

    /// <summary>
    /// Calls passing a DetectedField&lt;decimal&gt; without type arguments bind to this non-generic
    /// overload. It adds the two-decimal rule even after a conflicting or low-confidence issue;
    /// 12.345 is flagged, while 12.3400 passes because decimal equality ignores trailing zeros.
    /// </summary>
    private static void RequireField(DetectedField<decimal> field, string location, bool required, ref List<ValidationIssue> issues)
    {
        RequireField<decimal>(field, location, required, ref issues);
        if (field.HasValue && field.Value != decimal.Round(field.Value, 2))
        {
            Add(EInvoiceValidator.ErrorBase, EInvoiceValidator.NumericFormat, location, ref issues);
        }
    }
}

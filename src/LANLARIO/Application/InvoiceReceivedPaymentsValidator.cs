/*
 * Checks the received-payments block of an invoice for internal consistency and returns the
 * problems found as error-severity issues. It first checks that adjustment rows point to detected
 * payments, then returns early when there are no payments. Otherwise it walks each payment and its
 * allocations, checking identifiers, detected fields, VAT category against rate and exemption
 * basis, and net plus tax against gross. Along the way it sums allocation gross amounts and tracks
 * whether every entry was readable. Only when all entries were readable is the sum compared with
 * the invoice's declared prepaid amount. The local helpers share the one issue list.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Schema-level consistency of the received-payments block, an independent readiness layer
/// (cf. <see cref="InvoiceTaxValidator"/>): every check here is computed from the detected values alone.
/// </summary>
public sealed class InvoiceReceivedPaymentsValidator
{
    /// <summary>
    /// Ordinal set of the VAT categories this validator accepts for allocations; a category outside
    /// it fails the category check and skips the exemption-reason requirement.
    /// </summary>
    private static readonly HashSet<string> knownVatCategories = new(StringComparer.Ordinal)
    {
        InvoiceTaxValidator.VatZero,
        InvoiceTaxValidator.VatExempt,
        InvoiceTaxValidator.VatReverseCharge,
        InvoiceTaxValidator.VatMarginProcedureArticle119,
        InvoiceTaxValidator.VatMarginProcedureArticle120,
        InvoiceTaxValidator.VatMarginProcedureArticle120Physician,
        InvoiceTaxValidator.VatVatDue,
    };

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);

        var issues = new List<ValidationIssue>();

        // Runs before the early return below, so a dangling payment reference on an adjustment is
        // reported even when the invoice has no detected payments at all.
        foreach (var (adjustment, index) in invoice.Adjustments.Select((a, i) => (a, i)))
        {
            if (adjustment.ReceivedPaymentId is not null
                && !invoice.ReceivedPayments.Any(p => p.Id == adjustment.ReceivedPaymentId))
            {
                Add(
                    "po_settlement_payment_not_detected",
                    "Wiersz korygujący z KodFormyRozliczenia=3 wskazuje płatność, która nie została wykryta na tej fakturze.",
                    $"Adjustments[{index}]");
            }
        }

        // With no payments, only the prepaid-amount rule applies; a VAT invoice declaring, say,
        // 50.00 already paid gets one issue, and a zero or missing amount gets none.
        if (invoice.ReceivedPayments.Count == 0)
        {
            // A declared prepaid amount implies a detected payment.
            if (invoice.Header.Type == InvoiceType.Vat
                && invoice.Totals.PrepaidAmount.HasValue
                && invoice.Totals.PrepaidAmount.Value > 0)
            {
                Add(
                    "po_prepayment_without_payment",
                    "Faktura VAT zapłaty ma zadeklarowaną kwotę już zapłaconą, ale brak wykrytej sekcji „Płatności”.",
                    InvoiceDocumentFields.PrepaidAmount);
            }

            return issues;
        }

        // Payment Ids and trimmed receipt references are collected here to find duplicates across
        // all payments of this invoice.
        var paymentIds = new HashSet<string>(StringComparer.Ordinal);
        var receiptReferences = new HashSet<string>(StringComparer.Ordinal);
        // Cleared whenever any entry cannot be trusted for the total; it alone decides whether the
        // prepaid-amount comparison at the end runs.
        var allSchemaValid = true;
        decimal receivedGrossSum = 0;

        for (var index = 0; index < invoice.ReceivedPayments.Count; index++)
        {
            var payment = invoice.ReceivedPayments[index];
            var entryPath = $"ReceivedPayments[{index}]";

            // A blank Id is reported without being added; for a non-blank Id, HashSet.Add returns
            // false on its second and later appearances, so only the repeats are reported.
            if (string.IsNullOrWhiteSpace(payment.Id) || !paymentIds.Add(payment.Id))
            {
                Add(
                    "po_rw_duplicate_id",
                    "Identyfikatory pozycji płatności nie mogą być puste ani powtarzać się.",
                    entryPath);
            }

            var receivedOk = RequireField(payment.Received, $"{entryPath}.Received", required: true);
            // A Received value must be true and user-confirmed; otherwise this payment's
            // allocations are left out of the gross sum and the aggregate check is skipped.
            if (payment.Received.HasValue && (!payment.Received.Value || !payment.Received.UserConfirmed))
            {
                Add(
                    "po_rw_received_unconfirmed",
                    "Otrzymanie zaliczki na fakturze zaliczkowej wymaga potwierdzenia przez użytkownika przed wydaniem.",
                    $"{entryPath}.Received");
                receivedOk = false;
            }

            RequireText(payment.InvoiceNumber, $"{entryPath}.InvoiceNumber", required: false);
            RequireField(payment.InvoiceDate, $"{entryPath}.InvoiceDate", required: false);
            RequireField(payment.PaymentDate, $"{entryPath}.PaymentDate", required: false);
            RequireText(payment.ReceiptReference, $"{entryPath}.ReceiptReference", required: false);

            // Copies the header date into a plain nullable DateOnly for the timing check.
            DateOnly? invoiceDate = invoice.Header.InvoiceDate.HasValue ? invoice.Header.InvoiceDate.Value : null;
            issues.AddRange(InvoiceReceiptTiming.Validate(payment, invoiceDate, entryPath));

            if (payment.InvoiceDate.HasValue && !payment.InvoiceNumber.HasValue)
            {
                Add(
                    "po_rw_invoicedate_requires_number",
                    "Data faktury zapłaty bez numeru tej faktury nie ma sensu informacyjnego.",
                    $"{entryPath}.InvoiceNumber");
            }

            // A date after the issue date of this invoice can only be a mis-read.
            if (invoice.Header.InvoiceDate.HasValue)
            {
                if (payment.InvoiceDate.HasValue && payment.InvoiceDate.Value > invoice.Header.InvoiceDate.Value)
                {
                    Add(
                        "po_rw_invoicedate_future",
                        "Data faktury zapłaty nie może przypadać po dacie wystawienia tej faktury.",
                        $"{entryPath}.InvoiceDate");
                }

                if (payment.PaymentDate.HasValue && payment.PaymentDate.Value > invoice.Header.InvoiceDate.Value)
                {
                    Add(
                        "po_rw_paymentdate_future",
                        "Data faktury zapłaty nie może przypadać po dacie wystawienia tej faktury.",
                        $"{entryPath}.PaymentDate");
                }
            }

            // References are compared after trimming, so "R1" and " R1 " collide; blank references
            // are skipped.
            if (payment.ReceiptReference.HasValue
                && !string.IsNullOrWhiteSpace(payment.ReceiptReference.Value)
                && !receiptReferences.Add(payment.ReceiptReference.Value.Trim()))
            {
                Add(
                    "po_rw_duplicate_reference",
                    "Odwołania pokwitowań/dokumentów nie powinny duplikować się w sekcji „Płatności”.",
                    $"{entryPath}.ReceiptReference");
            }

            // An empty allocation list disables the aggregate check, since the payment then
            // contributes nothing to the gross sum.
            if (payment.Allocations.Count == 0)
            {
                Add(
                    "po_rw_allocations_empty",
                    "Płatność otrzymana przed wykonaniem usługi musi zawierać co najmniej jeden zestaw podsuwalnych wartości.",
                    $"{entryPath}.Allocations");
                allSchemaValid = false;
            }

            // Allocation Ids only need to be unique within one payment; the same Id may appear
            // under different payments.
            var allocationIds = new HashSet<string>(StringComparer.Ordinal);
            var entryConvertible = true;

            for (var allocationIndex = 0; allocationIndex < payment.Allocations.Count; allocationIndex++)
            {
                var allocation = payment.Allocations[allocationIndex];
                var allocationPath = $"{entryPath}.Allocations[{allocationIndex}]";

                if (string.IsNullOrWhiteSpace(allocation.Id) || !allocationIds.Add(allocation.Id))
                {
                    Add(
                        "po_rw_duplicate_id",
                        "Identyfikatory zestawów podsuwalnych wartości nie mogą być puste ani powtarzać się.",
                        allocationPath);
                }

                var netOk = RequireMoney(allocation.NetAmount, $"{allocationPath}.NetAmount");
                var taxOk = RequireMoney(allocation.TaxAmount, $"{allocationPath}.TaxAmount");
                var grossOk = RequireMoney(allocation.GrossAmount, $"{allocationPath}.GrossAmount");
                var categoryOk = RequireText(
                    allocation.VatCategory,
                    $"{allocationPath}.VatCategory",
                    required: true);
                // A rate is required unless the category is present and equals the VAT-due
                // category; when the category itself is missing, the rate is required too.
                var rateOk = RequireField(
                    allocation.VatRate,
                    $"{allocationPath}.VatRate",
                    required: !allocation.VatCategory.HasValue || allocation.VatCategory.Value != InvoiceTaxValidator.VatVatDue);

                RequireText(allocation.ExemptionReason, $"{allocationPath}.ExemptionReason", false);
                RequireText(allocation.ExemptionReasonCode, $"{allocationPath}.ExemptionReasonCode", false);

                // Flags an unknown category, or a rate that does not fit the known category; for
                // the VAT-due category any detected rate counts as a mismatch, and clearing
                // categoryOk keeps this payment out of the grouped tax check below.
                if (allocation.VatCategory.HasValue
                    && (!knownVatCategories.Contains(allocation.VatCategory.Value)
                        || (allocation.VatCategory.Value == InvoiceTaxValidator.VatVatDue
                            ? allocation.VatRate.HasValue
                            : allocation.VatRate.HasValue
                              && (allocation.VatCategory.Value == InvoiceTaxValidator.VatZero
                                  ? allocation.VatRate.Value <= 0
                                  : allocation.VatRate.Value != 0))))
                {
                    Add(
                        "po_rw_vat_category_rate_mismatch",
                        "Stawka zestawu podsuwalnych wartości nie odpowiada rozpoznanej kategorii VAT.",
                        $"{allocationPath}.VatRate");
                    categoryOk = false;
                }

                if (allocation.VatCategory.HasValue)
                {
                    var mandatoryCategory = allocation.VatCategory.Value;
                    switch (mandatoryCategory)
                    {
                        // Under the zero category an exemption reason or code is not accepted.
                        case InvoiceTaxValidator.VatZero:
                            if (allocation.ExemptionReason.HasValue || allocation.ExemptionReasonCode.HasValue)
                            {
                                Add(
                                    "po_rw_exemption_not_allowed",
                                    "Wskazanie przyczyny lub podstawy zwolnienia jest dozwolone tylko przy stawce „zw”.",
                                    $"{allocationPath}.ExemptionReason");
                            }

                            break;
                        // Every other category in the known set must carry an exemption reason or
                        // code; unknown categories are skipped here because they were already
                        // reported above.
                        case InvoiceTaxValidator.VatExempt:
                        default:
                            if (knownVatCategories.Contains(mandatoryCategory)
                                && !allocation.ExemptionReason.HasValue
                                && !allocation.ExemptionReasonCode.HasValue)
                            {
                                Add(
                                    "po_rw_exemption_reason_required",
                                    "Stawka nieopodatkowana lub zwolniona wymaga wykrytej przyczyny albo podstawy zwolnienia.",
                                    $"{allocationPath}.ExemptionReason");
                            }

                            break;
                    }

                    if (allocation.ExemptionReasonCode.HasValue
                        && !InvoiceTaxValidator.IsKnownExemptionReasonCode(allocation.ExemptionReasonCode.Value))
                    {
                        Add(
                            "po_rw_exemption_code_unknown",
                            "Nierozpoznana podstawa zwolnienia; oczekiwano kodu P_19A.",
                            $"{allocationPath}.ExemptionReasonCode");
                    }

                    // Some categories determine the exemption basis; a different detected code is a reading error.
                    var expectedExemption = mandatoryCategory switch
                    {
                        InvoiceTaxValidator.VatMarginProcedureArticle119 =>
                            InvoiceTaxValidator.ExemptionCodeMarginProcedure,
                        InvoiceTaxValidator.VatMarginProcedureArticle120 =>
                            InvoiceTaxValidator.ExemptionCodeMarginProcedureArticle120,
                        InvoiceTaxValidator.VatMarginProcedureArticle120Physician =>
                            InvoiceTaxValidator.ExemptionCodeMarginProcedureArticle120Physician,
                        InvoiceTaxValidator.VatVatDue =>
                            InvoiceTaxValidator.ExemptionCodeVatDue,
                        _ => null,
                    };

                    // Only reported when the category fixes one basis and a different code was
                    // detected; a missing code is covered by the required-reason check.
                    if (expectedExemption is not null
                        && allocation.ExemptionReasonCode.HasValue
                        && allocation.ExemptionReasonCode.Value != expectedExemption)
                    {
                        Add(
                            "po_rw_exemption_code_mismatch",
                            "Podstawa zwolnienia nie odpowiada kodowi wymaganemu dla rozpoznanej stawki.",
                            $"{allocationPath}.ExemptionReasonCode");
                    }
                }

                // A zero gross amount is reported, but it still counts toward the sum and does not
                // clear allSchemaValid.
                if (allocation.GrossAmount.HasValue && allocation.GrossAmount.Value == 0)
                {
                    Add(
                        "po_rw_allocation_documentary_zero",
                        "Zerowa pozytywna kwota granicy podsuwalnych wartości jest kolizją dokumentową w obecnym builderze.",
                        $"{allocationPath}.GrossAmount");
                }

                // Decimal arithmetic throws OverflowException on overflow, so an extreme sum is
                // reported as an issue instead of ending validation.
                try
                {
                    // The three flags guarantee each amount is present, so the Value reads are
                    // safe; for example 100.00 net plus 23.00 tax needs 123.00 gross.
                    if (netOk && taxOk && grossOk && allocation.NetAmount.Value + allocation.TaxAmount.Value != allocation.GrossAmount.Value)
                    {
                        Add(
                            "po_rw_gross_mismatch",
                            "VatPrz − VatWW musi być równe KwotaBruttoPrzed.",
                            $"{allocationPath}.GrossAmount");
                    }

                    if (receivedOk && grossOk)
                    {
                        receivedGrossSum += allocation.GrossAmount.Value;
                    }
                    else
                    {
                        allSchemaValid = false;
                    }
                }
                catch (OverflowException)
                {
                    Add(
                        "po_rw_gross_overflow",
                        "Suma brutto podsuwalnych wartości przekracza dopuszczalny zakres kwot.",
                        allocationPath);
                    allSchemaValid = false;
                }

                // Gross validity is left out here; the grouped check below only reads net, tax,
                // category and rate.
                entryConvertible = entryConvertible && netOk && taxOk && categoryOk && rateOk;
            }

            if (entryConvertible)
            {
                // entryConvertible being true means every allocation has a category and net and
                // tax values, so the Value reads in the key and sums hold; a missing rate groups
                // as 0.
                foreach (var usedCategoryGroup in payment.Allocations.GroupBy(candidate => (candidate.VatCategory.Value, candidate.VatRate.HasValue ? candidate.VatRate.Value : 0m)))
                {
                    try
                    {
                        var netTotal = usedCategoryGroup.Sum(candidate => candidate.NetAmount.Value);
                        var taxTotal = usedCategoryGroup.Sum(candidate => candidate.TaxAmount.Value);
                        // Expected tax is net times rate, rounded to cents away from zero; for
                        // example net 100.05 at rate 23 gives 23.0115, rounded to 23.01.
                        var expectedTax = decimal.Round(netTotal * usedCategoryGroup.Key.Item2 / 100m, 2, MidpointRounding.AwayFromZero);
                        var mismatch = usedCategoryGroup.Key.Item1 != InvoiceTaxValidator.VatZero
                            ? taxTotal != 0
                            : Math.Abs(taxTotal - expectedTax) > 0.01m;

                        if (mismatch)
                        {
                            Add(
                                "po_rw_vat_category_mismatch",
                                "Suma netto i podatek w zestawie podsuwalnych wartości nie zgadzają się ze stawką VAT.",
                                $"{entryPath}.Allocations");
                        }
                    }
                    catch (OverflowException)
                    {
                        Add(
                            "po_rw_vat_mismatch_overflow",
                            "Suma kwot VAT w zestawie podsuwalnych wartości przekracza dopuszczalny zakres kwot.",
                            $"{entryPath}.Allocations");
                    }
                }
            }
        }

        // Runs only if every allocation of every payment had a confirmed receipt and a valid
        // gross, no overflow occurred, and no payment was empty; then payments with gross totals
        // 123.00 and 77.00 need a prepaid amount of exactly 200.00.
        if (allSchemaValid)
        {
            var prepaid = invoice.Totals.PrepaidAmount;
            RequireField(prepaid, InvoiceDocumentFields.PrepaidAmount, required: true);

            if (prepaid.HasValue && prepaid.Value != receivedGrossSum)
            {
                Add(
                    "po_rw_aggregate_mismatch",
                    "Łączna kwota zapłacona nie zgadza się z sumą pozycji otrzymanych płatności.",
                    InvoiceDocumentFields.PrepaidAmount);
            }
        }

        return issues;

        // Every issue this validator raises is an error and lands in the shared list.
        void Add(string code, string message, string path)
            => issues.Add(new ValidationIssue(code, message, ValidationSeverity.Error, path));

        // Returns false, with an issue, when the field is expired, required but absent, or needs
        // review; an absent optional field passes.
        bool RequireField<T>(DetectedField<T> field, string path, bool required = false)
        {
            if (field.Status == FieldStatus.Expired || (required && !field.HasValue))
            {
                Add("po_rw_field_required", "Brak wymaganej wykrytej wartości sekcji „Płatności”.", path);
                return false;
            }
            if (field.Status == FieldStatus.NeedsReview)
            {
                Add("po_rw_field_expired", "Wykryta wartość sekcji „Płatności” wygasła i wymaga ponownego potwierdzenia użytkownika.", path);
                return false;
            }

            return true;
        }

        // A money field must be present, readable, non-negative and have at most two decimal
        // places: 10.50 passes, while 10.005 rounds to 10.00, differs from itself and fails.
        bool RequireMoney(DetectedField<decimal> field, string path)
        {
            var validRequirement = RequireField(field, path, required: true);
            if (!field.HasValue)
            {
                return validRequirement;
            }

            if (field.Value != decimal.Round(field.Value, 2) || field.Value < 0)
            {
                Add("po_rw_money_invalid", "Kwota w sekcji „Płatności” musi być liczbą nieujemną o jednoznacznie dwóch miejscach po przecinku.", path);
                return false;
            }

            return validRequirement;
        }

        // A present but blank text is rejected even when the field is optional, since a detected
        // empty value carries no information.
        bool RequireText(DetectedField<string> field, string path, bool required = false)
        {
            var validValue = RequireField(field, path, required);
            if (field.HasValue && string.IsNullOrWhiteSpace(field.Value))
            {
                Add("po_rw_field_required", "Brak wymaganej wykrytej wartości sekcji „Płatności”.", path);
                return false;
            }

            return validValue;
        }
    }
}

/*
 * Validates invoices of the general advance-received type and builds the receipt note text for
 * their received payments. Validate returns nothing for other types. Otherwise it collects Error
 * issues through Issue: type confirmation, forbidden delivery and service-period fields, totals,
 * results from InvoicePaymentStatementBuilder, and each received payment with its allocations.
 * Only when none of those checks raises an issue does it compare the allocations with the tax
 * summary and measure the note from ReceiptNote, so those steps only see invoices that passed
 * every earlier check.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceReceivedAdvanceValidator
{
    public const string Kind = "general-advance-received";
    public const string ScopeNote = "Anzahlungsrechnung für eine noch nicht erbrachte Leistung. Zum Rechnungsdatum bereits erhaltene Zahlungen sind nachstehend ausgewiesen. Nur der verbleibende Zahlbetrag ist offen. Keine kumulierte Baurechnung.";

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        // Other invoice types get an empty list, so this validator can run on every invoice.
        if (invoice.Header.Type != InvoiceType.GeneralAdvanceReceived) return [];
        var issues = new List<ValidationIssue>();
        var h = invoice.Header;
        // The detected type must match the header type, be user-confirmed and have Confirmed
        // status; any failure raises one issue.
        if (!h.DetectedType.HasValue || h.DetectedType.Value != h.Type ||
            !h.DetectedType.UserConfirmed || h.DetectedType.Status != FieldStatus.Confirmed)
            Issue(issues, TypeDetectionCodes.ConfirmationRequired,
                "Anzahlungsrechnung muss ausdrücklich bestätigt sein.",
                TypeDetectionCodes.ConfirmationRequiredField);
        // A field counts as supplied if it has a value or its status is Conflict, and each such
        // field gets its own issue labelled with its German name.
        foreach (var (field, label) in new[]
                 {
                     (h.DeliveryDate, "Lieferdatum"), (h.ServicePeriodStart, "Leistungsbeginn"), (h.ServicePeriodEnd, "Leistungsende")
                 })
            if (field.HasValue || field.Status == FieldStatus.Conflict)
                Issue(issues, TypeFieldPolicyCodes.Supplied,
                    "Lieferdatum und Leistungszeitraum sind für Anzahlungsrechnungen nicht zulässig.",
                    label);
        issues.AddRange(new InvoicePaymentStatementBuilder().Validate(invoice));
        // A missing prepaid amount fails, and so does a present one of zero or less.
        if (!invoice.Totals.PrepaidAmount.HasValue || invoice.Totals.PrepaidAmount.Value <= 0m)
            Issue(issues, AdvanceCodes.PositiveRequired,
                "Noch zu zahlende Anzahlung muss positiv sein.",
                AdvanceCodes.PrepaidAmountField);
        // Absent totals are accepted; only present values below zero are reported.
        foreach (var (field, label) in new[]
                 {
                     (invoice.Totals.TaxExclusiveAmount, "Nettobetrag"), (invoice.Totals.TaxAmount, "Steuerbetrag"),
                     (invoice.Totals.TaxInclusiveAmount, "Bruttobetrag"), (invoice.Totals.PayableAmount, "Zahlbetrag")
                 })
            if (field.HasValue && field.Value < 0m)
                Issue(issues, TotalCodes.Positive, "Betrag darf nicht negativ sein.", label);
        if (invoice.PaymentStatement is not null)
            Issue(issues, AdvanceCodes.FinalPaymentStatementForbidden,
                "Anzahlungsrechnungen haben keinen Schlusszahlungsblock.", AdvanceCodes.PaymentStatementField);
        for (var index = 0; index < invoice.ReceivedPayments.Count; index++)
        {
            var payment = invoice.ReceivedPayments[index];
            var prefix = $"ReceivedPayments[{index}]";
            // A payment month removes the need for a date; without one, the date must be present,
            // have Confirmed status and be user-confirmed.
            if (!payment.PaymentMonth.HasValue &&
                (!payment.PaymentDate.HasValue || payment.PaymentDate.Status != FieldStatus.Confirmed ||
                 !payment.PaymentDate.UserConfirmed))
                Issue(issues, AdvanceCodes.PaymentDateRequired,
                    "Zahlungsdatum muss bestätigt sein, sofern kein Zahlungsmonat vorliegt.",
                    prefix + ".PaymentDate");
            for (var a = 0; a < payment.Allocations.Count; a++)
            {
                var allocation = payment.Allocations[a];
                var allocationPrefix = prefix + $".Allocations[{a}]";
                // Net, tax and gross are checked separately, so one allocation can raise up to
                // three issues with the same code.
                foreach (var (field, label) in new[]
                         {
                             (allocation.NetAmount, "anteiliger Nettobetrag"),
                             (allocation.TaxAmount, "anteiliger Steuerbetrag"),
                             (allocation.GrossAmount, "anteiliger Bruttobetrag")
                         })
                    if (!field.UserConfirmed || field.Status != FieldStatus.Confirmed)
                        Issue(issues, AdvanceCodes.AllocationConfirmationRequired,
                            "Anteiliger Betrag muss bestätigt sein.",
                            allocationPrefix + "." + label);
                // An unconfirmed category always fails; the rate must be confirmed only when a
                // category is present and is not ZeroRated.
                if (!allocation.VatCategory.UserConfirmed || allocation.VatCategory.Status != FieldStatus.Confirmed ||
                    (allocation.VatCategory.HasValue && allocation.VatCategory.Value != VatCategoryCode.ZeroRated &&
                     (!allocation.VatRate.UserConfirmed || allocation.VatRate.Status != FieldStatus.Confirmed)))
                    Issue(issues, AdvanceCodes.AllocationConfirmationRequired,
                        "VAT category and supplied rate must be confirmed.",
                        allocationPrefix + ".VatCategory");
            }
        }

        if (issues.Count == 0)
        {
            var totals = InvoiceTaxSummary.Build(invoice);
            // Allocations from all payments are grouped by category and rate, with a missing rate
            // counted as 0. For example, two allocations in the same category at rate 19 with nets
            // 100 and 50 sum to 150, which must not exceed that group's taxable amount.
            foreach (var group in invoice.ReceivedPayments
                         .SelectMany(p => p.Allocations)
                         .GroupBy(a => (a.VatCategory.Value, Rate: a.VatRate.HasValue ? a.VatRate.Value : 0m)))
            {
                // A group with no matching tax summary entry fails just like one whose net or tax
                // sum is too large.
                var total = totals.SingleOrDefault(t => t.Category == group.Key.Value && t.Rate == group.Key.Rate);
                if (total is null || group.Sum(a => a.NetAmount.Value) > total.TaxableAmount ||
                    group.Sum(a => a.TaxAmount.Value) > total.TaxAmount)
                    Issue(issues, AdvanceCodes.TaxGroupTotalExceeded,
                        "Anteilige Empfangsbeträge überschreiten eine bestätigte Steuergruppe.",
                        AdvanceCodes.TaxTotalGroupField);
            }
            // The note is built from the statement for this invoice and rejected when longer than
            // 32000 characters.
            if (ReceiptNote(new InvoicePaymentStatementBuilder().Build(invoice)).Length > 32000)
                Issue(issues, NoteCodes.MaximumLength, "Empfangsbestätigung ist zu lang.", AdvanceCodes.TaxTotalGroupField);
        }
        return issues;
    }

    public static string ReceiptNote(InvoicePaymentStatement statement)
    {
        // The note always starts with this sentence and ends with the sum line, even when there
        // are no payments.
        var lines = new List<string>
        {
            "Empfangene Vorauszahlungen zu dieser Anzahlungsrechnung; die ausgewiesene Umsatzsteuer ist bereits angefallen."
        };
        for (var index = 0; index < statement.Payments.Count; index++)
        {
            var payment = statement.Payments[index];
            // Without a month the payment is labelled by its date; the number shown is the index
            // plus one.
            lines.Add(payment.PaymentMonth is null ? $"Zahlung {index + 1} am {payment.PaymentDate!}." : $"Zahlung {index + 1} im Monat {payment.PaymentMonth}:");
            if (payment.InvoiceNumber is not null)
                lines.Add("Rechnung Nr. " + payment.InvoiceNumber + (payment.InvoiceDate is null ? "" : ", Rechnungsdatum " + payment.InvoiceDate));
            if (payment.ReceiptReference is not null)
                lines.Add("Beleg-Nr.: " + payment.ReceiptReference);
            foreach (var a in payment.Allocations)
            {
                // The rate and percent sign appear only when a rate is present, otherwise only the
                // category.
                lines.Add((a.VatRate is null ? $"{a.VatCategory}:" : $"{a.VatCategory} {a.VatRate}%:") +
                          $" Netto {Money(a.NetAmount)}, Steuer {Money(a.TaxAmount)}, Brutto {Money(a.GrossAmount)}.");
                if (a.ExemptionReason is not null)
                    lines.Add("Befreiungsgrund: " + a.ExemptionReason);
                if (a.ExemptionReasonCode is not null)
                    lines.Add("Befreiungsgrund-Code: " + a.ExemptionReasonCode);
            }
        }
        lines.Add($"Summe empfangene Vorauszahlungen {Money(statement.PrepaidAmount)}, offen {Money(statement.PayableAmount)}.");
        return string.Join("; ", lines);

        // Every amount is followed by a space and the statement currency, so "12.50" with currency
        // "EUR" becomes "12.50 EUR".
        string Money(string value) => value + " " + statement.Currency;
    }

    private static void Issue(
        List<ValidationIssue> issues,
        string code,
        string message,
        string logicalField)
    {
        // Every issue from this validator has Error severity.
        issues.Add(new ValidationIssue(
            code,
            message,
            ValidationSeverity.Error,
            logicalField));
    }
}

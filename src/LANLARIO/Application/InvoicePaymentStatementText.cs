/*
 * Builds the German text lines of a statement for an invoice whose amount is already proven paid.
 * It writes the header fields, then each payment receipt with its optional details and VAT
 * allocations, then totals that subtract the summed allocation amounts from the invoice's net and
 * tax amounts. Amounts arrive as invariant-culture decimal strings. The string overload of Money
 * swaps the point for a comma and appends the currency, while the decimal overload first formats
 * computed sums to two decimals. Every line passes through NormalizeSpacing before it is returned.
 */
using System.Globalization;
using System.Text;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public static class InvoicePaymentStatementText
{
    public static IReadOnlyList<string> Body(InvoicePaymentStatement statement)
    {
        ArgumentNullException.ThrowIfNull(statement);
        var values = new List<string>
        {
            $"Rechnungsnummer: {statement.InvoiceNumber}",
            $"Rechnungsdatum: {Date(statement.InvoiceDate)}",
            $"Erbracht/ausgestellt von: {statement.SellerName}",
            $"An: {statement.BuyerName}",
            "Bereits nachweisbar bezahlt",
            $"Debitbetrag netto: {Money(statement.NetAmount, statement)}",
            $"Debitbetrag Steuer: {Money(statement.TaxAmount, statement)}",
            $"Debitbetrag gesamt: {Money(statement.GrossAmount, statement)}",
            "Positionen:"
        };
        // Payments are numbered from 1 in list order, and allocation numbering restarts at 1
        // inside each payment.
        for (var i = 0; i < statement.Payments.Count; i++)
        {
            var receipt = statement.Payments[i];
            values.Add($"Zahlung {i + 1}");
            // Each optional receipt detail adds a line only when it is non-null, so a receipt with
            // no details and no allocations yields just its "Zahlung n" line.
            if (receipt.InvoiceNumber is not null) values.Add($"Rechnung: {receipt.InvoiceNumber}");
            if (receipt.InvoiceDate is not null) values.Add($"Rechnungsdatum: {Date(receipt.InvoiceDate)}");
            if (receipt.PaymentDate is not null) values.Add($"Zahlungsdatum: {Date(receipt.PaymentDate)}");
            if (receipt.PaymentMonth is not null) values.Add($"Zahlungsmonat: {InvoiceReceiptTiming.DisplayMonth(receipt.PaymentMonth)} (Monatsschlüssel)");
            if (receipt.ReceiptReference is not null) values.Add($"Beleg: {receipt.ReceiptReference}");
            for (var allocationIndex = 0; allocationIndex < receipt.Allocations.Count; allocationIndex++)
            {
                var allocation = receipt.Allocations[allocationIndex];
                // The rate text is kept as given apart from the point-to-comma swap, so "19.00"
                // becomes "Prozentsatz 19,00 %". A null rate drops the whole percentage part but
                // keeps the category.
                values.Add($"{allocationIndex + 1}. Steuersatz " + allocation.VatCategory + (allocation.VatRate is null ? string.Empty : ", Prozentsatz " + allocation.VatRate.Replace('.', ',') + " %"));
                values.Add($"Debitbetrag netto: {Money(allocation.NetAmount, statement)}, Steuerwert hierzu: {Money(allocation.TaxAmount, statement)}, Summe für diese MwSt.-Position: {Money(allocation.GrossAmount, statement)}");
                if (allocation.ExemptionReason is not null) values.Add($"Grund für die Befreiung von der Mehrwertsteuer: {allocation.ExemptionReason}");
                if (allocation.ExemptionReasonCode is not null) values.Add($"Code für den Grund für die Befreiung von der Steuer: {allocation.ExemptionReasonCode}");
            }
        }
        values.Add("Weniger vorliegender verbuchter Zahlungseingang:");
        values.Add($"Bereits gezahlt: {Money(statement.PrepaidAmount, statement)}");
        // Sums cover every allocation of every payment. With no payments they are 0. A
        // non-invariant amount string makes decimal.Parse throw FormatException.
        var receiptAllocations = statement.Payments.SelectMany(receipt => receipt.Allocations).ToArray();
        var receiptNet = receiptAllocations.Sum(allocation => decimal.Parse(allocation.NetAmount, CultureInfo.InvariantCulture));
        var receiptTax = receiptAllocations.Sum(allocation => decimal.Parse(allocation.TaxAmount, CultureInfo.InvariantCulture));
        // The sum is negated, then formatted twice. For example, receiptNet 100.5 becomes
        // "-100.50" and then "-100,50" followed by the currency.
        values.Add($"Summe netto: {Money(Money(-receiptNet), statement)}");
        values.Add($"Summe MwSt.: {Money(Money(-receiptTax), statement)}");
        // The remainder is the invoice net minus the receipt sum. For example, NetAmount "250.00"
        // with receipts totalling 100.50 gives "149,50".
        values.Add($"Zu von den Zahlungseingängen mitverrechnetender Postensumme netto: {Money(Money(decimal.Parse(statement.NetAmount, CultureInfo.InvariantCulture) - receiptNet), statement)}");
        values.Add($"Zu von den Zahlungseingängen mitverrechnetender Postensumme Mehrwertsteuer: {Money(Money(decimal.Parse(statement.TaxAmount, CultureInfo.InvariantCulture) - receiptTax), statement)}");
        // The rounding line appears only when a rounding amount exists; the payable amount line
        // always follows.
        if (statement.RoundingAmount is not null)
            values.Add($"Rundungsbetrag: {Money(statement.RoundingAmount, statement)}");
        values.Add($"Summe (Endbetrag inkl. Mehrwertsteuer): {Money(statement.PayableAmount, statement)}");
        values.Add("Kein Abzug von gewährten Skonti.");
        // Normalizing here collapses whitespace runs in interpolated values, such as names
        // containing line breaks, into single spaces.
        return values.Select(NormalizeSpacing).ToArray();
    }

    /// <summary>
    /// Accepts only the exact year-month-day form, throwing FormatException otherwise, and reorders
    /// it to day.month.year with dots.
    /// </summary>
    internal static string Date(string value) =>
        DateOnly.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// Rounds to two decimals with an invariant point, so 3.456 gives "3.46". Callers pass the
    /// result to the string overload to get the comma form.
    /// </summary>
    internal static string Money(decimal value) =>
        value.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Does no parsing or rounding. Every '.' in the raw value becomes ',', and the statement's
    /// currency is appended after a space.
    /// </summary>
    private static string Money(string value, InvoicePaymentStatement statement) =>
        value.Replace('.', ',') + ' ' + statement.Currency;

    public static string NormalizeSpacing(string value)
    {
        var result = new StringBuilder();
        var pendingSpace = false;
        foreach (var character in value)
        {
            if (char.IsWhiteSpace(character))
            {
                // A space is only remembered once something has been written, so leading
                // whitespace is dropped.
                pendingSpace = result.Length > 0;
                continue;
            }
            // The pending space is emitted only before the next non-whitespace character, so
            // trailing whitespace never appears. For example, "  a \t b " becomes "a b".
            if (pendingSpace) result.Append(' ');
            result.Append(character);
            pendingSpace = false;
        }
        return result.ToString();
    }

    /// <summary>
    /// Removes every whitespace character, including tabs and line breaks, so "12 34\n" becomes
    /// "1234".
    /// </summary>
    public static string WithoutSpacing(string value) => string.Concat(value.Where(character => !char.IsWhiteSpace(character)));
}

/*
 * Checks that an invoice holds what a payment statement needs, builds the statement from it and
 * hashes the result. Build calls Validate and throws if any issue is found. It then copies header,
 * parties, totals, received payments and their allocations into an InvoicePaymentStatement, with
 * amounts and dates in fixed invariant formats. SourceHash serializes that statement in a fixed
 * field order and returns a SHA-256 hex string, which the attachment code compares to tie a stored
 * PDF to its invoice.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoicePaymentStatementBuilder
{
    /// <summary>
    /// Version is used when no payment has a payment month and MonthVersion otherwise; that choice
    /// also decides whether SourceHash writes PaymentMonth.
    /// </summary>
    public const string Version = "2";
    public const string MonthVersion = "3";
    /// <summary>
    /// The payment cap and the cap on allocations summed over all payments bound the graph Validate
    /// walks; exceeding either ends validation early.
    /// </summary>
    public const int MaximumPayments = 128;
    public const int MaximumAllocations = 1024;
    public const int MaximumTextLength = 4000;

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        var issues = new List<ValidationIssue>();
        void Issue(string field, string message, string recommendation)
        {
            issues.Add(new ValidationIssue(field, message, ValidationSeverity.Error, recommendation));
        }

        // Missing or Conflict status is always an issue, and for a required field an absent or
        // whitespace-only value is one too. A present value is also flagged when longer than
        // MaximumTextLength, when it has control characters other than CR, LF or tab, or when
        // XmlConvert.VerifyXmlChars rejects it, so one field can add several issues.
        void Machine(DetectedField<string> field, string label, bool required = false)
        {
            if (field.Status is FieldStatus.Missing or FieldStatus.Conflict ||
                (required && (!field.HasValue || string.IsNullOrWhiteSpace(field.Value))))
            {
                Issue("payment_statement", "заповніть поле зі статементи", label);
            }

            if (field.HasValue && (field.Value.Length > MaximumTextLength ||
                field.Value.Any(character => char.IsControl(character) &&
                    character is not ('\r' or '\n' or '\t'))))
            {
                Issue("payment_statement.field", "поле містить користувацький текст, нетипове для даних SaaS-статементи",
                    label);
            }

            if (field.HasValue)
            {
                try
                {
                    System.Xml.XmlConvert.VerifyXmlChars(field.Value);
                }
                catch (System.Xml.XmlException)
                {
                    Issue("payment_statement.field", "поле містить символи, що не дозволені XML-документом",
                        label);
                }
            }
        }

        if (invoice.ReceivedPayments.Count == 0)
        {
            Issue("payment_statement.received_payments", "додайте хоча б одну фактичну оплату",
                "статемента використовується лише для оплаченого рахунка");
        }

        if (invoice.ReceivedPayments.Count > MaximumPayments ||
            invoice.ReceivedPayments.Sum(payment => (long)payment.Allocations.Count) > MaximumAllocations)
        {
            Issue("payment_statement.received_payments", "занадто великий платіжний граф", "статемента використовується лише для оплаченого рахунка");
            // Returning here skips the other validators and every field check on oversized input.
            return issues;
        }

        issues.AddRange(new InvoiceReceivedPaymentsValidator().Validate(invoice));
        issues.AddRange(new InvoiceAmountsValidator().Validate(invoice));
        Machine(invoice.Header.InvoiceNumber, "вкажіть номер рахунка", true);
        Machine(invoice.Seller.Name, "вкажіть постачальника", true);
        Machine(invoice.Buyer.Name, "вкажіть отримувача", true);
        Machine(invoice.Header.Currency, "вкажіть валюту", true);
        if (invoice.Header.Currency.HasValue)
        {
            // Only three uppercase ASCII letters pass: "UAH" passes, while "uah" or "UA" fail.
            if (invoice.Header.Currency.Value.Length != 3 || invoice.Header.Currency.Value.Any(character => character is < 'A' or > 'Z'))
            {
                Issue("payment_statement.currency", "валюта має бути трилітерним кодом", "вкажіть валюту");
            }
        }
        if (!invoice.Header.InvoiceDate.HasValue || invoice.Header.InvoiceDate.Status is FieldStatus.Missing or FieldStatus.Conflict)
        {
            Issue("payment_statement", "дата рахунка відсутня або суперечлива",
                "вкажіть дату рахунка");
        }

        // Payment and allocation positions go into each label; for example, payment 0, allocation
        // 2 yields the prefix followed by ".allocations[2].exemption_reason".
        foreach (var (payment, index) in invoice.ReceivedPayments.Select((payment, index) => (payment, index)))
        {
            var prefix = "payment_statement.received_payments[" + index + "]";
            Machine(payment.InvoiceNumber, prefix + ".invoice_number");
            Machine(payment.ReceiptReference, prefix + ".receipt_reference");
            foreach (var (allocation, position) in payment.Allocations.Select((allocation, position) => (allocation, position)))
            {
                Machine(allocation.ExemptionReason,
                    prefix + ".allocations[" + position + "].exemption_reason");
                Machine(allocation.ExemptionReasonCode,
                    prefix + ".allocations[" + position + "].exemption_reason_code");
            }
        }

        // Distinct drops repeated issues as judged by ValidationIssue's equality.
        return issues.Distinct().ToArray();
    }

    /// <summary>
    /// Header and party fields are read with Value! because Validate has already required them;
    /// allocation VatCategory is read with Value! as well. Optional texts become null when absent,
    /// and RoundingAmount is null unless it has a value.
    /// </summary>
    public InvoicePaymentStatement Build(Invoice invoice)
    {
        var issues = Validate(invoice);
        if (issues.Count > 0)
        {
            throw new ArgumentException(string.Join(Environment.NewLine, issues.Select(issue => issue.Message)), nameof(invoice));
        }

        // An invoice with any payment month gets "3", otherwise "2"; VAT rates use up to seven
        // decimals with no trailing zeros, so 20m becomes "20" and 0.075m becomes "0.075".
        return new InvoicePaymentStatement(
            invoice.ReceivedPayments.Any(payment => payment.PaymentMonth.HasValue) ? MonthVersion : Version,
            invoice.Header.InvoiceNumber.Value!, Text(invoice.Header.InvoiceDate), invoice.Header.Currency.Value!,
            invoice.Seller.Name.Value!, invoice.Buyer.Name.Value!,
            Amount(invoice.Totals.TaxExclusiveAmount), Amount(invoice.Totals.TaxAmount),
            Amount(invoice.Totals.TaxInclusiveAmount), Amount(invoice.Totals.PrepaidAmount),
            invoice.Totals.RoundingAmount.HasValue ? Amount(invoice.Totals.RoundingAmount) : null,
            Amount(invoice.Totals.PayableAmount),
            invoice.ReceivedPayments.Select(payment => new PaymentStatementReceipt(payment.Id,
                Text(payment.InvoiceNumber), Text(payment.InvoiceDate), Text(payment.PaymentDate),
                Text(payment.ReceiptReference), payment.Allocations.Select(allocation =>
                    new PaymentStatementAllocation(allocation.Id, allocation.VatCategory.Value!,
                        allocation.VatRate.HasValue ?
                            allocation.VatRate.Value.ToString("0.#######", System.Globalization.CultureInfo.InvariantCulture) : null,
                        Amount(allocation.NetAmount),
                            Amount(allocation.TaxAmount), Amount(allocation.GrossAmount),
                            Text(allocation.ExemptionReason), Text(allocation.ExemptionReasonCode))).ToArray())
            { PaymentMonth = Text(payment.PaymentMonth) }).ToArray());
    }

    /// <summary>
    /// Each string is written as a presence flag followed, when present, by BinaryWriter's
    /// length-prefixed UTF-8 form, so null and empty hash differently and adjacent fields cannot
    /// run together.
    /// </summary>
    public static string SourceHash(InvoicePaymentStatement statement)
    {
        ArgumentNullException.ThrowIfNull(statement);
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
        void Write(string? value)
        {
            writer.Write(value is not null);
            if (value is not null)
            {
                writer.Write(value);
            }
        }

        foreach (var value in new[] { statement.Version, statement.InvoiceNumber, statement.InvoiceDate,
            statement.Currency, statement.SellerName, statement.BuyerName, statement.NetAmount,
            statement.TaxAmount, statement.GrossAmount, statement.PrepaidAmount,
            statement.RoundingAmount, statement.PayableAmount })
        {
            Write(value);
        }

        // Counts precede the payment and allocation lists, so a value cannot slide between
        // neighbouring items without changing the hash.
        writer.Write(statement.Payments.Count);
        foreach (var payment in statement.Payments)
        {
            foreach (var value in new[] { payment.Id, payment.InvoiceNumber, payment.InvoiceDate,
                payment.PaymentDate, payment.ReceiptReference })
            {
                Write(value);
            }

            // PaymentMonth is written only for MonthVersion statements, so version "2" statements
            // hash the same bytes without it.
            if (statement.Version == MonthVersion)
            {
                Write(payment.PaymentMonth);
            }
            writer.Write(payment.Allocations.Count);
            foreach (var allocation in payment.Allocations)
            {
                foreach (var value in new[] { allocation.Id, allocation.VatCategory,
                    allocation.VatRate, allocation.NetAmount, allocation.TaxAmount,
                    allocation.GrossAmount, allocation.ExemptionReason,
                    allocation.ExemptionReasonCode })
                {
                    Write(value);
                }
            }
        }

        // Flushing before the stream is read ensures the buffered bytes are included; leaveOpen
        // keeps the stream usable after the writer.
        writer.Flush();
        return Convert.ToHexString(SHA256.HashData(stream.ToArray()));
    }

    /// <summary>
    /// Always two decimals in invariant culture, so 12.5m becomes "12.50" whatever the current
    /// culture.
    /// </summary>
    internal static string Amount(DetectedField<decimal> field) =>
        field.Value.ToString("0.00", CultureInfo.InvariantCulture);

    internal static string? Text(DetectedField<string> field) =>
        field.HasValue ? field.Value : null;

    /// <summary>
    /// Dates use the fixed yyyy-MM-dd pattern in invariant culture, and absent dates become null.
    /// </summary>
    internal static string? Text(DetectedField<DateOnly> field) =>
        field.HasValue ? field.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
}

/*
 * Checks an invoice's payment information and returns error-severity issues whose paths start with
 * "Payment.". The payment means is resolved first. Judging by the messages, "58" is handled as a
 * transfer and "59" as a direct debit. Five fields are checked for conflict or unconfirmed
 * uncertainty; then means-specific rules require or forbid fields, and IBANs are checked with the
 * mod-97 checksum. Issues accumulate rather than stopping at the first one.
 */
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoicePaymentValidator
{
    /// <summary>
    /// An explicit means code wins over an IBAN. With neither, the result is null. An explicit code
    /// whose value is blank is returned as is and later counts as unsupported.
    /// </summary>
    public static string? ResolveMeans(PaymentInformation payment) =>
        payment.MeansCode.HasValue ? payment.MeansCode.Value
        : payment.Iban.HasValue ? "58"
        : null;

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        var payment = invoice.Payment;
        var issues = new List<ValidationIssue>();
        void Add(string code, string message, string path) =>
            issues.Add(new(code, message, ValidationSeverity.Error, "Payment." + path));
        // A conflicted field is reported once and skips the uncertainty check. Uncertainty matters
        // only when a value is present.
        void Check(DetectedField<string> field, string path, string label)
        {
            if (field.Status is FieldStatus.Conflicted)
            {
                Add("PaymentFieldConflicted", label + " ist widersprüchlich.", path);
                return;
            }
            if (field.HasValue && field.Status is FieldStatus.Uncertain)
                Add("ManualConfirmationRequired", label + " muss bestätigt werden.", path);
        }
        void Required(DetectedField<string> field, string code, string message, string path)
        {
            if (!field.HasValue || string.IsNullOrWhiteSpace(field.Value)) Add(code, message, path);
        }

        Check(payment.MeansCode, "MeansCode", "Zahlungsart");
        Check(payment.Iban, "Iban", "IBAN");
        Check(payment.MandateReference, "MandateReference", "Mandatsreferenz");
        Check(payment.CreditorIdentifier, "CreditorIdentifier", "Gläubiger-Identifikation");
        Check(payment.DebtorIban, "DebtorIban", "Debitor-IBAN");
        var means = ResolveMeans(payment);
        // Any other code gets UnsupportedPaymentMeans, and neither the transfer nor the debit
        // rules run for it.
        if (means is not null && means != "58" && means != "59")
            Add("UnsupportedPaymentMeans", "Zahlungsart wird nicht unterstützt.", "MeansCode");
        if (means == "58")
        {
            Required(payment.Iban, "TransferIbanRequired", "Überweisungs-IBAN ist erforderlich.", "Iban");
            // A present but blank IBAN triggers both TransferIbanRequired and InvalidIban, because
            // it is empty after spaces are removed and fails the length check.
            if (payment.Iban.HasValue && !IsValidIban(payment.Iban.Value)) Add("InvalidIban", "Überweisungs-IBAN ist ungültig.", "Iban");
            // Direct-debit fields are rejected for a transfer, while Bic and AccountName remain
            // allowed.
            foreach (var (field, path) in new[] { (payment.MandateReference, "MandateReference"), (payment.CreditorIdentifier, "CreditorIdentifier"), (payment.DebtorIban, "DebtorIban") })
                if (field.HasValue) Add("PaymentFieldNotAllowed", "Zahlungsfeld ist bei Überweisung nicht zulässig.", path);
        }
        if (means == "59")
        {
            Required(payment.MandateReference, "MandateReferenceRequired", "Mandatsreferenz ist erforderlich.", "MandateReference");
            Required(payment.CreditorIdentifier, "CreditorIdentifierRequired", "Gläubiger-Identifikation ist erforderlich.", "CreditorIdentifier");
            Required(payment.DebtorIban, "DebtorIbanRequired", "Debitor-IBAN ist erforderlich.", "DebtorIban");
            if (payment.DebtorIban.HasValue && !IsValidIban(payment.DebtorIban.Value)) Add("InvalidDebtorIban", "Debitor-IBAN ist ungültig.", "DebtorIban");
            // For a direct debit, the payee account fields Iban, Bic and AccountName are rejected.
            foreach (var (field, path) in new[] { (payment.Iban, "Iban"), (payment.Bic, "Bic"), (payment.AccountName, "AccountName") })
                if (field.HasValue) Add("PaymentFieldNotAllowed", "Zahlungsfeld ist bei Lastschrift nicht zulässig.", path);
        }
        // With no means resolved, the IBAN is necessarily absent, since it would have yielded
        // "58". Any other payment detail then demands an explicit means.
        if (means is null && (payment.MandateReference.HasValue || payment.CreditorIdentifier.HasValue || payment.DebtorIban.HasValue || payment.Bic.HasValue || payment.AccountName.HasValue))
            Add("PaymentMeansRequired", "Zahlungsart ist erforderlich.", "MeansCode");
        return issues;
    }

    public static bool IsValidIban(string value)
    {
        // Only plain spaces are stripped. Tabs or other whitespace then fail the alphanumeric
        // check below.
        var iban = value.Replace(" ", string.Empty, StringComparison.Ordinal).ToUpperInvariant();
        // Requires 15 to 34 characters: two letters, two digits, then only A–Z or 0–9.
        if (iban.Length is < 15 or > 34 || iban[0] is < 'A' or > 'Z' || iban[1] is < 'A' or > 'Z' || iban[2] is < '0' or > '9' || iban[3] is < '0' or > '9' || iban.Any(character => character is not ((>= 'A' and <= 'Z') or (>= '0' and <= '9'))))
            return false;

        var expectedLength = iban.Substring(0, 2) switch
        {
            "DE" => 22,
            "AT" => 20,
            "BE" => 16,
            "FR" => 27,
            "NL" => 18,
            "ES" => 24,
            "IT" => 27,
            "LU" => 20,
            "CH" => 21,
            "GB" => 22,
            _ => 0
        };
        // Country codes missing from the table only get the general length range check.
        if (expectedLength != 0 && iban.Length != expectedLength) return false;

        var remainder = 0;
        // The first four characters move to the end. Each letter counts as two digits (A=10
        // through Z=35), hence the multiply by 100, and each digit as one. Taking % 97 at every
        // step keeps the remainder below 97, so no big integer is needed. A valid IBAN leaves
        // remainder 1.
        var rearranged = iban[4..] + iban[..4];
        foreach (var character in rearranged)
            remainder = (character is >= 'A' and <= 'Z' ? remainder * 100 + character - 'A' + 10 : remainder * 10 + character - '0') % 97;
        return remainder == 1;
    }
}

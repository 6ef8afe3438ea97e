/*
 * Validates seller and buyer names and postal addresses in one loop, producing identical checks
 * with paths prefixed "Seller" or "Buyer". A large-customer address flag is an error when
 * conflicted, or when set without being both manually confirmed and user-confirmed. Each required
 * field goes through Required, which reports a missing value or, failing that, a missing
 * confirmation.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoicePostalAddressValidator
{
    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        var issues = new List<ValidationIssue>();
        foreach (var (party, path, label) in new[]
        {
            (invoice.Seller, "Seller", "Verkäufer"),
            (invoice.Buyer, "Buyer", "Käufer")
        })
        {
            var address = party.Address;
            var largeCustomer = address.LargeCustomerAddress;
            // A confirmed large-customer address needs all four conditions: a value, the value
            // true, ManualConfirmed status and the user-confirmed flag.
            var confirmedLargeCustomer = largeCustomer.HasValue && largeCustomer.Value
                && largeCustomer.Status is FieldStatus.ManualConfirmed && largeCustomer.UserConfirmed;
            if (largeCustomer.Status is FieldStatus.Conflicted || (largeCustomer.HasValue && largeCustomer.Value && !confirmedLargeCustomer))
                issues.Add(new("LargeCustomerAddressUnsupported", $"{label}: Großkundenadresse ist für diese E-Rechnung nicht unterstützt (derzeit Großkundenadressen ausgeschlossen).", ValidationSeverity.Error, $"{path}.Address.LargeCustomerAddress"));

            // Only the name codes differ per party; the address codes are shared and told apart by
            // path.
            Required(party.Name, $"{path}.Name", $"{label}: Name", path == "Seller" ? "SellerNameRequired" : "BuyerNameRequired", issues);
            // The street check is skipped only for a confirmed large-customer address whose street
            // has no value and MissingRequired status.
            if (!confirmedLargeCustomer || address.Street.HasValue || address.Street.Status != FieldStatus.MissingRequired)
                Required(address.Street, $"{path}.Address.Street", $"{label}: Straße", "StreetRequired", issues);
            Required(address.PostalCode, $"{path}.Address.PostalCode", $"{label}: Postleitzahl", "PostalCodeRequired", issues);
            Required(address.City, $"{path}.Address.City", $"{label}: Ort", "CityRequired", issues);
            Required(address.CountryCode, $"{path}.Address.CountryCode", $"{label}: Ländercode", "CountryCodeRequired", issues);
        }
        return issues;
    }

    private static void Required(DetectedField<string> value, string path, string label, string code, ICollection<ValidationIssue> issues)
    {
        // Missing, conflicted or blank values report "required" and return, so no confirmation
        // issue is added on top.
        if (!value.HasValue || value.Status is FieldStatus.MissingRequired or FieldStatus.Conflicted || string.IsNullOrWhiteSpace(value.Value))
        {
            issues.Add(new(code, label + " ist erforderlich.", ValidationSeverity.Error, path));
            return;
        }
        // Either ManualConfirmed status or the user flag is enough. Any other status, including a
        // fully detected one, still needs confirmation.
        if (value.Status is not FieldStatus.ManualConfirmed && !value.UserConfirmed)
            issues.Add(new("ManualConfirmationRequired", label + " muss bestätigt werden.", ValidationSeverity.Error, path));
    }
}

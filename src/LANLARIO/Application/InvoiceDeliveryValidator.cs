/*
 * Validates the delivery address only when at least one of street, postal code, city or country
 * code is present. In that case it requires city, postal code and country code separately, adding
 * one Error issue for each that fails. All issues share one location; the street is never required
 * on its own.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceDeliveryValidator
{
    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        var header = invoice.Header;
        if (!header.DeliveryStreet.HasValue && !header.DeliveryPostalCode.HasValue && !header.DeliveryCity.HasValue && !header.DeliveryCountryCode.HasValue)
        {
            return Array.Empty<ValidationIssue>();
        }

        var issues = new List<ValidationIssue>();
        RequireField(header.DeliveryCity, PrintConstants.RuleDeliveryCity, PrintConstants.ValidationDeliveryCityRequired, issues);
        RequireField(header.DeliveryPostalCode, PrintConstants.RuleDeliveryPostalCode, PrintConstants.ValidationDeliveryPostalCodeRequired, issues);
        RequireField(header.DeliveryCountryCode, PrintConstants.RuleDeliveryCountryCode, PrintConstants.ValidationDeliveryCountryCodeRequired, issues);
        return issues;
    }

    private static void RequireField(DetectedField<string> field, string rule, string message, ICollection<ValidationIssue> issues)
    {
        // A field fails when it has no value, is marked Missing or Conflicting, or holds blank
        // text; a low-confidence value passes.
        if (!field.HasValue || field.Status is FieldStatus.Missing or FieldStatus.Conflicting || string.IsNullOrWhiteSpace(field.Value))
        {
            issues.Add(new ValidationIssue(rule, message, ValidationSeverity.Error, PrintConstants.SelfBilledInvoiceDeliveryInformation));
        }
    }
}

/*
 * Checks supplementary invoice fields (delivery address, seller and buyer identifiers and
 * contacts, electronic addresses and payment details) and returns a list of Error issues in the
 * order the checks run. Validate hands each DetectedField to Require, which judges it by its
 * detection status and, for string values, by blank text, and appends to one shared list. A
 * separate group check flags a seller that has none of Identifier, LegalRegistrationIdentifier or
 * VatId.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceSupplementaryFieldValidator
{
    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        // A null invoice throws here before any check runs; Header, Seller, Buyer and Payment are
        // then read without null checks.
        ArgumentNullException.ThrowIfNull(invoice);
        var issues = new List<ValidationIssue>();

        // Each Require call adds at most one issue, and the calls run in this fixed order, so the
        // returned list follows this sequence of fields.
        Require(
            invoice.Header.DeliveryCountryCode,
            "EN 16931 artefacts, BR-IC-01-03",
            "/Header/DeliveryCountryCode",
            issues);
        Require(
            invoice.Header.DeliveryStreet,
            "EN 16931 artefacts, BR-IC-01-06",
            "/Header/DeliveryStreet",
            issues);
        Require(
            invoice.Header.DeliveryPostalCode,
            "EN 16931 artefacts, BR-17",
            "/Header/DeliveryPostalCode",
            issues);
        Require(
            invoice.Header.DeliveryCity,
            "EN 16931 artefacts, BR-IC-01-07",
            "/Header/DeliveryCity",
            issues);
        // Fires only when all three seller identifiers lack a value; any one with a value, even a
        // blank string or one needing review, satisfies it and leaves those cases to the per-field
        // calls below.
        if (!invoice.Seller.Identifier.HasValue
            && !invoice.Seller.LegalRegistrationIdentifier.HasValue
            && !invoice.Seller.VatId.HasValue)
        {
            issues.Add(new ValidationIssue(
                "EN 16931 BR-CO-26",
                "/Seller",
                ValidationSeverity.Error,
                "EN 16931 BR-CO-26"));
        }

        // An absent VatId whose status is not Failed adds nothing here; missing seller identifiers
        // are covered only by the group check above.
        Require(
            invoice.Seller.VatId,
            "EN 16931 BR-CO-26",
            "/Seller/VatId",
            issues);
        Require(
            invoice.Seller.TaxNumber,
            "EN 16931 BR-CO-26",
            "/Seller/TaxNumber",
            issues);
        Require(
            invoice.Seller.Identifier,
            "EN 16931 BR-CO-26",
            "/Seller/Identifier",
            issues);
        Require(
            invoice.Seller.LegalRegistrationIdentifier,
            "EN 16931 BR-CO-26",
            "/Seller/LegalRegistrationIdentifier",
            issues);
        Require(
            invoice.Buyer.VatId,
            "EN 16931 BR-CO-26",
            "/Buyer/VatId",
            issues);
        Require(
            invoice.Buyer.Identifier,
            "EN 16931 BR-CO-26",
            "/Buyer/Identifier",
            issues);
        Require(
            invoice.Buyer.LegalRegistrationIdentifier,
            "EN 16931 BR-CO-26",
            "/Buyer/LegalRegistrationIdentifier",
            issues);
        Require(
            invoice.Seller.ContactName,
            "EN 16931 BR-DE-01",
            "/Seller/ContactName",
            issues);
        Require(
            invoice.Seller.Email,
            "EN 16931 BR-DE-02",
            "/Seller/Email",
            issues);
        Require(
            invoice.Seller.Phone,
            "EN 16931 BR-DE-02",
            "/Seller/Phone",
            issues);
        Require(
            invoice.Seller.ElectronicAddress,
            "EN 16931 artefacts, BR-62",
            "/Seller/ElectronicAddress",
            issues);
        Require(
            invoice.Seller.ElectronicAddressScheme,
            "EN 16931 artefacts, BR-62",
            "/Seller/ElectronicAddressScheme",
            issues);
        Require(
            invoice.Buyer.ElectronicAddress,
            "EN 16931 artefacts, BR-63",
            "/Buyer/ElectronicAddress",
            issues);
        Require(
            invoice.Buyer.ElectronicAddressScheme,
            "EN 16931 artefacts, BR-63",
            "/Buyer/ElectronicAddressScheme",
            issues);
        // When a field's value is not a string, the blank-text test cannot match, so only a Failed
        // status or a value needing review yields an issue.
        Require(
            invoice.Payment.DueDate,
            "EN 16931 BR-CO-25",
            "/Payment/DueDate",
            issues);
        Require(
            invoice.Payment.PaymentTerms,
            "EN 16931 BR-CO-25",
            "/Payment/PaymentTerms",
            issues);
        Require(
            invoice.Payment.Bic,
            "EN 16931 BR-61",
            "/Payment/Bic",
            issues);
        Require(
            invoice.Payment.AccountName,
            "EN 16931 BR-50",
            "/Payment/AccountName",
            issues);
        Require(
            invoice.Payment.PaymentReference,
            "EN 16931 BR-66",
            "/Payment/PaymentReference",
            issues);
        return issues;
    }

    /// <summary>
    /// Returns without effect for a field with no value and any status other than Failed, so
    /// absence alone is never reported here.
    /// </summary>
    private static void Require<T>(
        DetectedField<T> field,
        string requirement,
        string path,
        ICollection<ValidationIssue> issues)
    {
        // Failed takes precedence even when no value was detected; a string value that is empty or
        // only whitespace, e.g. "  ", gets the same issue. The return keeps the same field from
        // also getting the review issue.
        if (field.Status == FieldStatus.Failed
            || (field.HasValue && field.Value is string value && string.IsNullOrWhiteSpace(value)))
        {
            issues.Add(new ValidationIssue(
                "EN 16931 machine-readable invoice contract",
                path + " shall be a valid non-empty invoice artefact field",
                ValidationSeverity.Error,
                requirement));
            return;
        }
        // Reached only when the field was not rejected above, so a present, non-blank value still
        // marked RequiresReview is the only case reported here.
        if (field.HasValue && field.Status == FieldStatus.RequiresReview)
        {
            issues.Add(new ValidationIssue(
                "EN 16931 BR-16",
                path + " shall not be reviewed or inferred",
                ValidationSeverity.Error,
                requirement));
        }
    }
}

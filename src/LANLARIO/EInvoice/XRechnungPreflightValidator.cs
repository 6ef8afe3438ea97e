/*
 * Collects every XRechnung preflight error for an invoice into one list, without stopping at the
 * first failure. Validate first runs nine separate validators, then adds its own checks on header
 * fields, both parties, payment, lines, monetary totals and seller tax identity, so issues appear
 * in that order. Most of its own checks go through RequireField, which reports a missing field
 * under its business-term code or flags a value found only by layout.
 * ResolveElectronicAddressScheme uses the same email heuristic as the party check, so a party that
 * passes here gets a scheme there.
 */
using LANLARIO.Application;
using LANLARIO.Domain;

namespace LANLARIO.EInvoice;

public sealed class XRechnungPreflightValidator
{
    /// <summary>
    /// Missing fields come back as issues rather than exceptions; an empty list means the invoice
    /// passed every check, and only a null invoice throws here.
    /// </summary>
    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);

        var issues = new List<ValidationIssue>();

        issues.AddRange(new InvoiceSupportingDocumentsValidator().Validate(invoice));
        issues.AddRange(new InvoiceSupplementaryFieldValidator().Validate(invoice));
        issues.AddRange(new InvoiceTaxValidator().Validate(invoice));
        issues.AddRange(new InvoiceDeliveryValidator().Validate(invoice));
        issues.AddRange(new InvoiceServiceTimingValidator().Validate(invoice));
        issues.AddRange(new InvoicePostalAddressValidator().Validate(invoice));
        issues.AddRange(new InvoicePaymentValidator().Validate(invoice));
        issues.AddRange(new InvoiceDocumentValidator().Validate(invoice));
        issues.AddRange(new InvoiceAmountsValidator().Validate(invoice));

        RequireField(invoice.Header.InvoiceNumber, "BT-1", "Invoice number is required for XRechnung.", "document.number", issues);
        RequireField(invoice.Header.InvoiceDate, "BT-2", "Invoice date is required for XRechnung.", "document.issueDate", issues);
        RequireField(invoice.Header.Currency, "BT-5", "Invoice currency is required for XRechnung.", "document.currency", issues);
        RequireField(invoice.References.BuyerReference, "BT-10", "Buyer reference (Leitweg-ID) is required for XRechnung.", "references.buyerReference", issues);
        ValidateParty(invoice.Seller, isSeller: true, issues);
        ValidateParty(invoice.Buyer, isSeller: false, issues);
        ValidatePayment(invoice, issues);
        ValidateLines(invoice, issues);
        ValidateMonetaryTotals(invoice, issues);

        // Either identifier is enough. This uses HasValue directly instead of RequireField, so a
        // value located only by layout still counts here.
        if (!invoice.Seller.VatId.HasValue && !invoice.Seller.TaxNumber.HasValue)
        {
            issues.Add(Err("LOC-EINV-SELLER-TAX", "Seller requires either VAT ID (BT-31) or tax number (BT-32).", "seller"));
        }

        return issues;
    }

    /// <summary>
    /// Both parties need an electronic address, but only the seller also needs contact name, phone
    /// and email; the buyer returns early.
    /// </summary>
    private static void ValidateParty(Party party, bool isSeller, ICollection<ValidationIssue> issues)
    {
        var location = isSeller ? "seller" : "buyer";
        var label = isSeller ? "Seller" : "Buyer";
        RequireField(party.ElectronicAddress, isSeller ? "BT-34" : "BT-49", label + " electronic address identifier is required for XRechnung.", location + ".electronicAddress", issues);

        // A missing scheme is tolerated when the address looks like an email, because
        // ResolveElectronicAddressScheme can then infer "EM". For example, "a@b" passes, while
        // "ab@" raises the scheme issue.
        if (party.ElectronicAddress.HasValue && !party.ElectronicAddressScheme.HasValue && !LooksLikeEmailAddress(party.ElectronicAddress.Value))
        {
            issues.Add(Err(isSeller ? "LOC-EINV-SELLER-EAS" : "LOC-EINV-BUYER-EAS", label + " electronic address scheme could not be determined.", location + ".electronicAddress.scheme"));
        }

        if (!isSeller)
        {
            return;
        }

        RequireField(party.ContactName, "BT-41", "Seller contact name is required for XRechnung.", "seller.contact.name", issues);
        RequireField(party.Phone, "BT-42", "Seller contact phone is required for XRechnung.", "seller.contact.phone", issues);
        RequireField(party.Email, "BT-43", "Seller contact email is required for XRechnung.", "seller.contact.email", issues);
    }

    private static void ValidatePayment(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        // Only a positive payable amount requires a due date or payment terms; a zero, negative or
        // absent amount skips this check.
        if (invoice.Totals.PayableAmount.HasValue && invoice.Totals.PayableAmount.Value > 0m && !invoice.Payment.DueDate.HasValue && !invoice.Payment.PaymentTerms.HasValue)
        {
            issues.Add(Err("LOC-EINV-PAYMENT", "Payment due date or payment terms are required for XRechnung.", "payment.dueDate"));
        }

        // Means resolution is delegated to InvoicePaymentValidator so both classes agree; a null
        // result means no usable means code was found.
        if (InvoicePaymentValidator.ResolveMeans(invoice.Payment) is null)
        {
            issues.Add(Err("LOC-EINV-PMT-MEANS", "Payment means code(s) are required for XRechnung (e.g. 30 or 58).", "payment.means"));
        }
    }

    private static void ValidateLines(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        // With no lines, the per-line checks are skipped and exactly one issue is raised.
        if (invoice.Lines.Count == 0)
        {
            issues.Add(Err("LOC-EINV-LINES", "At least one invoice line is required for XRechnung.", "lines"));
            return;
        }

        for (var i = 0; i < invoice.Lines.Count; i++)
        {
            var line = invoice.Lines[i];
            // Locations are zero-based, so a missing quantity on the third line is reported at
            // lines[2].quantity.
            var prefix = $"lines[{i}]";
            RequireField(line.Description, "BT-153", "Line item description (BT-153) is required for XRechnung.", $"{prefix}.description", issues);
            RequireField(line.Quantity, "BT-129", "Line item quantity (BT-129) is required for XRechnung.", $"{prefix}.quantity", issues);
            RequireField(line.UnitCode, "BT-130", "Line item unit of measure (BT-130) is required for XRechnung.", $"{prefix}.unitCode", issues);
            RequireField(line.UnitPrice, "BT-146", "Line item price (BT-146) is required for XRechnung.", $"{prefix}.unitPrice", issues);
            RequireField(line.NetAmount, "BT-131", "Line net amount (BT-131) is required for XRechnung.", $"{prefix}.netAmount", issues);
            // Only category "O" waives the rate, and the match is exact, so " O" or "o" still
            // require one. A line with no category must give a rate as well, and its missing
            // category is reported separately below.
            if (!line.VatCategory.HasValue || line.VatCategory.Value != "O")
            {
                RequireField(line.VatRate, "BT-152", "Line VAT rate (BT-152) is required for XRechnung.", $"{prefix}.vatRate", issues);
            }

            RequireField(line.VatCategory, "BT-151", "Line VAT category code (BT-151) is required for XRechnung.", $"{prefix}.vatCategory", issues);
        }
    }

    private static void ValidateMonetaryTotals(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        RequireField(invoice.Totals.LineNetAmount, "BT-106", "Sum of line net amounts (BT-106) is required for XRechnung.", "totals.line", issues);
        RequireField(invoice.Totals.TaxExclusiveAmount, "BT-109", "Invoice total net amount (BT-109) is required for XRechnung.", "totals.net", issues);
        RequireField(invoice.Totals.TaxAmount, "BT-110", "Invoice total VAT amount (BT-110) is required for XRechnung.", "totals.tax", issues);
        RequireField(invoice.Totals.TaxInclusiveAmount, "BT-112", "Invoice total amount with VAT (BT-112) is required for XRechnung.", "totals.grand", issues);
        RequireField(invoice.Totals.PayableAmount, "BT-115", "Amount due for payment (BT-115) is required for XRechnung.", "totals.due", issues);
    }

    /// <summary>
    /// The order of checks matters: absence, Missing or InvalidFormat status, or a blank string
    /// yields the business-term code and stops there. Only a present value with GeometryOnly status
    /// yields the generic confirmation issue, so each field adds at most one issue.
    /// </summary>
    private static void RequireField<T>(DetectedField<T> field, string bt, string message, string location, ICollection<ValidationIssue> issues)
    {
        if (!field.HasValue
            || field.Status is FieldStatus.Missing or FieldStatus.InvalidFormat
            || (field.Value is string text && string.IsNullOrWhiteSpace(text)))
        {
            issues.Add(Err(bt, message, location));
            return;
        }

        if (field.Status is FieldStatus.GeometryOnly)
        {
            issues.Add(Err("LOC-EINV-INCONSISTENT-DRAFT", "Field value was only located by layout and must be confirmed.", location));
        }
    }

    private static ValidationIssue Err(string code, string message, string field) =>
        new(code, message, ValidationSeverity.Error, field);

    /// <summary>
    /// An explicit scheme wins, trimmed of whitespace. Otherwise an email-like address maps to
    /// "EM", and anything else yields null.
    /// </summary>
    internal static string? ResolveElectronicAddressScheme(Party party)
    {
        if (party.ElectronicAddressScheme.HasValue)
        {
            return party.ElectronicAddressScheme.Value.Trim();
        }

        if (party.ElectronicAddress.HasValue && LooksLikeEmailAddress(party.ElectronicAddress.Value))
        {
            return "EM";
        }

        return null;
    }

    private static bool LooksLikeEmailAddress(string value)
    {
        // The first '@' must be neither the first nor the last character: "x@y" qualifies, "@y"
        // and "x@" do not. Later '@' signs are ignored, so "a@b@" still qualifies.
        var at = value.IndexOf('@');
        return at > 0 && at < value.Length - 1;
    }
}

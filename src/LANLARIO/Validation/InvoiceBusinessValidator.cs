/*
 * Gathers business-rule warnings for an extracted invoice into one list. Validate first runs nine
 * separate validators in a fixed order, then appends this class's own checks: review notes from
 * extraction, required header and totals fields, paired optional fields, per-line required fields
 * and XML-safe line descriptions. Every issue raised directly here has Warning severity. The
 * static helpers IsFieldConfirmed and IsPartyComplete decide whether an extraction note's field
 * still needs the user's attention, and they are internal so other code can reuse them.
 */
using System.Text.RegularExpressions;
using System.Xml;
using LANLARIO.Application;
using LANLARIO.Domain;
using Resources;

namespace LANLARIO.Validation;

public sealed class InvoiceBusinessValidator : IInvoiceBusinessValidator
{
    /// <summary>
    /// Issues are returned in the order they were added, so the nine validators' results come first
    /// and this class's own checks follow. A new instance of each validator is made on every call,
    /// so none of them keeps state between invoices.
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
        AddReviewNotes(invoice, issues);
        ValidateRequiredFields(invoice, issues);
        ValidatePresenceOptionality(invoice, issues);
        ValidateLineRequiredFields(invoice, issues);
        ValidateLineXmlCharacters(invoice, issues);
        return issues;
    }

    /// <summary>
    /// Converts extraction notes into warnings, but drops a field-specific note once the user has
    /// confirmed the data it refers to.
    /// </summary>
    private static void AddReviewNotes(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        foreach (var note in invoice.ExtractionNotes)
        {
            // A note that names no fields cannot be checked against the invoice, so it always
            // becomes a single warning with a null target.
            if (note.Fields.Count == 0)
            {
                issues.Add(new ValidationIssue(note.Code, note.Message, ValidationSeverity.Warning, null));
            }

            // Distinct stops a path listed twice in one note from producing two identical
            // warnings. A note whose fields are all confirmed adds nothing.
            foreach (var field in note.Fields.Distinct().Where(path => !EvaluateFieldPath(path)))
            {
                issues.Add(new ValidationIssue(note.Code, note.Message, ValidationSeverity.Warning, field));
            }
        }

        // Known whole-invoice paths map to a group of fields that must all be confirmed. Any other
        // path falls through to the per-line parser.
        bool EvaluateFieldPath(string path)
        {
            if (path == StringTable.Text63())
            {
                return IsPartyComplete(invoice.Seller);
            }

            if (path == StringTable.Text64())
            {
                return IsFieldConfirmed(invoice.Totals.TaxExclusiveAmount) &&
                    IsFieldConfirmed(invoice.Totals.TaxAmount) &&
                    IsFieldConfirmed(invoice.Totals.TaxInclusiveAmount) &&
                    IsFieldConfirmed(invoice.Totals.PayableAmount);
            }

            if (path == StringTable.Text65())
            {
                return IsPartyComplete(invoice.Buyer);
            }

            if (path == StringTable.Text24())
            {
                // An empty line list never counts as confirmed, so a note on this path stays as a
                // warning until at least one line exists.
                return invoice.Lines.Count > 0 && invoice.Lines.All(static line =>
                    IsFieldConfirmed(line.Description) &&
                    IsFieldConfirmed(line.Quantity) &&
                    IsFieldConfirmed(line.UnitCode) &&
                    IsFieldConfirmed(line.UnitPrice) &&
                    IsFieldConfirmed(line.NetAmount) &&
                    IsFieldConfirmed(line.VatRate) &&
                    IsFieldConfirmed(line.VatCategory));
            }

            if (path == StringTable.Text68())
            {
                return IsFieldConfirmed(invoice.Seller.VatId);
            }

            if (path == StringTable.Text69())
            {
                return IsFieldConfirmed(invoice.Seller.Email);
            }

            if (path == StringTable.Text70())
            {
                return IsFieldConfirmed(invoice.Seller.Phone);
            }

            if (path == StringTable.Text15())
            {
                return IsFieldConfirmed(invoice.Header.InvoiceDate);
            }

            if (path == StringTable.Text71())
            {
                return IsFieldConfirmed(invoice.Seller.ContactName);
            }

            if (path == StringTable.Text66())
            {
                // One path covers both parties, so it clears only when the seller and the buyer
                // are both complete.
                return IsPartyComplete(invoice.Seller) && IsPartyComplete(invoice.Buyer);
            }

            if (path == StringTable.Text67())
            {
                return IsFieldConfirmed(invoice.Seller.ContactName) &&
                    IsFieldConfirmed(invoice.Seller.Email) &&
                    IsFieldConfirmed(invoice.Seller.Phone);
            }

            // Because unmatched paths end up here and return false, a note on an unknown path is
            // never dropped.
            return EvaluateLineFieldPath(path);
        }

        // Parses a path carrying a line index and a field name. Regex group 1 is the index and
        // group 2 is the field name.
        bool EvaluateLineFieldPath(string path)
        {
            var match = Regex.Match(path, StringTable.Text72());
            // A pattern mismatch, a non-numeric index or an index at or beyond the line count all
            // return false. For example, index 5 on a three-line invoice keeps the warning rather
            // than throwing.
            if (!match.Success || !int.TryParse(match.Groups[1].Value, out var index) || index >= invoice.Lines.Count)
            {
                return false;
            }

            var line = invoice.Lines[index];
            var name = match.Groups[2].Value;
            if (name == StringTable.Text73())
            {
                return IsFieldConfirmed(line.Description);
            }

            if (name == StringTable.Text74())
            {
                return IsFieldConfirmed(line.VatCategory);
            }

            if (name == StringTable.Text75())
            {
                return IsFieldConfirmed(line.Quantity);
            }

            if (name == StringTable.Text76())
            {
                return IsFieldConfirmed(line.UnitCode);
            }

            if (name == StringTable.Text77())
            {
                return IsFieldConfirmed(line.UnitPrice);
            }

            if (name == StringTable.Text78())
            {
                return IsFieldConfirmed(line.NetAmount);
            }

            if (name == StringTable.Text79())
            {
                return IsFieldConfirmed(line.VatRate);
            }

            // An unknown field name on a valid line is treated as unconfirmed.
            return false;
        }
    }


    /// <summary>
    /// The project reference and the project name each require the other. Whichever one is present,
    /// the other is checked, so a lone value raises one warning.
    /// </summary>
    private static void ValidatePresenceOptionality(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        if (invoice.References.Project.HasValue)
        {
            RequirePresent(invoice.References.ProjectName, StringTable.Text01(), StringTable.Text02(), StringTable.Text03(), issues);
        }

        if (invoice.References.ProjectName.HasValue)
        {
            RequirePresent(invoice.References.Project, StringTable.Text04(), StringTable.Text05(), StringTable.Text06(), issues);
        }

        // The payment warning applies only to a positive payable amount. A zero or negative
        // amount, or a missing one, never needs a due date or payment terms.
        if (invoice.Totals.PayableAmount.HasValue && invoice.Totals.PayableAmount.Value > 0 && !invoice.Payment.DueDate.HasValue && !invoice.Payment.PaymentTerms.HasValue)
        {
            issues.Add(new ValidationIssue(StringTable.Text07(), StringTable.Text08(), ValidationSeverity.Warning, StringTable.Text09()));
        }
    }

    private static void ValidateRequiredFields(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        RequirePresent(invoice.Header.InvoiceNumber, StringTable.Text10(), StringTable.Text11(), StringTable.Text12(), issues);
        RequirePresent(invoice.Header.InvoiceDate, StringTable.Text13(), StringTable.Text14(), StringTable.Text15(), issues);
        RequirePresent(invoice.Header.Currency, StringTable.Text16(), StringTable.Text17(), StringTable.Text18(), issues);
        // Either tax identifier is enough for the seller. The warning fires only when both are
        // absent.
        if (!invoice.Seller.VatId.HasValue && !invoice.Seller.TaxNumber.HasValue)
        {
            issues.Add(new ValidationIssue(StringTable.Text19(), StringTable.Text20(), ValidationSeverity.Warning, StringTable.Text21()));
        }

        if (invoice.Lines.Count == 0)
        {
            issues.Add(new ValidationIssue(StringTable.Text22(), StringTable.Text23(), ValidationSeverity.Warning, StringTable.Text24()));
        }

        RequirePresent(invoice.Totals.TaxExclusiveAmount, StringTable.Text25(), StringTable.Text26(), StringTable.Text27(), issues);
        RequirePresent(invoice.Totals.TaxAmount, StringTable.Text28(), StringTable.Text29(), StringTable.Text30(), issues);
        RequirePresent(invoice.Totals.TaxInclusiveAmount, StringTable.Text31(), StringTable.Text32(), StringTable.Text33(), issues);
        RequirePresent(invoice.Totals.PayableAmount, StringTable.Text34(), StringTable.Text35(), StringTable.Text36(), issues);
    }

    /// <summary>
    /// A field counts as missing when it has no value, and also when extraction marked it NotFound
    /// or Ambiguous even though a value is present.
    /// </summary>
    private static void RequirePresent<T>(DetectedField<T> field, string code, string rule, string target, ICollection<ValidationIssue> issues)
    {
        if (!field.HasValue || field.Status is FieldStatus.NotFound or FieldStatus.Ambiguous)
        {
            issues.Add(new ValidationIssue(code, rule, ValidationSeverity.Warning, target));
        }
    }

    /// <summary>
    /// XmlConvert.VerifyXmlChars throws XmlException on the first character that is not allowed in
    /// XML, and that exception is turned into a warning. Only the description is checked, and lines
    /// without one are skipped.
    /// </summary>
    private static void ValidateLineXmlCharacters(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        foreach (var (line, index) in invoice.Lines.Select(static (line, index) => (line, index)))
        {
            if (line.Description.HasValue)
            {
                try
                {
                    XmlConvert.VerifyXmlChars(line.Description.Value);
                }
                catch (XmlException)
                {
                    // The message uses a 1-based line number and the target uses the 0-based
                    // index. For example, the line at index 2 gets 3 in the message and 2 in the
                    // target path.
                    issues.Add(new ValidationIssue(
                        StringTable.Text37(),
                        $"{StringTable.Text38()}{index + 1}{StringTable.Text39()}",
                        ValidationSeverity.Warning,
                        $"{StringTable.Text40()}{index}{StringTable.Text41()}"));
                }
            }
        }
    }

    /// <summary>
    /// Checks each line separately, so a line missing several fields gets one warning per field.
    /// </summary>
    private void ValidateLineRequiredFields(Invoice invoice, ICollection<ValidationIssue> issues)
    {
        for (var index = 0; index < invoice.Lines.Count; index++)
        {
            var line = invoice.Lines[index];
            RequirePresent(line.Description, StringTable.Text42(), $"{StringTable.Text38()}{index + 1}{StringTable.Text43()}", $"{StringTable.Text40()}{index}{StringTable.Text41()}", issues);
            RequirePresent(line.Quantity, StringTable.Text44(), $"{StringTable.Text38()}{index + 1}{StringTable.Text45()}", $"{StringTable.Text40()}{index}{StringTable.Text46()}", issues);
            RequirePresent(line.UnitCode, StringTable.Text47(), $"{StringTable.Text38()}{index + 1}{StringTable.Text48()}", $"{StringTable.Text40()}{index}{StringTable.Text49()}", issues);
            RequirePresent(line.UnitPrice, StringTable.Text50(), $"{StringTable.Text38()}{index + 1}{StringTable.Text51()}", $"{StringTable.Text40()}{index}{StringTable.Text52()}", issues);
            RequirePresent(line.NetAmount, StringTable.Text53(), $"{StringTable.Text38()}{index + 1}{StringTable.Text54()}", $"{StringTable.Text40()}{index}{StringTable.Text55()}", issues);
            // The VAT rate is required unless the line's VAT category has a value equal to one
            // specific table string. A line with no category still has its rate checked.
            if (!line.VatCategory.HasValue || line.VatCategory.Value != StringTable.Text56())
            {
                RequirePresent(line.VatRate, StringTable.Text57(), $"{StringTable.Text38()}{index + 1}{StringTable.Text58()}", $"{StringTable.Text40()}{index}{StringTable.Text59()}", issues);
            }

            RequirePresent(line.VatCategory, StringTable.Text60(), $"{StringTable.Text38()}{index + 1}{StringTable.Text61()}", $"{StringTable.Text40()}{index}{StringTable.Text62()}", issues);
        }
    }

    /// <summary>
    /// A field with no value counts as confirmed, so only values that were extracted but not yet
    /// confirmed by the user keep a review note open.
    /// </summary>
    internal static bool IsFieldConfirmed<T>(DetectedField<T> field) =>
        !field.HasValue || field.UserConfirmed;

    /// <summary>
    /// A party is complete when its name and its street, postal code, city and country code are
    /// each either absent or confirmed by the user.
    /// </summary>
    internal static bool IsPartyComplete(Party party) =>
        IsFieldConfirmed(party.Name) &&
        IsFieldConfirmed(party.Address.Street) &&
        IsFieldConfirmed(party.Address.PostalCode) &&
        IsFieldConfirmed(party.Address.City) &&
        IsFieldConfirmed(party.Address.CountryCode);
}

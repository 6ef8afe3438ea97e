/*
 * Turns a parsed Invoice into the EInvoiceDocument used for serialisation. MapInvoice first runs
 * every validator and rejects the invoice with all collected issues. It then builds the tax
 * summary once and shares it with the line and adjustment converters, so each can copy exemption
 * details. Every DetectedField is read through Required or Optional: Required throws on an
 * unusable mandatory value, while Optional returns null for an absent value but still throws on a
 * contradictory one. Dates use one StringTable format in invariant culture, and the invoice type
 * decides which extra path and statement data are attached.
 */
using System.Globalization;
using System.Linq;
using App.Localization;
using LANLARIO.Application;
using LANLARIO.Domain;
using LANLARIO.EInvoice;

namespace App.Serialization;

internal static class InvoiceMapper
{
    public static EInvoiceDocument MapInvoice(Invoice invoice, string sourceFileName, string? sourceFormat)
    {
        // ToArray forces every validator to run before the check, so the exception carries the
        // issues from all of them at once, not just those from the first validator.
        var issues = new InvoiceSupplementaryFieldValidator().Validate(invoice)
            .Concat(new InvoiceSupportingDocumentsValidator().Validate(invoice))
            .Concat(new InvoiceTaxValidator().Validate(invoice))
            .Concat(new InvoiceDeliveryValidator().Validate(invoice))
            .Concat(new InvoiceServiceTimingValidator().Validate(invoice))
            .Concat(new InvoicePostalAddressValidator().Validate(invoice))
            .Concat(new InvoicePaymentValidator().Validate(invoice))
            .Concat(new InvoiceDocumentValidator().Validate(invoice))
            .Concat(new InvoiceAmountsValidator().Validate(invoice))
            .ToArray();
        if (issues.Length != 0) throw new EInvoiceGenerationException(issues);
        // Built only after validation passes, and reused for each line and adjustment to look up
        // the exemption reason and code by category and rate.
        var taxes = InvoiceTaxSummary.Build(invoice);
        // Arguments are evaluated left to right, so the first Required field that fails stops
        // mapping with its own label, and later missing fields go unreported.
        return new EInvoiceDocument(
            StringTable.CachedString397(),
            StringTable.CachedString398(),
            sourceFileName,
            sourceFormat,
            new InvoiceDocument(
                Required(invoice.Header.InvoiceNumber, StringTable.GetString48()),
                Required(invoice.Header.InvoiceDate, StringTable.GetString50()).ToString(StringTable.GetString322(), CultureInfo.InvariantCulture),
                Optional(invoice.Header.DeliveryDate)?.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture),
                Optional(invoice.Payment.DueDate)?.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture),
                Required(invoice.Header.Currency, StringTable.GetString53()),
                Optional(invoice.References.BuyerReference),
                Optional(invoice.Payment.PaymentReference),
                Optional(invoice.Payment.PaymentTerms),
                Convert(invoice.Seller),
                Convert(invoice.Buyer),
                new PersonName(
                    Optional(invoice.Payment.Iban),
                    Optional(invoice.Payment.Bic),
                    Optional(invoice.Payment.AccountName),
                    InvoicePaymentValidator.ResolveMeans(invoice.Payment),
                    Optional(invoice.Payment.MandateReference),
                    Optional(invoice.Payment.CreditorIdentifier),
                    Optional(invoice.Payment.DebtorIban)),
                invoice.Lines.Select(line => Convert(line, taxes)).ToArray(),
                Optional(invoice.References.PurchaseOrder),
                Optional(invoice.References.Project),
                Optional(invoice.References.ProjectName),
                Optional(invoice.Header.ServicePeriodStart)?.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture),
                Optional(invoice.Header.ServicePeriodEnd)?.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture),
                Optional(invoice.Header.DeliveryCountryCode),
                Optional(invoice.Header.DeliveryStreet),
                Optional(invoice.Header.DeliveryPostalCode),
                Optional(invoice.Header.DeliveryCity),
                InvoiceDocumentValidator.DocumentCode(invoice.Header.Type),
                InvoiceDocumentValidator.ExportNote(invoice),
                Optional(invoice.References.Contract),
                InvoiceDocumentValidator.PrecedingInvoices(invoice).Select(reference =>
                    new InvoiceHeader(
                        Required(reference.Number, StringTable.GetString962()),
                        Optional(reference.IssueDate)?.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture))).ToArray(),
                new MonetaryTotals(
                    Required(invoice.Totals.LineNetAmount, StringTable.CachedString399()),
                    Optional(invoice.Totals.AllowanceTotal),
                    Optional(invoice.Totals.ChargeTotal),
                    Required(invoice.Totals.TaxExclusiveAmount, StringTable.CachedString400()),
                    Required(invoice.Totals.TaxAmount, StringTable.GetString146()),
                    Required(invoice.Totals.TaxInclusiveAmount, StringTable.CachedString401()),
                    Optional(invoice.Totals.PrepaidAmount),
                    Optional(invoice.Totals.RoundingAmount),
                    Required(invoice.Totals.PayableAmount, StringTable.GetString172())),
                invoice.Adjustments.Select(item => Convert(item, taxes)).ToArray(),
                invoice.SupportingDocuments
                    .Select(document => new Attachment(
                        Required(document.Reference, StringTable.GetString963()),
                        Optional(document.Description),
                        Required(document.FileName, StringTable.GetString964()),
                        Required(document.MimeType, StringTable.GetString965()),
                        document.Content.ToArray()))
                    .ToArray()))
        {
            // Only the five listed types get a path; any other type leaves it null, and JsonIgnore
            // then omits it from output. Statement and PaymentStatementInfo are each set for
            // exactly one type, so at most one of them is present.
            RenderedXmlPath = invoice.Header.Type switch
            {
                InvoiceType.AdvanceInvoice => StringTable.CachedString402(),
                InvoiceType.ReceivedPaymentStatement => StringTable.CachedString403(),
                InvoiceType.PartialInvoice => StringTable.CachedString404(),
                InvoiceType.Credit => StringTable.CachedString405(),
                InvoiceType.ReceivedAdvanceInvoice => StringTable.CachedString406(),
                _ => null
            },
            Statement = invoice.Header.Type == InvoiceType.ReceivedAdvanceInvoice
                ? new InvoicePaymentStatementBuilder().Build(invoice) : null,
            PaymentStatementInfo = invoice.Header.Type == InvoiceType.ReceivedPaymentStatement
                ? new StatementReference(
                    new InvoicePaymentStatementBuilder().Build(invoice),
                    InvoiceDocumentValidator.StatementDocument(invoice).Reference.Value)
                : null
        };
    }
    /// <summary>
    /// Name, postal code, city and country are mandatory; the other fields become null when absent.
    /// IsDefault is set afterwards with a with-expression. It is true only when the large-customer
    /// flag was extracted as true and the user confirmed it, so a true value that is unconfirmed or
    /// has another status gives false.
    /// </summary>
    private static Address Convert(Party party)
    {
        var address = new Address(
            Required(party.Name, StringTable.CachedString407()),
            Optional(party.Address.Street),
            Required(party.Address.PostalCode, StringTable.CachedString408()),
            Required(party.Address.City, StringTable.GetString89()),
            Required(party.Address.CountryCode, StringTable.CachedString409()),
            Optional(party.VatId),
            Optional(party.TaxNumber),
            Optional(party.Identifier),
            Optional(party.LegalRegistrationIdentifier),
            Optional(party.ElectronicAddress),
            Optional(party.ElectronicAddressScheme),
            Optional(party.ContactName),
            Optional(party.Email),
            Optional(party.Phone));
        address = address with { IsDefault = party.Address.LargeCustomerAddress.HasValue
            && party.Address.LargeCustomerAddress.Value
            && party.Address.LargeCustomerAddress.Status == FieldStatus.Extracted
            && party.Address.LargeCustomerAddress.UserConfirmed };
        return address;
    }

    private static PaymentRecord Convert(InvoiceLine line, IReadOnlyList<TaxBreakdown> taxes)
    {
        var category = Required(line.VatCategory, StringTable.GetString121());
        
        // A line whose category equals this StringTable entry has no rate, so VatRate is not
        // required for it; every other category must have one.
        var rate = (category == StringTable.CachedString410() ? (decimal?)null : Required(line.VatRate, StringTable.CachedString411()));
        // GetValueOrDefault turns a missing rate into 0, so a line without a rate matches the
        // breakdown with its category and rate 0. If nothing matches, tax is null and both
        // exemption fields stay null.
        var tax = taxes.FirstOrDefault(item => item.Category == category && item.Rate == rate.GetValueOrDefault());
        return new PaymentRecord(
            line.Id,
            Required(line.Description, StringTable.CachedString412()),
            Required(line.Quantity, StringTable.GetString111()),
            Required(line.UnitCode, StringTable.CachedString413()),
            Required(line.UnitPrice, StringTable.CachedString414()),
            Optional(line.Discount),
            Optional(line.Charge),
            Required(line.NetAmount, StringTable.CachedString415()),
            rate,
            category,
            tax?.ExemptionReason,
            tax?.ExemptionReasonCode,
            Optional(line.PriceBaseQuantity),
            Optional(line.DiscountReason), Optional(line.ChargeReason));
    }

    private static TaxSubtotal Convert(InvoiceAdjustment item, IReadOnlyList<TaxBreakdown> taxes)
    {
        // VatCategory passes through Required before the lookups run, so MatchesAdjustmentTax can
        // read its Value. Unlike a line, an adjustment must match a breakdown: First throws
        // InvalidOperationException when no breakdown has its category and rate.
        return new TaxSubtotal(
            item.IsCharge,
            Required(item.Amount, StringTable.GetString966()),
            Optional(item.Reason),
            Optional(item.ReasonCode),
            Required(item.VatCategory, StringTable.GetString967()),
            Optional(item.VatRate),
            Optional(item.BaseAmount),
            Optional(item.Percentage),
            taxes.First(tax => MatchesAdjustmentTax(tax, item)).ExemptionReason,
            taxes.First(tax => MatchesAdjustmentTax(tax, item)).ExemptionReasonCode);
    }

    /// <summary>
    /// Example: an item with no rate matches a breakdown of its category with Rate 0, while an item
    /// at rate 19 needs Rate 19.
    /// </summary>
    private static bool MatchesAdjustmentTax(TaxBreakdown tax, InvoiceAdjustment item) =>
        tax.Category == item.VatCategory.Value
        && tax.Rate == (item.VatRate.HasValue ? item.VatRate.Value : decimal.Zero);

    /// <summary>
    /// Rejects a field that has no value or whose status is Missing, NeedsReview or Conflicting,
    /// and names the field by its label. Any other status with a value passes, and the value is
    /// returned unchanged.
    /// </summary>
    private static T Required<T>(DetectedField<T> field, string label)
    {
        if (!field.HasValue || field.Status is FieldStatus.Missing or FieldStatus.NeedsReview or FieldStatus.Conflicting)
            throw new InvalidOperationException(label + StringTable.CachedString416());
        return field.Value!;
    }
    /// <summary>
    /// The DateOnly and decimal overloads are needed because T? on this class-constrained version
    /// is a nullable reference type, and value types need Nullable&lt;T&gt; to return null.
    /// </summary>
    private static T? Optional<T>(DetectedField<T> field) where T : class => HasTrustedValue(field) ? field.Value : null;
    private static DateOnly? Optional(DetectedField<DateOnly> field) => HasTrustedValue(field) ? field.Value : null;
    private static decimal? Optional(DetectedField<decimal> field) => HasTrustedValue(field) ? field.Value : null;
    /// <summary>
    /// Treats a conflict, or a value present under Missing status, as an error that names the
    /// field's business term id or a fallback text. Otherwise it reports only whether a value
    /// exists, so a NeedsReview value still counts here even though Required would reject it.
    /// </summary>
    private static bool HasTrustedValue<T>(DetectedField<T> field)
    {
        if (field.Status == FieldStatus.Conflicting
            || (field.HasValue && field.Status == FieldStatus.Missing))
            throw new InvalidOperationException(StringTable.CachedString417() + (field.BusinessTermId ?? StringTable.CachedString418()) + StringTable.CachedString419());
        return field.HasValue;
    }
}

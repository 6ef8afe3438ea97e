/*
 * Builds an XRechnung-profile UBL XML invoice or credit note from an `Invoice` and returns it as
 * UTF-8 bytes with a file name. `GenerateAsync` checks cancellation, the caller guard and the
 * requested profile, and runs the preflight validator. `CreateDocument` then assembles the root
 * element from header, references, parties, delivery, payment, adjustments, tax, monetary totals
 * and lines, and `SerializeWithBom` writes it out. `GenerateFederalAsync` wraps that path with a
 * federal preflight before and a size check after. Element names, namespaces and format strings
 * come from `StringTable`, and all numbers and dates use the invariant culture.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using App.Localization;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Domain;

namespace LANLARIO.EInvoice;

/// <summary>Buyer-reference based XRechnung UBL generator.</summary>
public sealed class XRechnungUblGenerator : IEInvoiceGenerator
{
    public const string CustomizationId = "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0";
    public const string ProfileId = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";
    /// <summary>
    /// These namespaces are shared by every builder below: `Cac` is used for nested container
    /// elements and `Cbc` for leaf values, mostly through `Simple` and `Money`.
    /// </summary>
    private static readonly XNamespace Ubl = StringTable.GetString20();
    private static readonly XNamespace Cac = StringTable.GetString30();
    private static readonly XNamespace Cbc = StringTable.GetString28();
    /// <summary>
    /// Held per generator instance and run by `GenerateAsync` on every call, including calls made
    /// from `GenerateFederalAsync`.
    /// </summary>
    private readonly XRechnungPreflightValidator _preflightValidator = new();

    /// <summary>
    /// All work runs synchronously, and the result comes back as an already completed task.
    /// Validation issues below Error severity neither stop generation nor travel with the result.
    /// The file name is the sanitized invoice number plus a fixed suffix.
    /// </summary>
    public Task<GeneratedEInvoice> GenerateAsync(Invoice invoice, EInvoiceProfile profile, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only here; once validation and building start they run to the
        // end.
        cancellationToken.ThrowIfCancellationRequested();
        ReleaseCallerGuard.Authorize();
        // Any profile other than `XRechnungUbl` is rejected before validation or building starts.
        if (profile != EInvoiceProfile.XRechnungUbl) { throw new NotSupportedException(StringTable.GetString820()); }
        var issues = _preflightValidator.Validate(invoice);
        // Only Error-severity issues block. The exception carries the full issue list, so warnings
        // reach the caller only in that case.
        if (issues.Any(x => x.Severity == ValidationSeverity.Error)) { throw new EInvoiceGenerationException(issues); }
        var document = CreateDocument(invoice);
        var content = SerializeWithBom(document);
        // The invoice number becomes the file name stem; for example "RE/17" turns into "RE_17",
        // because '/' is an invalid file-name character.
        var number = Sanitize(invoice.Header.InvoiceNumber.Value);
        return Task.FromResult(new GeneratedEInvoice(profile, number + StringTable.GetString821(), content));
    }

    /// <summary>Generiert die bundes-spezifische XRechnung-UBL 2.x-Rechnung und wendet alle Pflichtprüfungen vor der Erzeugung an.</summary>
    public async Task<GeneratedEInvoice> GenerateFederalAsync(Invoice invoice, bool supplierNumberCommunicated = false, bool purchaseOrderCommunicated = false, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Federal rules are checked first with the two communication flags. The `GenerateAsync`
        // call below then runs the XRechnung preflight as well, so the invoice passes both
        // validators before any XML exists.
        var issues = new FederalInvoicePreflightValidator().Validate(invoice, supplierNumberCommunicated, purchaseOrderCommunicated);
        if (issues.Any(x => x.Severity == ValidationSeverity.Error)) { throw new EInvoiceGenerationException(issues); }
        var generated = await GenerateAsync(invoice, EInvoiceProfile.XRechnungUbl, cancellationToken).ConfigureAwait(false);
        // The size limit can only be checked on the serialized bytes, so it runs after generation
        // and throws even though a complete document was produced.
        var sizeIssues = FederalInvoicePreflightValidator.CheckEmbeddedSize(generated.Content.Length);
        if (sizeIssues.Count > 0) { throw new EInvoiceGenerationException(sizeIssues); }
        return generated;
    }

    /// <summary>
    /// Builds the whole tree in one `XElement` constructor. Argument order becomes element order in
    /// the output. Null arguments are dropped, and sequences from `Select` are flattened, so each
    /// optional part is written as a conditional that yields null when absent.
    /// </summary>
    private static XDocument CreateDocument(Invoice invoice)
    {
        var currency = invoice.Header.Currency.Value;
        // The breakdown is built once and used only by `TaxTotalXml`. The document-level tax
        // amount is taken from `invoice.Totals` as is and is not recomputed from this breakdown
        // here.
        var taxBreakdown = InvoiceTaxSummary.Build(invoice);
        // Only `InvoiceType.CreditNote` switches the layout; every other type uses the invoice
        // root, invoice line names and the invoice type-code element.
        var isCreditNote = invoice.Header.Type == InvoiceType.CreditNote;
        // Credit notes get their own root namespace and root name, while the `Cac` and `Cbc`
        // prefixes stay the same. The default-prefix declaration uses whichever root namespace was
        // chosen.
        var rootNamespace = isCreditNote ? (XNamespace)StringTable.GetString22() : Ubl;
        // The due date is written as its own element only on invoices; on credit notes
        // `PaymentTermsXml` moves it into the terms text. Up to two note elements appear: the
        // export note, and the project name behind a fixed prefix. A service period is written
        // only when both its start and end are set. Preceding invoices carry an issue date only if
        // one is known. Supporting documents embed their content as Base64 with MIME type and file
        // name attributes. A project is written as a typed additional document reference on credit
        // notes and as its own reference element on invoices.
        var root = new XElement(rootNamespace + (isCreditNote ? StringTable.GetString21() : StringTable.GetString19()),
            new XAttribute(XNamespace.Xmlns + StringTable.GetString822(), rootNamespace),
            new XAttribute(XNamespace.Xmlns + StringTable.GetString29(), Cac),
            new XAttribute(XNamespace.Xmlns + StringTable.GetString27(), Cbc),
            Simple(Cbc, StringTable.GetString823(), StringTable.GetString824()),
            Simple(Cbc, StringTable.GetString825(), StringTable.GetString826()),
            Simple(Cbc, StringTable.GetString827(), invoice.Header.InvoiceNumber.Value),
            Simple(Cbc, StringTable.CachedString618(), invoice.Header.InvoiceDate.Value.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture)),
            !isCreditNote && invoice.Payment.DueDate.HasValue ? Simple(Cbc, StringTable.CachedString564(), invoice.Payment.DueDate.Value.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture)) : null,
            Simple(Cbc, isCreditNote ? StringTable.GetString829() : StringTable.GetString828(), InvoiceDocumentValidator.DocumentCode(invoice.Header.Type)),
            InvoiceDocumentValidator.ExportNote(invoice) is { } note ? Simple(Cbc, StringTable.CachedString582(), note) : null,
            invoice.References.ProjectName.HasValue ? Simple(Cbc, StringTable.CachedString582(), StringTable.GetString830() + invoice.References.ProjectName.Value) : null,
            Simple(Cbc, StringTable.GetString831(), currency),
            Simple(Cbc, StringTable.CachedString565(), invoice.References.BuyerReference.Value),
            invoice.Header.ServicePeriodStart.HasValue && invoice.Header.ServicePeriodEnd.HasValue ? new XElement(Cac + StringTable.GetString832(),
                Simple(Cbc, StringTable.GetString833(), invoice.Header.ServicePeriodStart.Value.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture)),
                Simple(Cbc, StringTable.GetString834(), invoice.Header.ServicePeriodEnd.Value.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture))) : null,
            invoice.References.PurchaseOrder.HasValue ? new XElement(Cac + StringTable.GetString835(), Simple(Cbc, StringTable.GetString827(), invoice.References.PurchaseOrder.Value)) : null,
            InvoiceDocumentValidator.PrecedingInvoices(invoice).Select(x => new XElement(Cac + StringTable.GetString968(), new XElement(Cac + StringTable.GetString969(), Simple(Cbc, StringTable.GetString827(), x.Number.Value), x.IssueDate.HasValue ? Simple(Cbc, StringTable.CachedString618(), x.IssueDate.Value.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture)) : null))),
            invoice.References.Contract.HasValue ? new XElement(Cac + StringTable.GetString836(), Simple(Cbc, StringTable.GetString827(), invoice.References.Contract.Value)) : null,
            invoice.SupportingDocuments.Select(x => new XElement(Cac + StringTable.GetString838(), Simple(Cbc, StringTable.GetString827(), x.Reference.Value), x.Description.HasValue ? Simple(Cbc, StringTable.GetString970(), x.Description.Value) : null, new XElement(Cac + StringTable.GetString971(), new XElement(Cbc + StringTable.GetString972(), new XAttribute(StringTable.GetString973(), x.MimeType.Value), new XAttribute(StringTable.GetString974(), x.FileName.Value), Convert.ToBase64String(x.Content.Span))))),
            invoice.References.Project.HasValue ? isCreditNote ? new XElement(Cac + StringTable.GetString838(), Simple(Cbc, StringTable.GetString827(), invoice.References.Project.Value), Simple(Cbc, StringTable.GetString839(), StringTable.GetString840())) : new XElement(Cac + StringTable.GetString837(), Simple(Cbc, StringTable.GetString827(), invoice.References.Project.Value)) : null,
            ParticipantXml(StringTable.GetString841(), invoice.Seller, true, invoice.Payment.CreditorIdentifier.HasValue ? invoice.Payment.CreditorIdentifier.Value : null),
            ParticipantXml(StringTable.GetString842(), invoice.Buyer, false),
            invoice.Header.DeliveryDate.HasValue || invoice.Header.DeliveryCountryCode.HasValue ? new XElement(Cac + StringTable.GetString843(),
                invoice.Header.DeliveryDate.HasValue ? Simple(Cbc, StringTable.GetString844(), invoice.Header.DeliveryDate.Value.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture)) : null,
                invoice.Header.DeliveryCountryCode.HasValue ? new XElement(Cac + StringTable.GetString845(), new XElement(Cac + StringTable.GetString846(),
                    invoice.Header.DeliveryStreet.HasValue ? Simple(Cbc, StringTable.GetString847(), invoice.Header.DeliveryStreet.Value) : null,
                    Simple(Cbc, StringTable.GetString848(), invoice.Header.DeliveryCity.Value),
                    Simple(Cbc, StringTable.GetString849(), invoice.Header.DeliveryPostalCode.Value),
                    new XElement(Cac + StringTable.GetString850(), Simple(Cbc, StringTable.GetString851(), invoice.Header.DeliveryCountryCode.Value)))) : null) : null,
            PaymentXml(invoice),
            PaymentTermsXml(invoice, isCreditNote),
            invoice.Adjustments.Select(x => AdjustmentXml(x, currency)),
            TaxTotalXml(currency, invoice.Totals.TaxAmount.Value, taxBreakdown),
            MonetaryTotalXml(invoice, currency),
            invoice.Lines.Select(x => LineXml(x, currency, isCreditNote)));
        // The declaration's version and encoding come from the string table, and standalone is
        // left out; the bytes actually written are set by the `XmlWriter` settings in
        // `SerializeWithBom`.
        return new XDocument(new XDeclaration(StringTable.GetString852(), StringTable.GetString853(), null), root);
    }

    /// <summary>
    /// Used for the seller (`supplier` true, optional creditor id) and the buyer. The electronic
    /// address scheme comes from the preflight validator's own resolver, so output and validation
    /// share one rule. Up to two identification blocks can appear: the party identifier and the
    /// creditor id with a scheme attribute. `VatId` and `TaxNumber` each yield a tax scheme block
    /// with a different code. The legal entity name repeats `party.Name`. The contact block is
    /// added only for the supplier and reads name, phone and email without checking `HasValue`.
    /// </summary>
    private static XElement ParticipantXml(string elementName, Party party, bool supplier, string? creditorId = null)
    {
        var reportingScheme = XRechnungPreflightValidator.ResolveElectronicAddressScheme(party);
        return new XElement(Cac + elementName, new XElement(Cac + StringTable.GetString854(),
            new XElement(Cbc + StringTable.GetString855(), new XAttribute(StringTable.GetString856(), reportingScheme), party.ElectronicAddress.Value),
            party.Identifier.HasValue ? new XElement(Cac + StringTable.GetString857(), Simple(Cbc, StringTable.GetString827(), party.Identifier.Value)) : null,
            creditorId is null ? null : new XElement(Cac + StringTable.GetString857(), new XElement(Cbc + StringTable.GetString827(), new XAttribute(StringTable.GetString856(), StringTable.GetString858()), creditorId)),
            new XElement(Cac + StringTable.GetString859(), Simple(Cbc, StringTable.CachedString407(), party.Name.Value)),
            PostalAddressXml(party.Address),
            party.VatId.HasValue ? TaxSchemeXml(party.VatId.Value, StringTable.GetString860()) : null,
            party.TaxNumber.HasValue ? TaxSchemeXml(party.TaxNumber.Value, StringTable.GetString861()) : null,
            new XElement(Cac + StringTable.GetString862(), Simple(Cbc, StringTable.GetString863(), party.Name.Value), party.LegalRegistrationIdentifier.HasValue ? Simple(Cbc, StringTable.GetString864(), party.LegalRegistrationIdentifier.Value) : null),
            supplier ? new XElement(Cac + StringTable.GetString865(), Simple(Cbc, StringTable.CachedString407(), party.ContactName.Value), Simple(Cbc, StringTable.GetString866(), party.Phone.Value), Simple(Cbc, StringTable.GetString867(), party.Email.Value)) : null));
    }

    /// <summary>
    /// Street is optional, while city, postal code and country are always read; the delivery
    /// address in `CreateDocument` follows the same layout.
    /// </summary>
    private static XElement PostalAddressXml(PostalAddress address) =>
        new(Cac + StringTable.GetString868(),
            address.Street.HasValue ? Simple(Cbc, StringTable.GetString847(), address.Street.Value) : null,
            Simple(Cbc, StringTable.GetString848(), address.City.Value),
            Simple(Cbc, StringTable.GetString849(), address.PostalCode.Value),
            new XElement(Cac + StringTable.GetString850(), Simple(Cbc, StringTable.GetString851(), address.CountryCode.Value)));

    /// <summary>
    /// The nested scheme element receives `categoryCode` as its id, so the same builder serves both
    /// VAT ids and tax numbers.
    /// </summary>
    private static XElement TaxSchemeXml(string id, string categoryCode) =>
        new(Cac + StringTable.GetString869(), Simple(Cbc, StringTable.GetString864(), id), new XElement(Cac + StringTable.GetString870(), Simple(Cbc, StringTable.GetString827(), categoryCode)));

    /// <summary>
    /// The means code comes from `InvoicePaymentValidator.ResolveMeans`. One specific code selects
    /// the mandate branch; every other code gets a payee account built from IBAN, optional account
    /// name and optional BIC. The payment reference is optional in both branches.
    /// </summary>
    private static XElement PaymentXml(Invoice invoice)
    {
        var details = invoice.Payment;
        var paymentMeans = InvoicePaymentValidator.ResolveMeans(details);
        var xml = new XElement(Cac + StringTable.GetString871(), Simple(Cbc, StringTable.GetString872(), paymentMeans), details.PaymentReference.HasValue ? Simple(Cbc, StringTable.GetString873(), details.PaymentReference.Value) : null);
        if (paymentMeans == StringTable.GetString874())
        {
            // Uses null-forgiving access, so `MandateReference` and `DebtorIban` must both be set
            // whenever `ResolveMeans` returns this code.
            xml.Add(new XElement(Cac + StringTable.GetString875(), Simple(Cbc, StringTable.GetString827(), details.MandateReference!.Value),
                new XElement(Cac + StringTable.GetString876(), Simple(Cbc, StringTable.GetString827(), details.DebtorIban!.Value))));
        }
        else
        {
            var account = new XElement(Cac + StringTable.GetString877(), Simple(Cbc, StringTable.GetString827(), details.Iban.Value), details.AccountName.HasValue ? Simple(Cbc, StringTable.CachedString407(), details.AccountName.Value) : null, details.Bic.HasValue ? new XElement(Cac + StringTable.GetString878(), Simple(Cbc, StringTable.GetString827(), details.Bic.Value)) : null);
            xml.Add(account);
        }
        return xml;
    }
    /// <summary>
    /// Returns null so that no terms element is written when the final text is empty. For a credit
    /// note with terms "T" and a due date, the text is "T", a separator, a fixed prefix and the
    /// formatted date. Without terms it is the prefix and the date alone. An invoice without terms
    /// yields null.
    /// </summary>
    private static XElement? PaymentTermsXml(Invoice invoice, bool isCreditNote)
    {
        var terms = invoice.Payment.PaymentTerms.HasValue ? invoice.Payment.PaymentTerms.Value : string.Empty;
        if (isCreditNote && invoice.Payment.DueDate.HasValue) terms = (terms.Length > 0 ? terms + StringTable.GetString879() : string.Empty) + StringTable.GetString880() + invoice.Payment.DueDate.Value.ToString(StringTable.GetString322(), CultureInfo.InvariantCulture);
        return terms.Length == 0 ? null : new XElement(Cac + StringTable.CachedString567(), Simple(Cbc, StringTable.CachedString582(), terms));
    }
    /// <summary>
    /// Writes one subtotal per breakdown entry. The rate is always written here. The exemption code
    /// and reason are written only when they are not blank. The scheme id is the same string used
    /// for VAT ids in `ParticipantXml`.
    /// </summary>
    private static XElement TaxTotalXml(string currency, decimal taxAmount, IReadOnlyList<TaxBreakdown> breakdown) => new(Cac + StringTable.GetString881(), Money(StringTable.CachedString537(), taxAmount, currency), breakdown.Select(x => new XElement(Cac + StringTable.GetString975(), Money(StringTable.GetString976(), x.TaxableAmount, currency), Money(StringTable.CachedString537(), x.TaxAmount, currency), new XElement(Cac + StringTable.GetString889(), Simple(Cbc, StringTable.GetString827(), x.Category), Simple(Cbc, StringTable.GetString890(), Number(x.Rate)), string.IsNullOrWhiteSpace(x.ExemptionReasonCode) ? null : Simple(Cbc, StringTable.CachedString561(), x.ExemptionReasonCode), string.IsNullOrWhiteSpace(x.ExemptionReason) ? null : Simple(Cbc, StringTable.CachedString560(), x.ExemptionReason), new XElement(Cac + StringTable.GetString870(), Simple(Cbc, StringTable.GetString827(), StringTable.GetString860()))))));
    /// <summary>
    /// Builds a document-level allowance or charge. The indicator follows `IsCharge`. Reason code,
    /// reason, percentage and base amount are optional, the amount is required, and the tax
    /// category carries the rate only when one is set.
    /// </summary>
    private static XElement AdjustmentXml(InvoiceAdjustment adjustment, string currency) => new(Cac + StringTable.GetString882(), Simple(Cbc, StringTable.GetString883(), adjustment.IsCharge ? StringTable.GetString885() : StringTable.GetString884()), adjustment.ReasonCode.HasValue ? Simple(Cbc, StringTable.GetString886(), adjustment.ReasonCode.Value) : null, adjustment.Reason.HasValue ? Simple(Cbc, StringTable.GetString887(), adjustment.Reason.Value) : null, adjustment.Percentage.HasValue ? Simple(Cbc, StringTable.GetString888(), Number(adjustment.Percentage.Value)) : null, Money(StringTable.CachedString555(), adjustment.Amount.Value, currency), adjustment.BaseAmount.HasValue ? Money(StringTable.CachedString558(), adjustment.BaseAmount.Value, currency) : null, new XElement(Cac + StringTable.GetString889(), Simple(Cbc, StringTable.GetString827(), adjustment.VatCategory.Value), adjustment.VatRate.HasValue ? Simple(Cbc, StringTable.GetString890(), Number(adjustment.VatRate.Value)) : null, new XElement(Cac + StringTable.GetString870(), Simple(Cbc, StringTable.GetString827(), StringTable.GetString860()))));
    /// <summary>
    /// Line net, tax-exclusive, tax-inclusive and payable amounts are always written; allowance,
    /// charge, prepaid and rounding appear only when set. Every value is copied from
    /// `invoice.Totals` unchanged.
    /// </summary>
    private static XElement MonetaryTotalXml(Invoice invoice, string currency) => new(Cac + StringTable.GetString891(), Money(StringTable.GetString892(), invoice.Totals.LineNetAmount.Value, currency), Money(StringTable.CachedString633(), invoice.Totals.TaxExclusiveAmount.Value, currency), Money(StringTable.CachedString634(), invoice.Totals.TaxInclusiveAmount.Value, currency), invoice.Totals.AllowanceTotal.HasValue ? Money(StringTable.GetString893(), invoice.Totals.AllowanceTotal.Value, currency) : null, invoice.Totals.ChargeTotal.HasValue ? Money(StringTable.GetString894(), invoice.Totals.ChargeTotal.Value, currency) : null, invoice.Totals.PrepaidAmount.HasValue ? Money(StringTable.CachedString539(), invoice.Totals.PrepaidAmount.Value, currency) : null, invoice.Totals.RoundingAmount.HasValue ? Money(StringTable.GetString895(), invoice.Totals.RoundingAmount.Value, currency) : null, Money(StringTable.CachedString541(), invoice.Totals.PayableAmount.Value, currency));
    /// <summary>
    /// Credit notes use different line and quantity element names. A discount or charge is emitted
    /// only when present and greater than zero; zero or negative values are skipped, and the
    /// matching reason is then read with null-forgiving access. The VAT rate is left out when the
    /// line's category equals one specific table value. The base quantity reuses the line's unit
    /// code.
    /// </summary>
    private static XElement LineXml(InvoiceLine line, string currency, bool isCreditNote) => new(Cac + (isCreditNote ? StringTable.GetString897() : StringTable.GetString896()), Simple(Cbc, StringTable.GetString827(), line.Id), new XElement(Cbc + (isCreditNote ? StringTable.GetString899() : StringTable.GetString898()), new XAttribute(StringTable.GetString294(), line.UnitCode.Value), Number(line.Quantity.Value)), Money(StringTable.GetString892(), line.NetAmount.Value, currency), line.Discount.HasValue && line.Discount.Value > 0 ? LineAllowanceChargeXml(false, line.Discount.Value, line.DiscountReason!.Value, currency) : null, line.Charge.HasValue && line.Charge.Value > 0 ? LineAllowanceChargeXml(true, line.Charge.Value, line.ChargeReason!.Value, currency) : null, new XElement(Cac + StringTable.GetString900(), Simple(Cbc, StringTable.CachedString407(), line.Description.Value), new XElement(Cac + StringTable.GetString901(), Simple(Cbc, StringTable.GetString827(), line.VatCategory.Value), line.VatCategory.Value == StringTable.CachedString410() ? null : Simple(Cbc, StringTable.GetString890(), Number(line.VatRate.Value)), new XElement(Cac + StringTable.GetString870(), Simple(Cbc, StringTable.GetString827(), StringTable.GetString860())))), new XElement(Cac + StringTable.GetString902(), new XElement(Cbc + StringTable.GetString903(), new XAttribute(StringTable.GetString310(), currency), Number(line.UnitPrice.Value)), line.PriceBaseQuantity.HasValue ? new XElement(Cbc + StringTable.GetString904(), new XAttribute(StringTable.GetString294(), line.UnitCode.Value), Number(line.PriceBaseQuantity.Value)) : null));

    /// <summary>
    /// Unlike `AdjustmentXml`, line allowances and charges carry only indicator, reason and amount,
    /// with no reason code, percentage or tax category.
    /// </summary>
    private static XElement LineAllowanceChargeXml(bool isCharge, decimal amount, string reason, string currency) => new(Cac + StringTable.GetString882(), Simple(Cbc, StringTable.GetString883(), isCharge ? StringTable.GetString885() : StringTable.GetString884()), Simple(Cbc, StringTable.GetString887(), reason), Money(StringTable.CachedString555(), amount, currency));
    /// <summary>
    /// Every monetary element carries the currency attribute and formats its value through
    /// `Amount`.
    /// </summary>
    private static XElement Money(string elementName, decimal amount, string currency) => new(Cbc + elementName, new XAttribute(StringTable.GetString310(), currency), Amount(amount));
    /// <summary>
    /// An empty value still produces the element, with empty content.
    /// </summary>
    private static XElement Simple(XNamespace ns, string elementName, string value) => new(ns + elementName, value);
    /// <summary>Serialisiert das XML als UTF-8 ohne BOM, eingerückt und mit XML-Deklaration.</summary>
    private static ReadOnlyMemory<byte> SerializeWithBom(XDocument document)
    {
        using var stream = new MemoryStream();
        // The writer is disposed in this inner block before `ToArray`, so its buffered output is
        // flushed into the stream; reading the stream while the writer is still open could return
        // truncated XML.
        using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, OmitXmlDeclaration = false }))
        { document.Save(writer); }
        // `ToArray` returns just the written bytes, which convert implicitly to
        // `ReadOnlyMemory<byte>`.
        return stream.ToArray();
    }
    /// <summary>
    /// Money amounts and plain numbers use separate format strings. The invariant culture keeps the
    /// decimal separator fixed whatever the thread culture is.
    /// </summary>
    private static string Amount(decimal value) => value.ToString(StringTable.GetString905(), CultureInfo.InvariantCulture);
    private static string Number(decimal value) => value.ToString(StringTable.GetString906(), CultureInfo.InvariantCulture);
    /// <summary>
    /// Replaces every character that the current platform disallows in file names with '_'. If the
    /// result is empty or whitespace, a fixed fallback name is returned; otherwise it is trimmed.
    /// For example, "A/B " becomes "A_B".
    /// </summary>
    private static string Sanitize(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sanitized = new string(value.Select(c => invalid.AsSpan().Contains(c) ? '_' : c).ToArray());
        return string.IsNullOrWhiteSpace(sanitized) ? StringTable.GetString326() : sanitized.Trim();
    }
}

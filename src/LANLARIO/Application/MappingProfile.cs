/*
 * Maps a fixed catalogue of dotted field paths with Swedish labels onto invoice data, and reads,
 * rewrites or clears the detected fields those paths reach. The catalogue is built once into a
 * static list. Reads and writes go through Get, which checks the path against that list and then
 * walks public properties by reflection, starting at an invoice line for "Line." paths and at the
 * invoice otherwise. Writes copy each record along the path with a with expression and return a
 * new invoice, leaving the given one unchanged. User text is parsed by field type and path into a
 * human-attested field, with ReviewNumberParser handling decimals, and Comparable reuses that
 * parsing to normalize values for comparison.
 */
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Pairs a dotted property path with its label; ToString returns only the label, so anything that
/// renders the record as text shows the label.
/// </summary>
public sealed record MappingProfileField(string Path, string Label)
{
    public override string ToString() => Label;
}

public static class MappingProfileFields
{
    /// <summary>
    /// Source is a static readonly field filled by Create during type initialization, so this list
    /// is built once and shared by every caller.
    /// </summary>
    public static IReadOnlyList<MappingProfileField> All => Source;

    private static IReadOnlyList<MappingProfileField> Create()
    {
        var fields = new List<MappingProfileField>();
        // Each path is the prefix plus the key, so the key "Invoice.number" yields the path
        // "Invoice.Invoice.number"; entries keep the order given and labels may repeat.
        Add("Invoice.",
            "Number=Faktura;Invoice.number=Fakturanr;InvoiceTypeCode=TypeCode;Invoice.invoiceTypeCode=Fakturatyp;InvoiceDate=Datum;Invoice.issueDate=Fakturadatum;DueDate=Förfallodatum;Invoice.dueDate=Förfallodatum;InvoicePeriod=Period;Invoice.invoicePeriod=Levereransperiod;Currency=Valuta;Invoice.currency=Valuta", ref fields);
        // Seller and buyer share one template with the label spliced into keys and label text;
        // their paths start at the party name and carry no "Invoice." prefix.
        foreach (var path in new[] { nameof(LANLARIO.Domain.Invoice.Seller), nameof(LANLARIO.Domain.Invoice.Buyer) })
        {
            var label = path == nameof(LANLARIO.Domain.Invoice.Seller) ? "Säljare" : "Köpare";
            var prefix = path + ".";
            var partyMap =
                $"EndpointId={label}-ID;{label}-ID=Organisationsnummer;{label}-VAT=Momsnr;Name={label};Party.name={label};LegalName=Rättsligt namn;Party.legalName=Rättsligt namn;Phone=Telefon;Party.phone={label} telefon;Email=E-post;Party.email={label} e-post;Address1=Gatuadress;Address.line1=Gatuadress;Address2=Adressrad 2;Address.line2=Adressrad 2;PostalCode=Postnr;Address.postalCode=Postnummer;City=Ort;Address.city=Ort;CountryCode=Landkod;Address.countryCode={label} landkod";
            Add(prefix, partyMap, ref fields);
        }

        Add("Invoice.PaymentInformation.", "BeneficiaryTaxId=Bankgiro eller PlusGiro;paymentMeans=Betalningssätt;remittanceInformation=Meddelande", ref fields);
        Add("Invoice.References.", "BuyerReference=Köparens referens;Invoice.references.buyerReference=Köparens referens;OrderNumber=Beställningsnr;Invoice.references.orderNumber=Beställningsnr;ContractDocumentReference=Avtal;Invoice.references.contractDocumentReference=Avtalsreferens;DespatchDocumentReference=Följesedel;Invoice.references.despatchDocumentReference=Följesedel;AccountingCost=Kontering;Invoice.references.accountingCost=Kontering", ref fields);
        Add("Invoice.Totals.", "NetAmount=Netto;Invoice.totals.netAmount=Nettobelopp;NetAmount.Value=Nettobelopp;Invoice.totals.netAmount.value=Nettobelopp;VatAmount=Moms;Invoice.totals.vatAmount=Momsbelopp;VatAmount.Value=Momsbelopp;Invoice.totals.vatAmount.value=Momsbelopp;GrossAmount=Att betala;Invoice.totals.grossAmount=Totalbelopp;GrossAmount.Value=Att betala;Invoice.totals.grossAmount.value=Totalbelopp", ref fields);
        Add("Line.", "Description=Rad 1 text;Line.description=Rad 1 text;ItemNumber=1 Artikelnr;Line.itemNumber=Rad 1 artikelnr;Quantity=2 Antal;Line.quantity=Rad 1 antal;Unit=3 Enhet;Line.unit=Rad 1 enhet;UnitNet=4 E-pris;Line.unitNet=Rad 1 enhetspris;Net=5 Belopp;Line.net=Rad 1 belopp;VatRate=6 Moms;Line.vatRate=Rad 1 momssats;Vat=Rad 1 moms;Line.vat=Rad 1 moms;AccountingCost=Kontering;Line.accountingCost=Rad 1 kontering", ref fields);
        return fields;
    }

    /// <summary>
    /// Returns null for a path not registered by exact ordinal match, for a property name that does
    /// not exist, or for a null value anywhere on the walk. For "Line." paths a negative or
    /// past-the-end index makes the walk start from the invoice itself.
    /// </summary>
    public static object? Get(Invoice invoice, string path, int line = 0)
    {
        if (!All.Any(field => field.Path == path)) return null;
        var item = path.StartsWith("Line.", StringComparison.Ordinal) ? (object?)invoice.Lines.ElementAtOrDefault(line) ?? invoice : invoice;
        foreach (var component in Components(path))
        {
            var next = item?.GetType().GetProperty(component, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase)?.GetValue(item);
            if (next is null) return null;
            item = next;
        }
        return item;
    }

    /// <summary>
    /// A field counts as protected when the user confirmed it or its status is ConfirmedByHuman;
    /// null and anything other than a string, date or decimal detected field also count as
    /// protected.
    /// </summary>
    public static bool IsProtected(object? field) => field switch
    {
        DetectedField<string> f => f.UserConfirmed || f.Status == FieldStatus.ConfirmedByHuman,
        DetectedField<DateOnly> f => f.UserConfirmed || f.Status == FieldStatus.ConfirmedByHuman,
        DetectedField<decimal> f => f.UserConfirmed || f.Status == FieldStatus.ConfirmedByHuman,
        _ => true
    };
    /// <summary>
    /// Dates print as yyyy-MM-dd and decimals in Swedish culture, so 1234.50m becomes "1234,50",
    /// keeping its scale and without grouping; an empty or unsupported field gives an empty string.
    /// </summary>
    public static string Display(object? field) => field switch
    {
        DetectedField<string> f when f.HasValue => f.Value!,
        DetectedField<DateOnly> f when f.HasValue => f.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        DetectedField<decimal> f when f.HasValue => f.Value.ToString(CultureInfo.GetCultureInfo("sv-SE")),
        _ => string.Empty
    };

    /// <summary>
    /// An unregistered path, a target that is not a detected field, or text the field cannot take
    /// all make Replacement return null, which surfaces here as an ArgumentException.
    /// </summary>
    public static Invoice Set(Invoice invoice, string path, string sourceValue, EvidenceReference evidence, int line = 0, bool confirmed = false)
    {
        var replacement = Replacement(Get(invoice, path, line), path, sourceValue, evidence, confirmed) ?? throw new ArgumentException("Fältet kan inte ändras.");
        return Replace(invoice, path, replacement, line);
    }

    public static Invoice Clear(Invoice invoice, string path, int line = 0)
    {
        // Drops the value but keeps the business term id by substituting a missing field of the
        // same type; a null or unsupported target throws.
        object replacement = Get(invoice, path, line) switch
        {
            DetectedField<string> f => Detected.Missing<string>(f.BusinessTermId),
            DetectedField<DateOnly> f => Detected.Missing<DateOnly>(f.BusinessTermId),
            DetectedField<decimal> f => Detected.Missing<decimal>(f.BusinessTermId),
            _ => throw new ArgumentException("Fältet kan inte rensas.")
        };
        return Replace(invoice, path, replacement, line);
    }

    private static Invoice Replace(Invoice invoice, string path, object replacement, int line)
    {
        if (path.StartsWith("Line.", StringComparison.Ordinal))
        {
            // Lines are copied into a new array so the original invoice's collection is not
            // altered; unlike Get, an out-of-range index throws here instead of falling back to
            // the invoice.
            var lines = invoice.Lines.ToArray();
            if (line < 0 || line >= lines.Length) throw new ArgumentException("Raden kan inte ändras.");
            lines[line] = (InvoiceLine)Set(lines[line], Components(path), replacement);
            return invoice with { Lines = lines };
        }
        return (Invoice)Set(invoice, Components(path), replacement);
    }

    /// <summary>
    /// Property names below the object a path starts from: "Line." paths start at the invoice line
    /// and "Invoice." paths at the invoice itself, so the prefix is dropped. Names match in any
    /// letter case, so "Seller.Address.postalCode" reaches Seller.Address.PostalCode.
    /// </summary>
    private static string[] Components(string path) =>
        (path.StartsWith("Line.", StringComparison.Ordinal) ? path[5..] : path.StartsWith("Invoice.", StringComparison.Ordinal) ? path[8..] : path).Split('.');

    /// <summary>
    /// Decimals become two fixed places with a dot, so 1234.5 gives "1234.50". Other values are
    /// displayed, then parsed again through Set and displayed again, so they pass through the same
    /// normalization as user input.
    /// </summary>
    public static string Comparable(Invoice invoice, string path, int line = 0)
    {
        var field = Get(invoice, path, line);
        if (field is DetectedField<decimal> { HasValue: true } number) return number.Value.ToString("0.00", CultureInfo.InvariantCulture);
        var display = Display(field);
        if (display.Length == 0) return display;
        // If the value is rejected on the way back in, the ArgumentException is caught and the
        // plain display text is returned; the derived evidence lives only on the temporary copy.
        try { return Display(Get(Set(invoice, path, display, new EvidenceReference(0, default, display, EvidenceType.Derived), line), path, line)); }
        catch (ArgumentException) { return display; }
    }

    private static object Set(object value, string[] components, object replacement)
    {
        // Copying each record before setting a property keeps the caller's objects untouched; a
        // null child or a type outside this list reaches the default arm and throws
        // ArgumentException, which Comparable catches.
        object node = value switch
        {
            Invoice invoice => invoice with { },
            InvoiceHeader header => header with { },
            Party party => party with { },
            PostalAddress address => address with { },
            PaymentInformation payment => payment with { },
            InvoiceReferences references => references with { },
            MonetaryTotals totals => totals with { },
            InvoiceLine invoiceLine => invoiceLine with { },
            _ => throw new ArgumentException("Fältet kan inte rensas.")
        };
        var property = node.GetType().GetProperty(components[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase)!;
        // Recurses one level per component, so the deepest record receives the replacement and
        // each parent on the way back up receives its newly copied child.
        property.SetValue(node, components.Length == 1 ? replacement : Set(property.GetValue(node)!, components[1..], replacement));
        return node;
    }

    /// <summary>
    /// Returns null for blank input or input the target cannot take. Confirmed input is stored as
    /// ConfirmedByHuman with confidence 1, otherwise as HumanCorrected with 0.85; the trimmed raw
    /// text, the evidence and the original business term id are carried into the new field.
    /// </summary>
    private static object? Replacement(object? original, string path, string sourceValue, EvidenceReference evidence, bool confirmed)
    {
        var text = sourceValue.Trim();
        if (text.Length == 0) return null;
        var status = confirmed ? FieldStatus.ConfirmedByHuman : FieldStatus.HumanCorrected;
        var confidence = confirmed ? 1 : .85;
        if (original is DetectedField<DateOnly> date)
        {
            // The formats are parsed with the invariant culture, so written month names must be
            // English; a compact eight-digit form and a day/month form with a space before the
            // year are also accepted.
            if (!DateOnly.TryParseExact(text, ["yyyy-MM-dd", "yyyyMMdd", "d MMMM yyyy", "d MMM yyyy", "dd/M yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)) return null;
            return new DetectedField<DateOnly>(value, confidence, status, DetectionMethod.HumanAttestation, text, [evidence], confirmed, date.BusinessTermId);
        }
        if (original is DetectedField<decimal> number)
        {
            // "SEK" is removed only in upper case, "kr" in any case, and ":-" as written, so
            // "1.234,50 kr" becomes "1.234,50" and parses to 1234.50, while "125:-" gives 125.
            if (!ReviewNumberParser.TryParse(text.Replace("SEK", string.Empty).Replace("kr", string.Empty, StringComparison.OrdinalIgnoreCase).Replace(":-", string.Empty).Trim(), out var value)) return null;
            return new DetectedField<decimal>(value, confidence, status, DetectionMethod.HumanAttestation, text, [evidence], confirmed, number.BusinessTermId);
        }
        if (original is not DetectedField<string> textField) return null;
        var normalized = text;
        if (path.EndsWith(".bankgiro", StringComparison.Ordinal) || path.EndsWith(".plusgiro", StringComparison.Ordinal))
            normalized = Regex.Replace(text, "[^0-9]", string.Empty).ToUpperInvariant();
        // Country codes are uppercased and a few country names are mapped first, so "Sweden"
        // becomes "SE"; the result must then be exactly two letters, or three for the currency.
        if (path.EndsWith(".countryCode", StringComparison.Ordinal) || path == "Invoice.currency")
        {
            normalized = text.ToUpperInvariant();
            if (path.EndsWith(".countryCode", StringComparison.Ordinal))
                normalized = normalized switch { "SVERIGE" or "SWEDEN" => "SE", "USA" or "US.A" => "US", "STORBRITANNIEN" => "GB", _ => normalized };
            if (!Regex.IsMatch(normalized, path == "Invoice.currency" ? "^[A-Z]{3}$" : "^[A-Z]{2}$")) return null;
        }
        if (path == "PaymentInformation.paymentMeans")
        {
            var key = text.Trim().ToLowerInvariant();
            normalized = key switch { "30" or "credit transfer" or "kreditering" or "sepa credit transfer" => "CreditTransfer", "49" or "direct debit" or "autogiro" => "DirectDebit", "55" => "ElectronicInvoice", _ => text.ToUpperInvariant() };
        }
        // Units are uppercased before the lookup in Codes, so "kgm" is accepted and stored as
        // "KGM".
        if (path == "Line.unit")
        {
            normalized = text.ToUpperInvariant();
            if (System.Array.IndexOf(Codes, normalized) < 0) return null;
        }
        return new DetectedField<string>(normalized, confidence, status, DetectionMethod.HumanAttestation, text, [evidence], confirmed, textField.BusinessTermId);
    }

    private static readonly IReadOnlyList<MappingProfileField> Source = Create();

    /// <summary>
    /// Each entry needs an '=': the part before it is appended to the prefix as the path and the
    /// part after it becomes the label; an entry without '=' throws, and text after a second '=' is
    /// ignored.
    /// </summary>
    private static void Add(string prefix, string pairs, ref List<MappingProfileField> fields)
    {
        foreach (var pair in pairs.Split(';'))
        {
            var parts = pair.Split('=');
            fields.Add(new MappingProfileField(prefix + parts[0], parts[1]));
        }
    }
    /// <summary>
    /// The only unit values Replacement accepts, compared after upper-casing.
    /// </summary>
    private static string[] Codes { get; } = ["BX", "CMT", "DAY", "HUR", "KGM", "KMT", "MON"];
}

public static partial class ReviewNumberParser
{
    /// <summary>
    /// value is zero whenever false is returned. Text containing a comma is read as Swedish, where
    /// dots may only group digits in threes before the comma, so "1.234,5" becomes 1234.5 while
    /// "12.34,5" is rejected. Text without a comma must be a plain dot decimal.
    /// </summary>
    public static bool TryParse(string? text, out decimal value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        var source = text.Trim();
        if (source.Contains(','))
        {
            if (!SeDecimal().IsMatch(source)) return false;
            source = source.Replace(".", string.Empty, StringComparison.Ordinal).Replace(',', '.');
        }
        else
        {
            if (!PlainDecimal().IsMatch(source)) return false;
            var dot = source.IndexOf('.');
            // Reject an amount copied from a Swedish grouped invoice rather than
            // treating its thousands separator as the decimal point.
            if (dot > 0 && source.Length - dot - 1 == 3) return false;
        }
        // Only a leading sign and a decimal point are allowed here, and a number too large for
        // decimal makes the parse fail.
        return decimal.TryParse(source, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
    }
    /// <summary>
    /// An optional sign comes first. Then either plain digits or a group of one to three digits
    /// followed by dot-separated groups of three, and finally a comma with at least one digit.
    /// </summary>
    [GeneratedRegex("^[+-]?(?:[0-9]+|[0-9]{1,3}(?:\\.[0-9]{3})+),[0-9]+$")]
    private static partial Regex SeDecimal();
    [GeneratedRegex("^[+-]?[0-9]+(?:\\.[0-9]+)?$")]
    private static partial Regex PlainDecimal();
}

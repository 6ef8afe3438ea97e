/*
 * Rule-based extraction of invoice parties, payment details and reference numbers from
 * German-language invoice text, driven by a set of source-generated regular expressions. Labeled
 * parties are found by a seller or buyer heading followed by up to six address lines. Unlabeled
 * parties are found as exactly two name/street/postcode blocks above the invoice number. The
 * payment and reference extractors run their patterns through the shared detection helpers. Where
 * a field has no pattern or no match, they fall back to alternative patterns or to
 * `Detected.Missing` placeholders, and the `CreateEmpty*` factories build all-missing records of
 * the same shapes.
 */
using System.Text.RegularExpressions;
using App.Strings;
using InvoiceParsing;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Extraction;

public sealed partial class RuleBasedInvoiceExtractor : IInvoiceExtractor
{
    /// <summary>
    /// Only the first line matching the label pattern is used; if its block yields no name, the
    /// method returns null without trying later labels.
    /// </summary>
    private static CandidateRow? ExtractLabeledParty(string line, bool isSeller)
    {
        // `StringSplitOptions.None` keeps blank entries, so both the name lookup and the address
        // scan below skip whitespace-only lines.
        var lines = line.Split(new[] { Environment.NewLine, "\n", "\r" }, StringSplitOptions.None).Select(candidateLine => candidateLine.Trim()).ToArray();
        var regex = isSeller ? SellerLabelPattern() : BuyerLabelPattern();
        for (var i = 0; i < lines.Length; i++)
        {
            var match = regex.Match(lines[i]);
            if (!match.Success || !HasLabelMatch(lines[i], regex)) continue;
            var nameCandidate = match.Groups["name"].Value.Trim();
            var nameIndex = i + 1;
            var name = nameCandidate;
            // A label standing alone, as in "Rechnung an:", leaves the name group empty, so the
            // next non-blank line becomes the name and the address scan starts after it.
            if (string.IsNullOrWhiteSpace(name))
            {
                while (nameIndex < lines.Length && string.IsNullOrWhiteSpace(lines[nameIndex])) nameIndex += 1;
                if (nameIndex < lines.Length) { name = lines[nameIndex]; nameIndex += 1; }
            }

            string? street = null, postal = null, city = null, country = null;
            // Scans at most six lines after the name. Each component is taken from its first match
            // only, and a street match is checked before the postal/city pattern.
            for (var j = nameIndex; j < Math.Min(lines.Length, nameIndex + 6); j++)
            {
                var currentLine = lines[j];
                if (string.IsNullOrWhiteSpace(currentLine)) continue;
                // Another seller or buyer heading ends this block, so the next party's address is
                // not absorbed into this one.
                if (SellerLabelPattern().IsMatch(currentLine) || BuyerLabelPattern().IsMatch(currentLine)) break;
                var streetMatch = StreetOrPostBoxPattern().Match(currentLine);
                if (street is null && streetMatch.Success)
                {
                    street = streetMatch.Groups["value"].Value.Trim();
                }
                else
                {
                    var cityMatch = PostalCityPattern().Match(currentLine);
                    if (postal is null && cityMatch.Success)
                    {
                        postal = cityMatch.Groups["postal"].Value.Trim();
                        city = cityMatch.Groups["city"].Value.Trim();
                        // A "D-" or "DE " prefix on the postcode line sets the country directly,
                        // e.g. "D-10115 Berlin" gives postal 10115, city Berlin, country DE.
                        if (cityMatch.Groups["country"].Success) country = "DE";
                    }
                    else if (country is null)
                    {
                        // Any other line is tried as a country while none is known. A null result
                        // leaves country unset, so later lines may still supply it.
                        country = NormalizeCountryCode(currentLine);
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(name)) return null;
            return new CandidateRow(name, street, postal, city, country);
        }

        return null;
    }

    private static CandidateRow? ExtractUnlabeledParty(string line, bool isSeller)
    {
        var lines = line.Split(new[] { Environment.NewLine, "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries).Select(candidateLine => candidateLine.Trim()).ToArray();
        var results = new List<CandidateRow>();
        // Starts at 1 and stops one short of the end, because each candidate needs a name line
        // before the street line and a postcode line after it.
        for (var i = 1; i + 1 < lines.Length; i++)
        {
            // Scanning halts at the first invoice-number line, so only address blocks in the
            // header area are counted.
            if (InvoiceNumberPattern().IsMatch(lines[i]) || InvoiceNumberLinePattern().IsMatch(lines[i])) break;
            var street = StreetOrPostBoxPattern().Match(lines[i]);
            var postcode = PostalCityPattern().Match(lines[i + 1]);
            if (!street.Success || !postcode.Success) continue;
            var name = lines[i - 1];
            // Rejects name lines that look like labels or data, meaning lines with a colon, any
            // digit, or fewer than three characters.
            if (name.Contains(':') || name.Any(char.IsDigit) || name.Length < 3) continue;
            // Country comes from a DE/D postcode prefix; otherwise the line after the postcode is
            // normalized, if one exists.
            var cityCountry = postcode.Groups["country"].Success ? "DE" : (i + 2 < lines.Length ? NormalizeCountryCode(lines[i + 2]) : null);
            results.Add(new CandidateRow(name, street.Groups["value"].Value, postcode.Groups["postal"].Value, postcode.Groups["city"].Value, cityCountry));
        }

        // Requires exactly two address blocks above the invoice number: the first is taken when
        // isSeller is true, the second otherwise. Zero, one, or three or more blocks give null.
        return results.Count == 2 ? results[isSeller ? 0 : 1] : null;
    }

    private static string? NormalizeCountryCode(string value)
    {
        var normalized = value.Trim();
        // "de", "D" and "germany" all give "DE". Any other two-letter word is upper-cased, e.g.
        // "at" gives "AT", and everything else, like "Berlin", gives null.
        if (normalized.Equals("DE", StringComparison.OrdinalIgnoreCase) || normalized.Equals("D", StringComparison.OrdinalIgnoreCase) || normalized.Equals("Germany", StringComparison.OrdinalIgnoreCase)) return "DE";
        return normalized.Length == 2 && normalized.All(char.IsLetter) ? normalized.ToUpperInvariant() : null;
    }

    /// <summary>
    /// The third field is always missing, because no pattern exists for it here. Positional order
    /// must match the `PaymentInformation` constructor, as in `CreateEmptyPaymentInformation`.
    /// </summary>
    private static PaymentInformation ExtractPaymentInformation(DocumentAnalysis analysis, string text) => new(
        DetectStringField(analysis, text, IbanPattern(), "payment.iban.label"),
        DetectStringField(analysis, text, BicPattern(), "payment.bic.label"),
        Detected.Missing<string>(null),
        DetectDateField(analysis, text, DueDatePattern(), "payment.dueDate.label"),
        DetectStringField(analysis, text, PaymentTermsPattern(), "SellerPay_deadline"),
        DetectStringField(analysis, text, PaymentPurposePattern(), "MessageToReceiver"));

    private static InvoiceReferences ExtractInvoiceReferences(DocumentAnalysis analysis, string text)
    {
        var localBuyerReference = DetectStringField(analysis, text, BuyerReferencePattern(), StringTable.GetText241());
        var leitwegId = DetectStringField(analysis, text, LeitwegIdPattern(), StringTable.GetText241());
        var localOrderNumber = DetectStringField(analysis, text, new Regex(StringTable.GetText242(), RegexOptions.IgnoreCase), StringTable.GetText243());

        // The buyer reference falls back to the Leitweg-ID when no explicit buyer reference is
        // found. The order number falls back to the layout-aware search in
        // `ExtractReferenceFallback`.
        return new(
            localBuyerReference.HasValue ? localBuyerReference : leitwegId,
            leitwegId,
            localOrderNumber.HasValue ? localOrderNumber : ExtractReferenceFallback(analysis, text),
            DetectStringField(analysis, text, ContractNumberPattern(), "ContractNumber"),
            DetectStringField(analysis, text, ProjectNumberPattern(), StringTable.GetText245()),
            Detected.Missing<string>(null)) { ProjectName = DetectStringField(analysis, text, new Regex(StringTable.GetText246(), RegexOptions.IgnoreCase), (string?)null) };
    }

    private static DetectedField<string> ExtractCountry(DocumentAnalysis analysis, string text)
    {
        var match = CountryCodePattern().Match(text);
        if (!match.Success) return Detected.Missing<string>(null);
        // Takes the first label match anywhere in the text at fixed confidence 0.9. The
        // upper-cased code is the value, and the trimmed original text is passed alongside it.
        return CreateDetectedField(analysis, match.Groups["value"].Value.Trim().ToUpperInvariant(), match.Groups["value"].Value.Trim(), 0.9, (string?)null);
    }

    /// <summary>
    /// Each component is an independent `Missing` field, giving a party of the same shape as an
    /// extracted one with no values set.
    /// </summary>
    private static Party CreateEmptyParty() => new(
        Detected.Missing<string>(null),
        new PostalAddress(Detected.Missing<string>(null), Detected.Missing<string>(null), Detected.Missing<string>(null), Detected.Missing<string>(null)),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null));

    private static PaymentInformation CreateEmptyPaymentInformation() => new(
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<DateOnly>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null));

    private static InvoiceReferences CreateEmptyInvoiceReferences() => new(
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null),
        Detected.Missing<string>(null));

    /// <summary>
    /// `name` may be empty when the label ends the line, which is the case `ExtractLabeledParty`
    /// handles by reading the next line.
    /// </summary>
    [GeneratedRegex(@"^(?:Verkäufer|Rechnungssteller|Absender|Lieferant)\s*[:\-]?\s*(?<name>.*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SellerLabelPattern();

    [GeneratedRegex(@"^(?:Käufer|Rechnungsempfänger|Empfänger|Leistungsempfänger|Auftraggeber|Rechnung\s+an)\s*[:\-]?\s*(?<name>.*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BuyerLabelPattern();

    /// <summary>
    /// Matches either a post box such as "Postfach 12 34" or a full line ending in a street suffix
    /// and house number, e.g. "Hauptstraße 12a" or "Am Ring 5-7".
    /// </summary>
    [GeneratedRegex(@"^(?<value>(?:Postfach[ \t\u00A0]*(?:Nr\.?[ \t\u00A0]*)?[:\-]?[ \t\u00A0]*\d(?:[\d \t\u00A0]*\d)?|.+?(?:straße|str\.?|weg|allee|platz|gasse|ring|damm|ufer|chaussee)\s+\d+[A-Z]?(?:[-/]\d+[A-Z]?)?))$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex StreetOrPostBoxPattern();

    /// <summary>
    /// Requires exactly five digits followed by a city that starts with a letter. The optional DE/D
    /// prefix is captured separately as `country`.
    /// </summary>
    [GeneratedRegex(@"^(?:(?<country>DE|D)[ -])?(?<postal>\d{5})[ \t]*(?<city>[\p{L}][^\r\n]*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PostalCityPattern();

    /// <summary>
    /// Unlike `SellerLabelPattern`, a colon or dash is required, and `[ \t]` keeps the value on the
    /// label's own line.
    /// </summary>
    [GeneratedRegex(@"(?m)^[ \t]*(?:Verkäufer|Rechnungssteller|Absender|Lieferant)[ \t]*[:\-][ \t]*(?<value>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SellerLinePattern();

    [GeneratedRegex(@"(?:Verkäuferstraße|Straße Verkäufer)\s*[:\-]\s*(?<value>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SellerStreetPattern();

    [GeneratedRegex(@"(?:Verkäuferort|Ort Verkäufer)\s*[:\-]\s*(?<postal>\d{5})\s+(?<city>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SellerPostalCityPattern();

    [GeneratedRegex(@"(?:USt\.?[- ]?Id\.?[- ]?(?:Nr\.?)?|VAT ID)\s*[:\-]?\s*(?<value>[A-Z]{2}[A-Z0-9]{6,14})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex VatIdPattern();

    /// <summary>
    /// The lookahead requires at least one digit in the value, so a label followed by a plain word
    /// is not taken as a tax number.
    /// </summary>
    [GeneratedRegex(@"\b(?:Steuernummer|Steuer[ .\-]*Nr\.?|St[.\- ]+Nr\.?)\s*[:\-]?\s*(?<value>(?=[A-Z0-9/\-]*[0-9])[A-Z0-9/\-]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex TaxNumberPattern();

    /// <summary>
    /// Here `\s*` after the separator can cross a line break, so a label ending its line takes the
    /// value from the next line.
    /// </summary>
    [GeneratedRegex(@"(?m)^\s*(?:Käufer|Rechnungsempfänger|Empfänger)\s*[:\-]\s*(?<value>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BuyerLinePattern();

    [GeneratedRegex(@"(?m)^\s*(?:Käuferstraße|Straße Käufer)\s*[:\-]\s*(?<value>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BuyerStreetPattern();

    [GeneratedRegex(@"(?m)^\s*(?:Käuferort|Ort Käufer)\s*[:\-]\s*(?<postal>\d{5})\s+(?<city>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BuyerPostalCityPattern();

    /// <summary>
    /// Two letters, two check digits, then 11 to 30 characters, each of which may be preceded by
    /// one space or tab unless a BIC or SWIFT label starts after that space. This accepts grouped
    /// IBANs, and the spaces stay in the value.
    /// </summary>
    [GeneratedRegex(@"(?:IBAN)\s*[:\-]?\s*(?<value>[A-Z]{2}\d{2}(?:(?:[ \t](?!(?:BIC|SWIFT)\b))?[A-Z0-9]){11,30})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex IbanPattern();

    /// <summary>
    /// Accepts 8-character codes, or 11 when a branch suffix follows.
    /// </summary>
    [GeneratedRegex(@"(?:BIC|SWIFT)\s*[:\-]?\s*(?<value>[A-Z0-9]{8}(?:[A-Z0-9]{3})?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BicPattern();

    [GeneratedRegex(@"(?:Fällig(?:keitsdatum)?|Zahlbar bis)\s*[:\-]?\s*(?<value>\d{1,2}\.\d{1,2}\.\d{2,4}|\d{4}-\d{2}-\d{2})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex DueDatePattern();

    /// <summary>
    /// `[ \t]` instead of `\s` keeps the terms on the label's line, whereas `PaymentPurposePattern`
    /// below can continue onto the next line.
    /// </summary>
    [GeneratedRegex(@"(?:Zahlungsbedingungen|Zahlungsziel)[ \t]*[:\-]?[ \t]*(?<value>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PaymentTermsPattern();

    [GeneratedRegex(@"(?:Verwendungszweck|Zahlungsreferenz)\s*[:\-]?\s*(?<value>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PaymentPurposePattern();

    [GeneratedRegex(@"(?:Leitweg-ID|Leitweg ID)\s*[:\-]?\s*(?<value>[A-Z0-9\-]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex LeitwegIdPattern();

    [GeneratedRegex(@"(?:Käuferreferenz|Buyer Reference)\s*[:\-]?\s*(?<value>[^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BuyerReferencePattern();

    private static DetectedField<string> ExtractReferenceFallback(DocumentAnalysis analysis, string text)
    {
        // Three tiers, each run only when the previous one found no values at all. Within a tier,
        // values must contain a digit and are deduplicated case-insensitively. Exactly one
        // distinct value is accepted, and two or more give `Missing` without trying later tiers.
        string[] values = [.. LineExtractor.GroupPageLines(analysis, true).SelectMany(candidate => PurchaseOrderStrictPattern().Matches(candidate.Text)).Select(match => match.Groups["value"].Value.Trim()).Where(value => value.Any(char.IsDigit)).Distinct(StringComparer.OrdinalIgnoreCase)];
        if (values.Length != 0)
        {
            return values.Length == 1 ? CreateDetectedField(analysis, values[0], values[0], 0.9, StringTable.GetText243()) : Detected.Missing<string>(StringTable.GetText243());
        }

        var labelRegex = new Regex(StringTable.GetText247(), RegexOptions.IgnoreCase);
        string[] blockTexts = [.. LineExtractor.EnumerateBlockTexts(analysis, labelRegex, true)];
        if (blockTexts.Length != 0)
        {
            string[] labeled = [.. blockTexts.Where(value => value.Any(char.IsDigit)).Distinct(StringComparer.OrdinalIgnoreCase)];
            // Block-text matches get a lower confidence (0.86) than the pattern-based tiers (0.9).
            return labeled.Length == 1 ? CreateDetectedField(analysis, labeled[0], labeled[0], 0.86, StringTable.GetText243()) : Detected.Missing<string>(StringTable.GetText243());
        }

        string[] colonValues = [.. PurchaseOrderPattern().Matches(text).Select(match => match.Groups["value"].Value.Trim()).Where(value => value.Any(char.IsDigit)).Distinct(StringComparer.OrdinalIgnoreCase)];
        return colonValues.Length == 1 ? CreateDetectedField(analysis, colonValues[0], colonValues[0], 0.9, StringTable.GetText243()) : Detected.Missing<string>(StringTable.GetText243());
    }

    private static bool MatchesInvoiceTextPattern(string line)
    {
        return Regex.IsMatch(line, StringTable.GetText248(), RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// `(?![\p{L}\p{N}])` stops a label matching the start of a longer word, e.g. "PO" inside
    /// "POST". A bare "Bestellung" counts only when ":" or "#" follows.
    /// </summary>
    [GeneratedRegex(@"\b(?:(?:(?:Ihre?\s+)?(?:Auftrags|Bestell)[ \-]?(?:nummer|nr\.?)|Purchase[ \t]+order[ \t]+(?:number|no\.?)|PO(?:[ \-]?(?:number|no\.?))?)|Bestellung(?=[ \t]*[:#]))(?![\p{L}\p{N}])\s*[:#\-]?\s*(?<value>[\p{L}\d][\p{L}\d./_\-]*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PurchaseOrderPattern();

    /// <summary>
    /// Stricter variant with a mandatory ":" or "#", and the value must end at a token boundary.
    /// For example, "PO# A-17/3" gives "A-17/3".
    /// </summary>
    [GeneratedRegex(@"\b(?:(?:(?:Ihre?\s+)?(?:Auftrags|Bestell)[ \-]?(?:nummer|nr\.?)|Purchase[ \t]+order[ \t]+(?:number|no\.?)|PO(?:[ \-]?(?:number|no\.?))?)|Bestellung)[ \t]*[:#][ \t]*(?<value>[\p{L}\d][\p{L}\d./_-]*)(?![\p{L}\d./_:-])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PurchaseOrderStrictPattern();

    /// <summary>
    /// The word guard keeps "Vertrag" from matching inside longer words such as
    /// "Vertragsbedingungen".
    /// </summary>
    [GeneratedRegex(@"\b(?:Vertragsnummer|Vertrag|Contract[ \t]+(?:No\.?|Number))(?![\p{L}\p{N}])\s*[:\-]?\s*(?<value>[A-Z0-9\-\/.]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ContractNumberPattern();

    [GeneratedRegex(@"\b(?:Projekt[ \-]?(?:nummer|nr\.?)|Projekt(?=[ \t]*[:#]))(?![\p{L}\p{N}])\s*[:\-]?\s*(?<value>[A-Z0-9\-\/.]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ProjectNumberPattern();

    [GeneratedRegex(@"(?:Ländercode|Land)\s*[:\-]?\s*(?<value>[A-Z]{2})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex CountryCodePattern();

    /// <summary>
    /// The first value alternative keeps space-separated digit groups together, so "Rechnungsnr. 12
    /// 345 678" yields "12 345 678" rather than "12".
    /// </summary>
    [GeneratedRegex(@"(?:Rechnungs?[ \t]*[-]?[ \t]*(?:nummer|nr\.?)|(?:Handelsrechnung|Rechnung)(?:[ \t]*/[ \t]*Gutschrift)?(?:[ \t]+\(\d{3}\))?[ \t-]*(?:Nr\.?|#)|Facture[ \t]*(?:n[°ºo.]|numéro)|Invoice\s*(?:No\.?|Number))\s*[:\-]?\s*(?<value>\d+(?:[ \t]+\d+)+|[A-Z0-9][A-Z0-9\-\/.]*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex InvoiceNumberPattern();

    /// <summary>
    /// Matches only a line that is nothing but "Rechnung" and one number containing at least one
    /// digit, e.g. "Rechnung: 4711".
    /// </summary>
    [GeneratedRegex(@"(?im)^\s*Rechnung\s*:?\s+(?<value>\d+(?:[ \t]+\d+)+|(?=[A-Z0-9/.-]*[0-9])[A-Z0-9][A-Z0-9/.-]*)\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex InvoiceNumberLinePattern();

    /// <summary>
    /// "Datum" counts only at line start, so "Lieferdatum: 01.02.2024" is not read as the invoice
    /// date. `(?!\d)` prevents a date from being cut short inside a longer digit run.
    /// </summary>
    [GeneratedRegex(@"(?im)(?:\bRechnungs[ \-]?datum|\bInvoice\s*Date|^\s*Datum)\s*[:\-]?\s*(?<value>\d{4}-\d{2}-\d{2}|\d{1,2}[./-]\d{1,2}[./-]\d{4}|\d{1,2}\.\s*[\p{L}]+\s+\d{4}|\d{1,2}\.\d{1,2}\.\d{2})(?!\d)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex InvoiceDatePattern();

    /// <summary>
    /// Thousands separators may be spaces, dots or apostrophes, and exactly two decimals must
    /// follow "," or ".", e.g. "Nettobetrag: EUR 1.234,56" gives "1.234,56".
    /// </summary>
    [GeneratedRegex(@"(?:Rechnungssumme[ \t]+ohne[ \t]+USt\.?|Gesamtbetrag[ \t]+netto|Gesamt[ \t]+netto|Summe[ \t]+netto|Gesamtnetto|Nettobetrag|Netto(?:summe)?)[ \t]*[:\-]?[ \t]*(?:EUR|€)?[ \t]*(?<amount>-?\d[\d .']*[,.]\d{2})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex NetAmountPattern();
}

/*
 * Pulls invoice fields out of an analysed document with regex rules and grouped text lines.
 * ExtractAsync builds two texts, raw page text and grouped lines. It runs the field detectors on
 * normalized forms of these, retrying each missing amount on the page text. It then passes the
 * amounts through row totals, gap filling and a per-line pass in ExtractAmountsFromLines, each
 * step taking the previous result. Each detected value goes through CreateDetectedField, which
 * looks up a page element holding the source text to attach evidence and cap confidence. Parties,
 * payment data, dates, references and line items follow, and InvoicePipeline.Enrich and
 * ApplyInvoiceTotals finish the invoice.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using App.Strings;
using DateParsing;
using InvoiceParsing;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Extraction;

public sealed partial class RuleBasedInvoiceExtractor : IInvoiceExtractor
{
    /// <summary>
    /// Scans every grouped line and sorts its label into one of three kinds with a priority. It
    /// reads an amount from the label or from the single candidate word on the anchor row, and
    /// collects (kind, priority, amount, text) tuples in ExtractionState. ResolveField then settles
    /// each kind, and is handed the field found by earlier steps.
    /// </summary>
    private static (DetectedField<decimal> NetAmount, DetectedField<decimal> TaxAmount, DetectedField<decimal> TotalAmount) ExtractAmountsFromLines
    (
        DocumentAnalysis document,
        DetectedField<decimal> netAmount,
        DetectedField<decimal> taxAmount,
        DetectedField<decimal> totalAmount
    )
    {
        // The state is later handed to each FieldLocationFinder as Resolver, so the finder's
        // predicates see the same Analysis and Words.
        var state = new ExtractionState(); state.Analysis = document;
        // Lines are grouped from a copy whose pages went through PageWithFilteredElements.
        // state.Analysis keeps the unfiltered pages, which the page search below uses.
        // AmountCandidates holds the rate text, amount, label-plus-amount text, anchor word and
        // right edge.
        var filtered = state.Analysis with { Pages = state.Analysis.Pages.Select(DelegateCache.Instance.PageWithFilteredElements).ToArray() }; state.Words = LineExtractor.GroupPageLines(filtered, true); state.Candidates = new List<(string, int, decimal, string)>(); state.AmountCandidates = new List<(string, decimal, string, PositionedText, double)>(); foreach (var word in state.Words)
        {
            // A fresh finder per line, so every row and page predicate compares against this line
            // as anchor.
            var finder = new FieldLocationFinder(); finder.Resolver = state; finder.Anchor = word;
            var label = Regex.Replace(finder.Anchor.Text.Trim(), StringTable.GetText181(), StringTable.GetText156(), RegexOptions.IgnoreCase);
            // The label tests run in order and the first match wins. Priority defaults to 1, and
            // only the third pattern starts at 3.
            var kind = (string?)null;  var priority = 1; if (Regex.IsMatch
            (
                label,
                StringTable.GetText182(),
                RegexOptions.IgnoreCase
            ))
            {
                kind = StringTable.GetText183();
            }
            else if (Regex.IsMatch(label, StringTable.GetText184(), RegexOptions.IgnoreCase))
            {
                kind = StringTable.GetText185();
            }
            else if (Regex.IsMatch(label, StringTable.GetText186(), RegexOptions.IgnoreCase))
            {
                kind = StringTable.GetText187();
                priority = 3;
            }
            else if
            (
                Regex.IsMatch(label, StringTable.GetText188(), RegexOptions.IgnoreCase) && !Regex.IsMatch(label, StringTable.GetText189(), RegexOptions.IgnoreCase)
            )
            {
                kind = StringTable.GetText187();
            }

            // Net-kind fallback for an unclassified label: the pattern must match, and some word
            // from the anchor's pages must satisfy HasAnchorOnPage.
            if (kind is null && Regex.IsMatch(label, StringTable.GetText190(), RegexOptions.IgnoreCase) && state.Analysis.Pages.Where(finder.IsAnchorPage).SelectMany(finder.FindWords).ToArray().Any(finder.HasAnchorOnPage))
            {
                kind = StringTable.GetText183();
            }

            // Second net-kind fallback. Exactly one word must share the anchor's row, its amount
            // group must parse, and a word on the next row below must contain that same amount. An
            // absent group yields an empty value, which TryParseAmount rejects.
            if (kind is null && Regex.IsMatch(label, StringTable.GetText191(), RegexOptions.IgnoreCase)) { var amountMatch = new AmountMatch(); var sameRow = state.Words.Where(finder.IsSameRowAnchor).ToArray(); if (sameRow.Length == 1 && TryParseAmount(Regex.Match(sameRow[0].Text, StringTable.GetText192()).Groups[StringTable.GetText46()].Value, out amountMatch.Amount) && state.Words.Where(finder.IsNextRowBelow).Any(amountMatch.ContainsAmount)) { kind = StringTable.GetText183(); } }

            // Raises a total-kind label that also matches this pattern to priority 4, above the 3
            // given earlier.
            if (kind == StringTable.GetText187() && Regex.IsMatch(label, StringTable.GetText193(), RegexOptions.IgnoreCase)) { priority = 4; }
            if (kind is not null)
            {
                // The amount is first sought in the label itself, and the right edge defaults to
                // the anchor's own.
                var right = finder.Anchor.Right; var match = Regex.Match(Regex.Replace(label, StringTable.GetText194(), StringTable.GetText156()), StringTable.GetText192(), RegexOptions.IgnoreCase);
                // A tax-kind label matching this pattern, with no '=' and fewer than two matches
                // of the second pattern, has its in-label amount dropped, which forces the row
                // fallback.
                if
                (
                    kind == StringTable.GetText185() && Regex.IsMatch(label, StringTable.GetText195(), RegexOptions.IgnoreCase) && !label.Contains('=') && Regex.Matches(label, StringTable.GetText196()).Count < 2
                )
                {
                    match = Match.Empty;
                }

                if (!match.Success)
                {
                    // The fallback needs exactly one word on the anchor's row. With none or
                    // several, the line is skipped and adds no candidate, not even a missing one.
                    var fallback = state.Words.Where(finder.IsAnchorRowNormalized).OrderBy(DelegateCache.Instance.CandidateWidth).ToArray(); if (fallback.Length != 1) { continue; }
                    right = fallback[0].Right;
                    match = Regex.Match(Regex.Replace(fallback[0].Text.Trim(), StringTable.GetText194(), StringTable.GetText156()), StringTable.GetText192(), RegexOptions.IgnoreCase);
                }

                // If the fallback match also failed, this group is empty and TryParseAmount fails,
                // so nothing is added.
                var amountText = match.Groups[StringTable.GetText46()].Value;
                if (TryParseAmount(Regex.Replace(amountText, StringTable.GetText197(), StringTable.GetText198()), out var amount))
                {
                    // For the net kind, a rate is tried with two patterns in order. A found rate
                    // (comma turned to dot) records an amount candidate. Without one, priority
                    // becomes 2 before the candidate is added, so net lines lacking a rate rank as
                    // 2.
                    if (kind == StringTable.GetText183()) { var rateMatch = Regex.Match(label, StringTable.GetText199(), RegexOptions.IgnoreCase); if (!rateMatch.Success) { rateMatch = Regex.Match(label, StringTable.GetText200(), RegexOptions.IgnoreCase); } if (rateMatch.Success) { state.AmountCandidates.Add((rateMatch.Groups[StringTable.GetText172()].Value.Replace(',', '.'), amount, label + StringTable.GetText115() + amountText, finder.Anchor, right)); } else { priority = 2; } }
                    state.Candidates.Add((kind, priority, amount, amountText));
                }
            }
        }
        // Independent of the label pass, every line matching this pattern adds another tax-kind
        // candidate at priority 1.
        foreach (var word in state.Words) { var vatMatch = Regex.Match(word.Text, StringTable.GetText201(), RegexOptions.IgnoreCase); if (vatMatch.Success && TryParseAmount(vatMatch.Groups[StringTable.GetText202()].Value, out var vatAmount)) { state.Candidates.Add((StringTable.GetText185(), 1, vatAmount, vatMatch.Groups[StringTable.GetText202()].Value)); } }
        // The three kinds map to net, tax and total in that order, each with its own business term
        // id.
        return (state.ResolveField(StringTable.GetText183(), StringTable.GetText119(), netAmount), state.ResolveField(StringTable.GetText185(), StringTable.GetText121(), taxAmount), state.ResolveField(StringTable.GetText187(), StringTable.GetText123(), totalAmount));
    }
    /// <summary>
    /// All work runs synchronously and is wrapped in Task.FromResult. The token is checked only
    /// once, before any work.
    /// </summary>
    public Task<Invoice> ExtractAsync(DocumentAnalysis document, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(document, StringTable.GetText203()); cancellationToken.ThrowIfCancellationRequested();
        // The page texts are joined with newlines; the grouped-line text below uses its own
        // separator.
        var weak = string.Join(Environment.NewLine, document.Pages.Select(DelegateCache.Instance.PageTextValue));
        var strong = string.Join
        (
            StringTable.GetText134(),
            LineExtractor.GroupPageLines(document, false).Select(DelegateCache.Instance.CandidateTextJ)
        );

        // Each amount is tried first in the normalized grouped-line text and then in the
        // normalized page text. For example, a net label split across grouped lines but whole in
        // page text is found on the second try. Tax goes through DetectTotalField instead of a
        // single pattern.
        var documentId = DetectVatId(document, weak); var issueDate = ExtractInvoiceDate(document, weak, strong); var currency = DetectCurrencyField(document, weak); var netText = NormalizeText(strong); var allText = NormalizeText(weak); var net = DetectDecimalField(document, netText, NetAmountPattern(), StringTable.GetText119()); var tax = DetectTotalField(document, netText); var total = DetectDecimalField(document, netText, GrossTotalRegex(), StringTable.GetText123()); if
        (
            !net.HasValue
        )
        { net = DetectDecimalField(document, allText, NetAmountPattern(), StringTable.GetText119()); } if (!tax.HasValue) { tax = DetectTotalField(document, allText); }  if (!total.HasValue) { total = DetectDecimalField(document, allText, GrossTotalRegex(), StringTable.GetText123()); }
        // As a last resort, net is derived by ExtractTotalAmount, with tax and total as inputs.
        if (!net.HasValue) { net = ExtractTotalAmount(document, allText, netText, tax, total); }
        var totalsFromRows = ExtractTotals(document);
        // Row-based totals, when present, replace all three amounts, even ones already detected.
        if (totalsFromRows.HasValue) { var definedTotals = totalsFromRows.GetValueOrDefault(); var (federatedNet, federatedTax, federatedTotal) = definedTotals; net = federatedNet; tax = federatedTax; total = federatedTotal; }
        // The order matters: gap filling and then the per-line pass each receive the amounts left
        // by the step before.
        var totalizedAmounts = FillMissingAmounts(document, net, tax, total);
        net = totalizedAmounts.Item1; tax = totalizedAmounts.Item2; total = totalizedAmounts.Item3;
        var producedAmounts = ExtractAmountsFromLines(document, net, tax, total);
        net = producedAmounts.NetAmount; tax = producedAmounts.TaxAmount; total = producedAmounts.TotalAmount;
        // The seller gets VAT id and tax number patterns and the buyer neither. The seller then
        // passes, in order, through the tax number fallback, VAT party resolution and contact
        // enrichment. The supply period uses the grouped text unless it is empty. Parsed line
        // items are reconciled against the amounts; if none remain, ExtractInvoiceLines is used
        // before rates are inferred and grouped.
        var suppliedSeller = DetectParty(document, weak, SellerLinePattern(), SellerStreetPattern(), SellerPostalCityPattern(), VatIdPattern(), TaxNumberPattern(), StringTable.GetText204(), true); var acquiredBuyer = DetectParty(document, weak, BuyerLinePattern(), BuyerStreetPattern(), BuyerPostalCityPattern(), null, null, StringTable.GetText205(), false); suppliedSeller = ApplyTaxNumberFallback(document, suppliedSeller); suppliedSeller = ResolveVatParty(document, suppliedSeller, acquiredBuyer); suppliedSeller = EnrichPartyContact(document, suppliedSeller); var suppliedPayee = EnrichPaymentInfo(document, ExtractPaymentInformation(document, string.Join(StringTable.GetText134(), LineExtractor.GroupPageLines(document, true).Select(DelegateCache.Instance.CandidateTextK)) + StringTable.GetText134() + weak), strong + StringTable.GetText134() + weak); suppliedPayee = ResolvePaymentInformation(document, suppliedPayee, suppliedSeller, acquiredBuyer); suppliedPayee = ResolveBic(document, suppliedPayee, suppliedSeller, acquiredBuyer); var supplyPeriod = ExtractDates(document, strong.Length > 0 ? strong : weak); var references = ExtractInvoiceReferences(document, weak); var extractedLines = ReconcileLineItems(document, new InvoiceLineParser().Parse(document), strong, weak, net, tax, total); if (extractedLines.Count == 0) { extractedLines = ExtractInvoiceLines(document); } extractedLines = InferMissingVatRates(document, extractedLines); var taxBreakdown = GroupTaxBreakdowns(extractedLines);
        // Net fills the first and fourth totals positions and total the sixth and last; the rest
        // are Missing.
        var header = new InvoiceHeader(documentId, issueDate, supplyPeriod.Item1, supplyPeriod.Item2, supplyPeriod.Item3, currency, InvoiceType.Standard); var totals = new MonetaryTotals(net, Detected.Missing<decimal>(), Detected.Missing<decimal>(), net, tax, total, Detected.Missing<decimal>(StringTable.GetText178()), total);
        return Task.FromResult(ApplyInvoiceTotals(document, InvoicePipeline.Enrich(document, new Invoice(header, suppliedSeller, acquiredBuyer, suppliedPayee, references, extractedLines, taxBreakdown, totals))));
    }

    /// <summary>
    /// Returns the first match whose value group is not a generic label, at 0.96. If every match is
    /// generic, or there is none, the field is Missing.
    /// </summary>
    private static DetectedField<string> DetectStringField
    (
        DocumentAnalysis document,
        string text,
        Regex pattern,
        string? businessTermId = null
    )
    {
        foreach (Match match in pattern.Matches(text))
        {
            var value = match.Groups[StringTable.GetText17()].Value.Trim();
            if (!IsGenericLabel(value, businessTermId))
            {
                return CreateDetectedField(document, value, value, 0.96d, businessTermId);
            }
        }
        return Detected.Missing<string>(businessTermId);
    }

    /// <summary>
    /// Only the first match is used. Its value is rewritten by three replacements and parsed
    /// exactly against the format list with alternateCulture. A parse failure gives Invalid
    /// carrying the cleaned text, not Missing, so an unreadable date is not treated as absent.
    /// </summary>
    private static DetectedField<DateOnly> DetectDateField
    (
        DocumentAnalysis document,
        string text,
        Regex pattern,
        string? businessTermId = null
    )
    {
        var match = pattern.Match(text); if (!match.Success)
        {
            return Detected.Missing<DateOnly>(businessTermId);
        } var dateText = Regex.Replace(match.Groups[StringTable.GetText17()].Value.Trim(), StringTable.GetText206(), StringTable.GetText115()); dateText = Regex.Replace(dateText, StringTable.GetText207(), StringTable.GetText208()); dateText = Regex.Replace(dateText, StringTable.GetText209(), StringTable.GetText210()); var formats = new[]
        {
            StringTable.GetText211(),
            StringTable.GetText212(),
            StringTable.GetText213(),
            StringTable.GetText214(),
            StringTable.GetText215(),
            StringTable.GetText216(),
            StringTable.GetText217(),
            StringTable.GetText218(),
            StringTable.GetText219(),
            StringTable.GetText220(),
            StringTable.GetText221()
        };
        return !DateOnly.TryParseExact
        (
            dateText,
            formats,
            alternateCulture,
            DateTimeStyles.None,
            out var date
        )
       ? Detected.Invalid<DateOnly>(dateText, DetectionMethod.ProfileHeuristic, businessTermId) : CreateDetectedField(document, date, dateText, 0.96d, businessTermId);
    }

    /// <summary>
    /// Only the first match counts. An amount that fails to parse gives Invalid; a parsed one goes
    /// to CreateDetectedField at 0.95.
    /// </summary>
    private static DetectedField<decimal> DetectDecimalField
    (
        DocumentAnalysis document,
        string text,
        Regex pattern,
        string? businessTermId = null
    )
    {
        var match = pattern.Match(text);
        if (!match.Success)
        {
            return Detected.Missing<decimal>(businessTermId);
        }

        var amountText = match.Groups[StringTable.GetText46()].Value.Trim();
        return !TryParseAmount
        (
            amountText,
            out var amount
        )
            ? Detected.Invalid<decimal>(amountText, DetectionMethod.ProfileHeuristic, businessTermId) : CreateDetectedField(document, amount, amountText, 0.95d, businessTermId);
    }

    private static string NormalizeText(string text)
    {
        text = Regex.Replace(text, StringTable.GetText222(), StringTable.GetText156());
        return Regex.Replace(text, StringTable.GetText223(), StringTable.GetText224());
    }

    /// <summary>
    /// Three stages. A direct tax total that is Detected, Ambiguous or Invalid is returned as is.
    /// Otherwise every rate-amount match is summed, and with no such match a plain tax amount
    /// pattern is tried.
    /// </summary>
    private static DetectedField<decimal> DetectTotalField
    (
        DocumentAnalysis document,
        string text
    )
    {
        var direct = DetectDecimalField(document, text, TaxTotalAmountRegex(), StringTable.GetText121());
        if (direct.Status != FieldStatus.Missing)
        {
            return direct;
        }
        var matches = TaxRateAmountRegex().Matches(text);
        if (matches.Count == 0)
        {
            return DetectDecimalField(document, text, VatAmountRegex(), StringTable.GetText121());
        }

        // Confidence starts at 0.95 and only drops to the lowest score of selectable evidence. OCR
        // evidence is attached but never lowers it.
        decimal sum = 0; var evidence = new List<EvidenceReference>(); var confidence = 0.95d; var selectable = false; var sources = new List<string>(matches.Count);
        foreach (Match match in matches)
        {
            var amountText = match.Groups[StringTable.GetText46()].Value.Trim();
            if (!TryParseAmount(amountText, out var amount))
            {
                // One unparsable match voids the whole sum.
                return Detected.Invalid<decimal>(amountText, DetectionMethod.ProfileHeuristic, StringTable.GetText121());
            }
            sum += amount; sources.Add(amountText); var candidate = FindEvidence(document, amountText);
            if (candidate is not null)
            {
                evidence.Add(candidate.Evidence);
                if (candidate.Source == TextElementSource.Selectable)
                {
                    selectable = true; confidence = Math.Min(confidence, candidate.Score);
                }
            }
        }
        // Example: matches 19.00 and 7.00 sum to 26.00 with AccountingEquation. With selectable
        // evidence scoring 0.85, confidence is 0.85, below 0.9, so the status is Ambiguous. A
        // single match reports the selectable-text or heuristic method.
        return new(sum, confidence, confidence >= 0.9 ? FieldStatus.Detected : FieldStatus.Ambiguous, matches.Count > 1 ? DetectionMethod.AccountingEquation : selectable ? DetectionMethod.SelectableTextParser : DetectionMethod.ProfileHeuristic, string.Join(StringTable.GetText225(), sources), evidence, false, StringTable.GetText121());
    }

    /// <summary>
    /// Only lines with VAT data are grouped, one breakdown per group key, ordered by rate.
    /// </summary>
    internal static IReadOnlyList<TaxBreakdown> GroupTaxBreakdowns(IReadOnlyList<InvoiceLine> lines) => lines.Where(DelegateCache.Instance.LineHasVatData).GroupBy(DelegateCache.Instance.LineVatGroupKeyValue).Select(DelegateCache.Instance.BuildTaxBreakdown).OrderBy(DelegateCache.Instance.BreakdownRateValue).ToArray();
    /// <summary>
    /// The code string is searched case-insensitively and wins at 0.99. Failing that, a '€' gives
    /// the same value at 0.98, but evidence is sought with a different source text.
    /// </summary>
    private static DetectedField<string> DetectCurrencyField
    (
        DocumentAnalysis document,
        string text
    )
    {
        if (text.Contains
        (
            StringTable.GetText226(),
            StringComparison.OrdinalIgnoreCase
        ))
        {
            return CreateDetectedField(document, StringTable.GetText226(), StringTable.GetText226(), 0.99d, StringTable.GetText227());
        }

        return text.Contains('€') ? CreateDetectedField(document, StringTable.GetText226(), StringTable.GetText228(), 0.98d, StringTable.GetText227()) : Detected.Missing<string>(StringTable.GetText227());
    }

    /// <summary>
    /// Only selectable-text evidence caps the score and switches the method. Example: 0.96
    /// requested with a selectable element scored 0.8 gives 0.8, which is Ambiguous. OCR evidence
    /// keeps 0.96 and ProfileHeuristic.
    /// </summary>
    private static DetectedField<T> CreateDetectedField<T>
    (
        DocumentAnalysis document,
        T value,
        string sourceText,
        double confidence,
        string? businessTermId
    )
    {
        var candidate = FindEvidence(document, sourceText); var score = candidate is not null && candidate.Source == TextElementSource.Selectable ? Math.Min(confidence, candidate.Score) : confidence;
        var method = candidate is not null && candidate.Source == TextElementSource.Selectable ? DetectionMethod.SelectableTextParser : DetectionMethod.ProfileHeuristic;
        return new(value, score, score >= 0.9 ? FieldStatus.Detected : FieldStatus.Ambiguous, method, sourceText, candidate is null ? [] : [candidate.Evidence], false, businessTermId);
    }
    /// <summary>
    /// Pages are searched in order, exact match before containment within each page. The first page
    /// with any hit wins, so a containment hit on page 1 beats an exact hit on page 2. Blank text
    /// finds nothing.
    /// </summary>
    private static EvidenceCandidate? FindEvidence
    (
        DocumentAnalysis document,
        string text
    )
    {
        var finder = new ElementFinder();
        finder.SearchText = text.Trim();
        if (finder.SearchText.Length == 0)
        {
            return null;
        }

        foreach (var page in document.Pages)
        {
            var element = page.Elements.FirstOrDefault(finder.MatchesExactText);
            if (element is null)
            {
                element = page.Elements.FirstOrDefault(finder.ContainsText);
            }

            if (element is not null)
            {
                return new(new EvidenceReference(page.PageNumber, element.Bounds, element.Text, element.Source == TextElementSource.Selectable ? EvidenceType.TextSpan : EvidenceType.OcrBlock), element.Source, element.Confidence);
            }
        }
        return null;
    }

    /// <summary>
    /// The culture is chosen by which separator comes last after cleaning. A dot after the last
    /// comma, as in 1,234.56 if cleaning keeps both, tries the invariant culture first. Otherwise,
    /// including text with no dot, alternateCulture goes first. The other culture is tried only if
    /// the first fails.
    /// </summary>
    private static bool TryParseAmount
    (
        string text,
        out decimal amount
    )
    {
        var cleaned = Regex.Replace(text, StringTable.GetText197(), StringTable.GetText198()).Replace(StringTable.GetText115(), string.Empty, StringComparison.Ordinal).Replace(StringTable.GetText229(), string.Empty, StringComparison.Ordinal); var lastComma = cleaned.LastIndexOf(',');
        var lastDot = cleaned.LastIndexOf('.'); var primary = lastDot > lastComma && lastDot >= 0 ? CultureInfo.InvariantCulture : alternateCulture; var secondary = ReferenceEquals(primary, alternateCulture) ? CultureInfo.InvariantCulture : alternateCulture; return decimal.TryParse(cleaned, NumberStyles.Number, primary, out amount) ? true :
        decimal.TryParse(cleaned, NumberStyles.Number, secondary, out amount);
    }

    /// <summary>
    /// The source row is taken, in order, from the fallback reference, the invoice reference, a
    /// labelled party, then an unlabelled one. Regex detection on the text runs only when no row is
    /// found.
    /// </summary>
    private static Party DetectParty
    (
        DocumentAnalysis document,
        string text,
        Regex namePattern,
        Regex streetPattern,
        Regex postalCityPattern,
        Regex? vatIdRegex,
        Regex? taxNumberRegex,
        string nameBusinessTermId,
        bool isSeller
    )
    {
        var located = FindFallbackReference(document, isSeller) ?? FindInvoiceReference(document, isSeller); var labeled = ExtractLabeledParty(text, isSeller); var row = located ?? labeled ?? ExtractUnlabeledParty(text, isSeller);
        // With a row present, the postal pattern is matched against a fixed string instead of the
        // document, and the name regex is skipped.
        var postalCity = postalCityPattern.Match(row is null ? text : StringTable.GetText156()); var name = row is null ? DetectStringField(document, text, namePattern, nameBusinessTermId) : Detected.Missing<string>();
        // A row from a located reference overrides even a detected name; other rows only fill a
        // missing one.
        if (!name.HasValue || located is not null)
        {
            if (!string.IsNullOrWhiteSpace(row?.Name))
            {
                name = CreateDetectedField(document, row.Name, row.Name, 0.88d, nameBusinessTermId);
            }
        }

        var street = row is null ? DetectStringField(document, text, streetPattern, null) : Detected.Missing<string>(); if (!street.HasValue) { if (!string.IsNullOrWhiteSpace(row?.Text)) { street = CreateDetectedField(document, row.Text, row.Text, 0.86d, null); } }
        var postalCode = postalCity.Success ? CreateDetectedField(document, postalCity.Groups[StringTable.GetText21()].Value.Trim(), postalCity.Groups[StringTable.GetText21()].Value.Trim(), 0.93d, null) : !string.IsNullOrWhiteSpace(row?.Pattern) ? CreateDetectedField(document, row.Pattern, row.Pattern, 0.86d, null) : Detected.Missing<string>();
        var city = postalCity.Success ? CreateDetectedField(document, postalCity.Groups[StringTable.GetText19()].Value.Trim(), postalCity.Groups[StringTable.GetText19()].Value.Trim(), 0.93d, null) : !string.IsNullOrWhiteSpace(row?.Source) ? CreateDetectedField(document, row.Source, row.Source, 0.86d, null) : Detected.Missing<string>();
        // A name with no letters, or one that looks like a VAT id, is dropped to Missing.
        var country = !string.IsNullOrWhiteSpace(row?.Label) ? CreateDetectedField(document, row.Label, row.Label, 0.86d, null) : Detected.Missing<string>(); if (name.HasValue) { if (!name.Value.Any(char.IsLetter) || LooksLikeVatId(name.Value)) { name = Detected.Missing<string>(nameBusinessTermId); } }

        // IDs are searched in the grouped lines followed by the given text, so a grouped-line
        // match is found first.
        var idText = string.Join(StringTable.GetText134(), LineExtractor.GroupPageLines(document, false).Select(DelegateCache.Instance.CandidateTextPlain)) + StringTable.GetText134() + text;
        return new
        (
            name,
            CityCountryFixer.FixCityCountry
            (
                new PostalAddress
                (
                    street,
                    postalCode,
                    city,
                    country
                ),
                isSeller ? StringTable.GetText231() : StringTable.GetText230()
            ),
            vatIdRegex is null ? Detected.Missing<string>() : DetectStringField(document, idText, vatIdRegex, StringTable.GetText232()),
            taxNumberRegex is null ? Detected.Missing<string>() : DetectStringField(document, idText, taxNumberRegex, StringTable.GetText117()),
            Detected.Missing<string>(),
            Detected.Missing<string>(),
            Detected.Missing<string>(),
            Detected.Missing<string>()
        );
    }
}

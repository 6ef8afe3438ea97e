/*
 * Resolves single invoice fields from a DocumentAnalysis: a labelled identifier value, the VAT ID
 * attached to a party, the IBAN in payment information and the delivery date, along with regexes
 * for tax and gross amounts. The party, payment and delivery-date resolvers first return the input
 * unchanged when its field is user-confirmed. They then group page lines with
 * LineExtractor.GroupPageLines and collect candidates. In the identifier, party and IBAN paths a
 * value is accepted only when exactly one distinct candidate survives, and ambiguity yields a
 * Missing field instead of a guess. Results come back as new Party, PaymentInformation or Invoice
 * records built with `with` expressions.
 */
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
    // ===== Tax amount patterns =====

    [GeneratedRegex(
        @"(?:Umsatzsteuer(?:betrag)?\s+gesamt|Mehrwertsteuer\s+gesamt|MwSt\.?\s+gesamt|USt\.?\s+gesamt|Steuerbetrag)\s*[:\-]?\s*(?:EUR|€)?\s*(?<amount>-?\d[\d .']*[,.]\d{2})",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex TaxTotalAmountRegex();

    /// <summary>Rate-labelled tax lines ("MwSt 19,00%: 161,71 EUR", "20 % VAT: …"), including the German
    /// "comma, dash" zero (",-").</summary>
    [GeneratedRegex(
        @"(?:(?:MwSt\.?|USt\.?|Umsatzsteuer)\s*[:(]?\s*\d{1,2}(?:[,.]\d+)?\s*%\s*\)?|\d{1,2}(?:[,.]\d+)?\s*%\s*(?:MwSt\.?|USt\.?|Umsatzsteuer))\s*[:\-]?\s*(?:EUR|€)?\s*(?<amount>-?\d[\d .']*(?:[,.]\d{2}|,[-–]{1,2}))",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex TaxRateAmountRegex();

    /// <summary>
    /// Looser than the two patterns above because the percentage is optional, so both "USt 19 %
    /// 161,71" and "MwSt: 161,71" yield an amount. The amount must end in a separator plus exactly
    /// two decimals, so "1.234,56" is captured whole while the ",-" zero form is not accepted here.
    /// </summary>
    [GeneratedRegex(
        @"(?:MwSt\.?|USt\.?|Umsatzsteuer)(?:\s*\d{1,2}(?:[,.]\d+)?\s*%)?\s*[:\-]?\s*(?:EUR|€)?\s*(?<amount>-?\d[\d .']*[,.]\d{2})",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex VatAmountRegex();

    // ===== Total gross (regex, gross-labels only) =====

    [GeneratedRegex(
        @"\b(?:Gesamtbetr(?:ag|age|äge)(?:[ \t]+brutto)?|Bruttobetrag|Bruttosumme|Rechnungsbetrag|Zahlbetrag|\bBrutto)[ \t]*[:\-]?[ \t]*(?:EUR|€)?[ \t]*(?<amount>-?\d[\d .']*[,.]\d{2})",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex GrossTotalRegex();

    // ===== Labelled field detection =====

    private static DetectedField<string> DetectVatId(
        DocumentAnalysis analysis, string sourceText)
    {
        var extractor = new PatternFieldExtractor();
        extractor.Analysis = analysis;
        // The grouped lines feed all three candidate passes and the structural fallback, so they
        // are computed once and held on the extractor.
        extractor.Words = LineExtractor.GroupPageLines(extractor.Analysis, true);
        var candidates = new List<string>();
        // Set when a pattern hit is kept and for every anchor line found. Once true, the
        // structural and raw-text fallbacks below are skipped even if no candidate was kept.
        var totalSeen = false;

        foreach (var word in extractor.Words)
        {
            // Values are read from the named group and count only if they contain a digit and
            // IsGenericLabel does not reject them for this field's term.
            foreach (Match m in InvoiceNumberPattern().Matches(word.Text))
            {
                var value = m.Groups[StringTable.GetText17()].Value.Trim();
                if (value.Any(char.IsDigit) && !IsGenericLabel(value, StringTable.GetText249()))
                {
                    totalSeen = true;
                    candidates.Add(value);
                }
            }
        }

        // Reassigning Pattern also changes what the block-text pass below searches with, since
        // that pass is given extractor.Pattern.
        extractor.Pattern = new Regex(StringTable.GetText250(), RegexOptions.IgnoreCase);
        foreach (var anchor in extractor.Words.Where(extractor.MatchesPattern))
        {
            var picker = new AnchorProximityPicker();
            picker.FieldExtractor = extractor;
            picker.Anchor = anchor;
            // Any anchor counts as labelled evidence, even when no nearby value is found or the
            // value is later rejected.
            totalSeen = true;
            // Nearby lines are filtered and ordered by distance, and only the closest one,
            // nearby[0], is kept for each anchor.
            var nearby = picker.FieldExtractor.Words
                .Where(picker.IsNearAnchor)
                .Where(DelegateCache.Instance.ContainsDigitLine)
                .Where(DelegateCache.Instance.LacksPattern)
                .Where(picker.HasNoCloserCandidate)
                .OrderBy(picker.DistanceToAnchor)
                .ToArray();
            if (nearby.Length != 0)
            {
                var value = nearby[0].Text;
                if (!IsGenericLabel(value, StringTable.GetText249()))
                {
                    candidates.Add(value);
                }
            }
        }

        foreach (var text in LineExtractor.EnumerateBlockTexts(extractor.Analysis, extractor.Pattern, false))
        {
            // A block text is kept only if it matches one regex, does not match a second one and
            // passes IsGenericLabel.
            if (Regex.IsMatch(text, StringTable.GetText251(), RegexOptions.IgnoreCase) &&
                !Regex.IsMatch(text, StringTable.GetText132()) &&
                !IsGenericLabel(text, StringTable.GetText249()))
            {
                candidates.Add(text);
            }
        }

        // The case-insensitive dedupe makes "ab12" and "AB12" one candidate, and Distinct keeps
        // the first spelling seen.
        var distinct = candidates.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        if (distinct.Length == 1)
        {
            return CreateDetectedField(extractor.Analysis, distinct[0], distinct[0], 0.86, StringTable.GetText249());
        }
        // Without a unique candidate, several values or seen-but-unusable labels give Missing
        // instead of falling through to the weaker passes.
        if (totalSeen || distinct.Length > 1)
        {
            return Detected.Missing<string>(StringTable.GetText249());
        }

        // Structural pass: every grouped line goes through ExtractDetectedValue, then is filtered
        // and deduplicated by value with the cached delegates. A single survivor is returned as
        // is.
        var structural = extractor.Words
            .Select(extractor.ExtractDetectedValue)
            .Where(DelegateCache.Instance.DateFieldHasValueCheck)
            .DistinctBy(DelegateCache.Instance.DateFieldValueGet)
            .ToArray();

        if (structural.Length == 1)
        {
            return structural[0];
        }
        if (structural.Length > 1)
        {
            return Detected.Missing<string>(StringTable.GetText249());
        }

        // As a last resort the raw source text is searched with the pattern, and the line pattern
        // is tried only if the first search found nothing.
        var fallback = DetectStringField(extractor.Analysis, sourceText, InvoiceNumberPattern(), StringTable.GetText249());
        return fallback.HasValue
            ? fallback
            : DetectStringField(extractor.Analysis, sourceText, InvoiceNumberLinePattern(), StringTable.GetText249());
    }

    private static bool IsGenericLabel(string value, string term)
    {
        // Only three terms are checked, and any other term is never treated as generic.
        var isAmountTerm = term == StringTable.GetText249() || term == StringTable.GetText232() || term == StringTable.GetText237();
        if (!isAmountTerm)
        {
            return false;
        }

        // All checks run on the value after one regex replacement. A shared pattern applies to
        // every term, then one term-specific test follows.
        var normalized = Regex.Replace(value, StringTable.GetText206(), StringTable.GetText156());
        if (Regex.IsMatch(normalized, StringTable.GetText252()))
        {
            return true;
        }
        // For this term a value with no digit at all, such as a bare word, counts as generic.
        if (term == StringTable.GetText232() && !normalized.Any(char.IsDigit))
        {
            return true;
        }
        if (term == StringTable.GetText237() && Regex.IsMatch(normalized, StringTable.GetText253(), RegexOptions.IgnoreCase))
        {
            return true;
        }
        return term == StringTable.GetText249() && Regex.IsMatch(normalized, StringTable.GetText254(), RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The value is trimmed first, so surrounding whitespace does not affect the match.
    /// </summary>
    private static bool LooksLikeVatId(string value) =>
        Regex.IsMatch(value.Trim(), StringTable.GetText255(), RegexOptions.IgnoreCase);

    // ===== Party attribution =====

    internal static Party ResolveVatParty(DocumentAnalysis analysis, Party firstParty, Party secondParty)
    {
        var context = new PartyResolutionContext();
        context.FirstParty = firstParty;
        context.SecondParty = secondParty;
        // A user-confirmed VatId on the first party returns that party before any page work is
        // done.
        if (context.FirstParty.VatId.UserConfirmed)
        {
            return context.FirstParty;
        }

        context.Rows = LineExtractor.GroupPageLines(analysis, true);
        // Pairs from table cells come first. Label/value pairs from plain page lines are added
        // only when no existing pair matches the same label, so cell evidence wins and duplicates
        // are avoided.
        var pairs = context.Rows.SelectMany(DelegateCache.Instance.SplitCellPairs).ToList();

        foreach (var label in analysis.Pages
                     .SelectMany(DelegateCache.Instance.SplitPageLines)
                     .SelectMany(EnumerateLabelValuePairs))
        {
            var matcher = new LabelNameMatcher();
            matcher.LabelKey = label;
            if (!pairs.Any(matcher.MatchesLabel))
            {
                // Text-only pairs carry a null row, which later makes BuildEvidenceField fall back
                // to a field without page-band evidence.
                pairs.Add((matcher.LabelKey.Item1, matcher.LabelKey.Item2, null));
            }
        }

        pairs = pairs.Where(DelegateCache.Instance.BuildLabelParts).ToList();
        if (pairs.Count == 0)
        {
            // With no usable pair, the first party comes back with its VatId set to Missing.
            return context.FirstParty with { VatId = Detected.Missing<string>(StringTable.GetText232()) };
        }

        var resolved = pairs.Select(context.ToResolvedRow).ToArray();
        context.LabeledRows = resolved
            .Where(DelegateCache.Instance.BuildLabelParts)
            .DistinctBy(DelegateCache.Instance.CandidateTextFirst)
            .ToArray();

        string? labelText;
        // A label is taken directly when exactly one distinct labelled row exists and no resolved
        // row satisfies IsFirstRowLabel. Otherwise the first resolved row is used only if there
        // are no labelled rows, every row passes the second filter and all rows agree on one
        // value. Any other mix leaves the label null.
        if (context.LabeledRows.Length != 1 || resolved.Any(context.IsFirstRowLabel))
        {
            labelText = context.LabeledRows.Length != 0 ||
                        !resolved.All(DelegateCache.Instance.DateSourceText) ||
                        resolved.Select(DelegateCache.Instance.MatchAmountNullable).Distinct().Count() != 1
                ? null
                : resolved[0].Item1;
        }
        else
        {
            labelText = context.LabeledRows[0].Item1;
        }
        context.LabelText = labelText;

        // The pair matching the chosen label supplies the original text and row. If none matches,
        // FirstOrDefault gives a default tuple, which is only used when a label exists.
        var source = pairs.FirstOrDefault(context.MatchesLabelName);
        return context.FirstParty with
        {
            VatId = context.LabelText == null
                ? Detected.Missing<string>(StringTable.GetText232())
                : BuildEvidenceField(analysis, context.LabelText, source.Item2, source.Item3, StringTable.GetText232()),
        };
    }

    private static string ClassifyNearestParty(
        PositionedText? row, IReadOnlyList<PositionedText> rows, Party firstParty, Party secondParty)
    {
        var context = new AmountComparisonContext();
        context.Rows = rows;
        context.Anchor = row;
        // With no anchor row there is nothing to measure from, so the "unknown" table string is
        // returned.
        if (context.Anchor is null)
        {
            return StringTable.GetText256();
        }

        var firstDistance = context.GetNearestPartyDistance(firstParty);
        var secondDistance = context.GetNearestPartyDistance(secondParty);
        // This explicit check is needed because Infinity minus Infinity is NaN, which fails the
        // tolerance test and would fall through to the comparison, picking the second party.
        if (double.IsPositiveInfinity(firstDistance) && double.IsPositiveInfinity(secondDistance))
        {
            return StringTable.GetText256();
        }
        // Near-equal distances count as a tie. For example, 0.40 and 0.41 differ by 0.01, under
        // 0.015, so the tie string is returned, while 0.40 and 0.50 return the first party's
        // string.
        if (Math.Abs(firstDistance - secondDistance) < 0.015)
        {
            return StringTable.GetText126();
        }
        return firstDistance < secondDistance
            ? StringTable.GetText257()
            : StringTable.GetText125();
    }

    private static DetectedField<string> BuildEvidenceField(
        DocumentAnalysis analysis, string value, string originalText, PositionedText? row, string modelField)
    {
        var finder = new EvidenceBandFinder();
        finder.Anchor = row;
        // Without a row there is no position to anchor evidence, so a plain field with the same
        // 0.8 confidence is created. With a row, evidence comes only from the anchor's page and
        // the field is marked Structure.
        if (finder.Anchor is null)
        {
            return CreateDetectedField(analysis, value, originalText, 0.8, modelField);
        }

        var evidence = analysis.Pages
            .Where(finder.IsOnAnchorPage)
            .SelectMany(finder.FindEvidenceOnPage)
            .ToArray();
        return new DetectedField<string>(
            value,
            0.8,
            FieldStatus.Found,
            DetectionMethod.Structure,
            originalText,
            evidence,
            false,
            modelField);
    }

    // ===== Payment information =====

    internal static PaymentInformation ResolvePaymentInformation(
        DocumentAnalysis analysis,
        PaymentInformation current,
        Party buyer,
        Party seller)
    {
        var context = new IbanResolutionContext();
        context.BuyerParty = buyer;
        context.SellerParty = seller;
        // A user-confirmed IBAN short-circuits all extraction.
        if (current.Iban.UserConfirmed)
        {
            return current;
        }

        context.Rows = LineExtractor.GroupPageLines(analysis, true);
        var candidates = context.Rows.SelectMany(DelegateCache.Instance.MatchAllCandidates).ToList();
        // Page-level candidates are used only when no lines could be grouped. When lines exist,
        // the pages are ignored.
        if (context.Rows.Count == 0)
        {
            candidates.AddRange(analysis.Pages.SelectMany(DelegateCache.Instance.PageCandidates));
        }

        var distinctValues = candidates
            .Where(context.IsPlaceholderRow)
            .Where(DelegateCache.Instance.DateSourceText)
            .Select(DelegateCache.Instance.MatchAmountNullable)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Two or more different values among the filtered candidates, compared case-insensitively,
        // clear the field to Missing even if current held a value.
        if (distinctValues.Length > 1)
        {
            return current with { Iban = Detected.Missing<string>(StringTable.GetText237()) };
        }

        var expanded = candidates
            .Select(DelegateCache.Instance.MatchSucceededAlt)
            .Where(DelegateCache.Instance.CandidateTextFirst)
            .ToArray();

        // If nothing survives the mapping, current is returned unchanged and keeps any earlier
        // detection.
        if (expanded.Length == 0)
        {
            return current;
        }

        var labeled = expanded
            .Where(context.IsPlaceholderRow)
            .Where(DelegateCache.Instance.DateSourceText)
            .ToArray();
        context.LabelRows = labeled.DistinctBy(DelegateCache.Instance.MatchAmountNullable).ToArray();

        // Exactly one distinct labelled row is required, and no expanded candidate may satisfy
        // MatchesFirstLabel. Otherwise the field is set to Missing.
        if (context.LabelRows.Length != 1 || expanded.Any(context.MatchesFirstLabel))
        {
            return current with { Iban = Detected.Missing<string>(StringTable.GetText237()) };
        }

        // If the current value, after one regex replacement, equals the chosen row's value by
        // ordinal comparison, current is kept with its existing method, confidence and evidence.
        // Only a different value is replaced with fresh evidence.
        if (current.Iban.HasValue &&
            Regex.Replace(current.Iban.Value, StringTable.GetText258(), StringTable.GetText156()) == context.LabelRows[0].Item1)
        {
            return current;
        }

        return current with
        {
            Iban = BuildEvidenceField(
                analysis,
                context.LabelRows[0].Item1,
                context.LabelRows[0].Item2,
                context.LabelRows[0].Item3,
                StringTable.GetText237()),
        };
    }

    internal static bool IsValidIbanChecksum(string value)
    {
        var length = value.Length;
        // Lengths outside 15 to 34 fail at once, which also keeps the four-character Substring
        // calls in range.
        if (length < 15 || length > 34)
        {
            return false;
        }

        var remainder = 0;
        // The first four characters move to the end. The remainder is then folded one character at
        // a time, so the full number is never built.
        var rearranged = value.Substring(4) + value.Substring(0, 4);
        foreach (var character in rearranged)
        {
            // Letters A to Z stand for the two-digit values 10 to 35, hence the ×100, while any
            // other character takes the digit branch with ×10. For example, remainder 5 followed
            // by 'B' gives (500+11)%97 = 26, then '7' gives (260+7)%97 = 73. Keeping the remainder
            // below 97 keeps every step far from int overflow.
            remainder = character is >= 'A' and <= 'Z'
                ? (remainder * 100 + character - 'A' + 10) % 97
                : (remainder * 10 + character - '0') % 97;
        }

        // The value is valid only when the final remainder is exactly 1.
        return remainder == 1;
    }

    // ===== Delivery date =====

    internal static Invoice ResolveDeliveryDate(DocumentAnalysis analysis, Invoice invoice)
    {
        var currentDelivery = invoice.Header.DeliveryDate;
        if (currentDelivery.UserConfirmed)
        {
            return invoice;
        }

        // An earlier inferred date is reset to Missing, so an inferred value is never treated as
        // found below and is either derived again or left Missing.
        if (currentDelivery.DetectionMethod == DetectionMethod.Inferred)
        {
            currentDelivery = Detected.Missing<DateOnly>(StringTable.GetText259());
        }

        var invoiceDate = invoice.Header.InvoiceDate;
        var lineText = string.Join(
            StringTable.GetText134(),
            LineExtractor.GroupPageLines(analysis, false).Select(DelegateCache.Instance.CandidateText));
        // Grouped line text is preferred, and page text is used only when grouping produced an
        // empty string.
        var searchableText = lineText.Length > 0
            ? lineText
            : string.Join(StringTable.GetText134(), analysis.Pages.Select(DelegateCache.Instance.PageText));
        // Carriage returns become newlines, so the date patterns see one kind of line break.
        searchableText = searchableText
            .Replace(StringTable.GetText233(), StringTable.GetText134(), StringComparison.Ordinal)
            .Replace('\r', '\n');
        var dateMatches = Regex.Matches(searchableText, StringTable.GetText260(), RegexOptions.IgnoreCase).Cast<Match>().ToArray();

        // Nothing changes unless the text matches the date pattern and the invoice date has a
        // value and is not Missing.
        if (dateMatches.Length != 0 && invoiceDate.HasValue && invoiceDate.Status != FieldStatus.Missing)
        {
            // A delivery date that differs from the invoice date is marked Invalid, with the whole
            // searchable text as its original text.
            if (currentDelivery.HasValue && currentDelivery.Value != invoiceDate.Value)
            {
                currentDelivery = Detected.Invalid<DateOnly>(searchableText, DetectionMethod.RegexAndRuleBased, StringTable.GetText259());
            }
            else if (!currentDelivery.HasValue &&
                     currentDelivery.Status == FieldStatus.Missing &&
                     !Regex.IsMatch(searchableText, StringTable.GetText261(), RegexOptions.IgnoreCase))
            {
                // With no delivery date and no match for the second pattern, the invoice date is
                // copied over. Evidence for the first date match is merged with the invoice date's
                // evidence, duplicates are dropped, and the field is tagged Inferred so the next
                // call resets it.
                var inferredDelivery = CreateDetectedField(
                    analysis,
                    invoiceDate.Value,
                    dateMatches[0].Value.Trim(),
                    0.84,
                    StringTable.GetText259());
                currentDelivery = new DetectedField<DateOnly>(
                    invoiceDate.Value,
                    0.84,
                    FieldStatus.Found,
                    DetectionMethod.Inferred,
                    inferredDelivery.OriginalText + StringTable.GetText134() + invoiceDate.OriginalText,
                    inferredDelivery.Evidence.Concat(invoiceDate.Evidence).Distinct().ToArray(),
                    false,
                    StringTable.GetText259());
            }
        }

        // Only DeliveryDate is replaced, through nested `with` expressions, and every other header
        // and invoice field is carried over.
        return invoice with { Header = invoice.Header with { DeliveryDate = currentDelivery } };
    }
}

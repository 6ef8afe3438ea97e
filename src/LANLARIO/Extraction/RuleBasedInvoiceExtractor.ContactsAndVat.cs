/*
 * Fills in a party's contact name, phone and email, infers VAT rates for invoice lines that lack
 * them, and sets prepaid and payable totals, all from positioned page text. Contact details come
 * first from label/value blocks below anchor texts, then, if none are found, from contact lines
 * that also carry the party's VAT id. VAT rates come from tax-breakdown rows whose column rates,
 * line net amounts and page totals must all agree before any line is rewritten. Every result is
 * returned as a new record built with `with`; inputs are not mutated.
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
    /// <summary>
    /// Matches a label (Kontakt, Kontaktperson, Ansprechpartner, Ansprechpartnerin or Contact) at
    /// line start or after | or ;, then a colon and a name of two to six letter-led words. After a
    /// , ; or | separator and an optional phone label, it captures a phone of at least seven
    /// characters that starts and ends with a digit. The phone must be followed by line end, | or
    /// ;.
    /// </summary>
    [GeneratedRegex(@"(?:^|[|;]\s*)(?:Kontakt(?:person)?|Ansprechpartner(?:in)?|Contact)\s*:\s*(?<name>[\p{L}][\p{L}.'’\-]*(?:[ \t]+[\p{L}][\p{L}.'’\-]*){1,5})\s*[,;|]\s*(?:(?:Tel(?:efon)?\.?|Phone|Mobil)\s*:?\s*)?(?<phone>\+?\(?\d[\d ()/–—.-]{5,}\d)(?=\s*(?:$|[|;]))", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ContactLinePattern();

    /// <summary>
    /// Returns the party with detected contact values applied, or null when no candidate, or more
    /// than one distinct candidate, is found.
    /// </summary>
    private static Party ApplyContactDetails(DocumentAnalysis analysis, Party party, IReadOnlyList<PositionedText> texts)
    {
        var collector = new EvidenceCollector();
        // Each candidate keeps the source texts it was read from, so evidence can be attached
        // later.
        var candidates = new List<(string Name, string Phone, string Email, IReadOnlyList<PositionedText> Lines)>();
        foreach (var anchor in texts.Where(DelegateCache.Instance.CandidateIsRatePattern))
        {
            var anchorFilter = new RightOfAnchorFilter { Anchor = anchor };
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var sources = new List<PositionedText>();
            // Walks the cells just below the anchor from top to bottom; the two checks that follow
            // end the block at the first excluded line.
            foreach (var cell in texts.Where(anchorFilter.IsJustBelowAnchor).OrderBy(DelegateCache.Instance.LineTop))
            {
                var columnFilter = new ColumnRightFilter { Anchor = cell };
                if (ExcludedLinePattern.IsMatch(columnFilter.Anchor.Text))
                    break;
                if (Regex.IsMatch(columnFilter.Anchor.Text, StringTable.GetText164(), RegexOptions.IgnoreCase))
                    break;
                var match = ContactFieldPattern.Match(columnFilter.Anchor.Text);
                if (!match.Success)
                    continue;
                var kindText = match.Groups[StringTable.GetText165()].Value.ToLowerInvariant();
                // Reduces the captured label to one of three kind keys, which later fill the Name,
                // Phone and Email slots of the candidate.
                var kind = kindText.StartsWith('e') ? StringTable.GetText166() : kindText == StringTable.GetText12() ? StringTable.GetText12() : StringTable.GetText13();
                var value = match.Groups[StringTable.GetText17()].Value.Trim();
                var source = columnFilter.Anchor;
                // A label with no inline value takes the nearest text to its right, the one with
                // the smallest left edge, as its value.
                if (value.Length == 0)
                {
                    var neighbour = texts.Where(columnFilter.IsRightOfAnchor).MinBy(DelegateCache.Instance.LineLeft);
                    if (neighbour == null)
                        continue;
                    value = neighbour.Text;
                    source = neighbour;
                }

                var pattern = kind == StringTable.GetText166() ? StringTable.GetText167() : kind == StringTable.GetText13() ? StringTable.GetText168() : StringTable.GetText169();
                if (!Regex.IsMatch(value, pattern))
                    continue;
                // The same kind seen twice with different values makes the block ambiguous, so
                // everything collected for this anchor is dropped.
                if (values.TryGetValue(kind, out var existing) && existing != value)
                {
                    values.Clear();
                    break;
                }

                values[kind] = value;
                sources.Add(source);
            }

            // Only blocks that supplied all three kinds become candidates.
            if (values.Count == 3)
                candidates.Add((values[StringTable.GetText12()], values[StringTable.GetText13()], values[StringTable.GetText166()], sources));
        }

        // Fallback used only when no anchor block was complete. It scans texts containing the
        // escaped VAT id and takes name and phone from contact lines; email stays null.
        if (candidates.Count == 0 && party.VatId.HasValue)
        {
            var vatFilter = new RegexFilter { Pattern = new Regex(StringTable.GetText170() + Regex.Escape(party.VatId.Value) + StringTable.GetText171(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) };
            foreach (var text in texts.Where(vatFilter.MatchesPattern))
            foreach (Match contact in ContactLinePattern().Matches(text.Text))
                candidates.Add((contact.Groups[StringTable.GetText12()].Value, contact.Groups[StringTable.GetText13()].Value, null, new[] { text }));
        }

        if (candidates.DistinctBy(DelegateCache.Instance.BuildLabelParts).Count() != 1)
            return null;
        // The single candidate becomes the collector's context, and evidence is gathered only from
        // pages that the context marks as relevant.
        collector.Context = candidates[0];
        collector.Evidence = analysis.Pages.Where(collector.IsContextPage).SelectMany(collector.CollectEvidence).ToArray();
        // When the candidate has no email, as in the VAT-line fallback, the party's existing email
        // is kept.
        return party with { ContactName = collector.ApplyDetectedValue(party.ContactName, collector.Context.Item1, StringTable.GetText162()), Phone = collector.ApplyDetectedValue(party.Phone, collector.Context.Item2, StringTable.GetText161()), Email = collector.Context.Item3 == null ? party.Email : collector.ApplyDetectedValue(party.Email, collector.Context.Item3, StringTable.GetText163()) };
    }

    /// <summary>
    /// Returns the input list untouched when no line is missing VAT data; otherwise it returns a
    /// copied array in which matched lines are replaced.
    /// </summary>
    internal static IReadOnlyList<InvoiceLine> InferMissingVatRates(DocumentAnalysis analysis, IReadOnlyList<InvoiceLine> lines)
    {
        var resolver = new LineEvidenceResolver { Analysis = analysis };
        if (!lines.Any(DelegateCache.Instance.LineMissingVatData))
            return lines;

        // Copies the lines into an array so matched entries can be replaced by index while later
        // pages are scanned.
        resolver.Lines = lines.ToArray();
        foreach (var page in resolver.Analysis.Pages)
        {
            var amountIndex = new AmountIndex { Owner = resolver, Page = page };
            // Orders summary elements top to bottom, then left to right, and buckets them into
            // rows; each row kept by the tax-breakdown filter is tried as a header row.
            foreach (var row in amountIndex.Page.Elements.Where(DelegateCache.Instance.ElementIsSummaryText).OrderBy(DelegateCache.Instance.ElementTopCopy).ThenBy(DelegateCache.Instance.ElementLeftCopy).ToArray().GroupBy(DelegateCache.Instance.ElementRowBucket).Where(DelegateCache.Instance.BuildTaxBreakdown).ToArray())
            {
                var state = new PageEvidenceState { AmountLookup = amountIndex, Elements = row.OrderBy(DelegateCache.Instance.ElementLeftAlt).ToArray() };
                if (state.AmountLookup.Page.Elements.Count(state.IsHeaderAligned) < 2)
                    continue;
                var columns = new List<(double Left, double Right, decimal Rate, TextElement Marker, TextElement RateElement)>();
                for (var index = 0; index < state.Elements.Length; index++)
                {
                    // Each header element owns the span from 0.008 left of its own left edge up to
                    // 0.008 short of the next element. For example, a next element whose left edge
                    // is 0.40 gives 0.392; the last element extends to 1.0.
                    var filter = new BelowAnchorFilter { Anchor = state.Elements[index], RightLimit = index + 1 < state.Elements.Length ? state.Elements[index + 1].Bounds.Left - 0.008 : 1.0 };
                    var matches = state.AmountLookup.Page.Elements.Select(DelegateCache.Instance.ElementAmountMatch).Where(filter.IsBelowAnchor).ToArray();
                    // A column counts only with exactly one amount match below it whose parsed
                    // rate lies in (0, 100].
                    if (matches.Length != 1 || !TryParseAmount(matches[0].Item2.Groups[StringTable.GetText172()].Value, out var rate) || rate <= 0 || rate > 100)
                        continue;
                    columns.Add((filter.Anchor.Bounds.Left - 0.008, filter.RightLimit, rate, filter.Anchor, matches[0].Item1));
                }

                // The row is skipped unless every header element produced a column and all column
                // markers are distinct.
                if (columns.Any(DelegateCache.Instance.BuildLabelParts) || columns.Count != state.Elements.Length || columns.Select(DelegateCache.Instance.CandidateTextFirst).Distinct().Count() != columns.Count)
                    continue;
                state.AmountEntries = [];
                for (var lineIndex = 0; lineIndex < state.AmountLookup.Owner.Lines.Length; lineIndex++)
                {
                    var netFilter = new NetAmountFilter { Totals = state, Line = state.AmountLookup.Owner.Lines[lineIndex] };
                    // A line qualifies only if its VAT fields are neither user-confirmed nor
                    // already set, and quantity, unit price and net amount are present with
                    // confidence of at least 0.8. Quantity times price must also be within 0.02 of
                    // net: 3 × 12.50 against 37.51 passes, but against 37.55 it fails.
                    if (netFilter.Line.VatRate.UserConfirmed || netFilter.Line.VatCategory.UserConfirmed || netFilter.Line.VatRate.HasValue || !netFilter.Line.Quantity.HasValue || !netFilter.Line.UnitPrice.HasValue || !netFilter.Line.NetAmount.HasValue || netFilter.Line.Quantity.Confidence < .8 || netFilter.Line.UnitPrice.Confidence < .8 || netFilter.Line.NetAmount.Confidence < .8 || Math.Abs(netFilter.Line.Quantity.Value * netFilter.Line.UnitPrice.Value - netFilter.Line.NetAmount.Value) > .02m)
                        continue;
                    var hits = columns.Where(netFilter.HasNetAmountEvidence).ToArray();
                    // Lines matching no column or several columns are left unchanged.
                    if (hits.Length != 1)
                        continue;
                    var hit = hits[0];
                    var evidence = new[] { hit.Marker, hit.RateElement }.Select(netFilter.Totals.AmountLookup.ToEvidence).Concat(netFilter.Line.NetAmount.Evidence).ToArray();
                    netFilter.Totals.AmountEntries.Add((lineIndex, hit.Rate, evidence));
                }

                if (state.AmountEntries.Count == 0)
                    continue;
                state.MatchedWords = LineExtractor.GroupPageLines(state.AmountLookup.Owner.Analysis, false).Where(state.AmountLookup.IsOnPage)
                    .Select(DelegateCache.Instance.CandidateTotalMatch).Where(DelegateCache.Instance.DateSourceText)
                    .ToArray();
                // Nothing on this row is written unless every column agrees with the page totals.
                if (!columns.All(state.MatchesTotal))
                    continue;
                foreach (var entry in state.AmountEntries)
                {
                    var references = entry.Item3.Concat(state.MatchedWords.SelectMany(state.AmountLookup.Owner.GetLineAmount)).Distinct().ToArray();
                    var line = state.AmountLookup.Owner.Lines[entry.Item1];
                    // Writes the rate with confidence 0.82 and fills VAT category only if it was
                    // empty; both fields cite the combined, de-duplicated references.
                    state.AmountLookup.Owner.Lines[entry.Item1] = line with
                    {
                        VatRate = new DetectedField<decimal>(entry.Item2, 0.82, FieldStatus.Detected, DetectionMethod.RuleBased, string.Join(StringTable.GetText173(), references.Select(DelegateCache.Instance.EvidenceTextValue)), references, false, StringTable.GetText174()),
                        VatCategory = line.VatCategory.HasValue ? line.VatCategory : new DetectedField<string>(StringTable.GetText175(), 0.82, FieldStatus.Detected, DetectionMethod.RuleBased, string.Join(StringTable.GetText173(), references.Select(DelegateCache.Instance.EvidenceTextCopy)), references, false, StringTable.GetText176())
                    };
                }
            }
        }
        return resolver.Lines;
    }

    private static Invoice ApplyInvoiceTotals(DocumentAnalysis analysis, Invoice invoice)
    {
        // Page lines are grouped once and shared by reference between both amount lookups.
        ExtractionContext context = default;
        context.Analysis = analysis;
        context.Lines = LineExtractor.GroupPageLines(context.Analysis, false);
        return invoice with { Totals = invoice.Totals with { PrepaidAmount = LocateAmountEvidence(StringTable.GetText177(), invoice.Totals.PrepaidAmount, StringTable.GetText178(), ref context), PayableAmount = LocateAmountEvidence(StringTable.GetText179(), invoice.Totals.PayableAmount, StringTable.GetText180(), ref context) } };
    }
}

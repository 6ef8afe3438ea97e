/*
 * Nested helpers for the invoice extractor that judge where text sits on a page and whether
 * amounts agree. Each class keeps its inputs in fields (an anchor, a region tuple or a page) and
 * exposes instance methods that LINQ queries use as predicates and projections. Those fields must
 * be set before any method runs. Most tests compare bounds with small fixed tolerances.
 * ExtractionState.ResolveField ties them together: it picks a decimal field from labelled
 * candidate rows, either as one matching row or as a sum of grouped amount rows with evidence
 * taken from page elements.
 */
using System.Text.RegularExpressions;
using App.Strings;
using DateParsing;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Extraction;

public sealed partial class RuleBasedInvoiceExtractor : IInvoiceExtractor
{
    private sealed partial class PageEvidenceState
    {
        /// <summary>
        /// Reads Elements[0] as the row reference, so Elements must be non-empty. An element passes
        /// when its text matches the pattern, ignoring case, and its top is within 0.008 of that
        /// first element's top.
        /// </summary>
        internal bool IsHeaderAligned(TextElement element) =>
            Regex.IsMatch(element.Text, StringTable.StringSlot680(), RegexOptions.IgnoreCase)
            && Math.Abs(element.Bounds.Top - Elements[0].Bounds.Top) < 0.008;

        /// <summary>
        /// Region Item3 is the amount being tested. The method takes the distinct values that
        /// MatchedWords with that amount project to. It then checks that AmountEntries holding the
        /// same amount add up to that single value.
        /// </summary>
        internal bool MatchesTotal((double, double, decimal, TextElement, TextElement) region)
        {
            var filter = new AmountRowFilter { Region = region };
            // The ??= stores each delegate on first use, so later calls reuse the cached delegate
            // instead of building a new one.
            var matchedAmounts = MatchedWords
                .Where(filter.IsSameAmount)
                .Select(DelegateCache.MatchedNullableAmount ??= DelegateCache.Instance.MatchAmountNullable)
                .Distinct()
                .ToArray();
            // No value, several distinct values or a null value means the region can't be tied to
            // one amount, so the sum is never compared.
            if (matchedAmounts.Length != 1 || !matchedAmounts[0].HasValue)
            {
                return false;
            }

            var sum = AmountEntries
                .Where(filter.IsSameAmount)
                .Sum(AmountLookup.Owner.LineAmountSelector ??= AmountLookup.Owner.GetLineAmount);
            return sum == matchedAmounts[0];
        }
    }

    /// <summary>
    /// Tests whether a matched text lies just under an anchor cell and inside its column.
    /// </summary>
    private sealed class BelowAnchorFilter
    {
        /// <summary>
        /// Anchor must be assigned before IsBelowAnchor runs; null! only silences the compiler.
        /// </summary>
        public TextElement Anchor = null!;
        /// <summary>
        /// If RightLimit is left unset it stays 0, which rejects almost every candidate.
        /// </summary>
        public double RightLimit;

        /// <summary>
        /// Example: anchor top 0.40 and left 0.10. A candidate at top 0.42 passes, because 0.02
        /// &lt; 0.035. Its left may be as low as 0.092. Its right edge may reach RightLimit +
        /// 0.004. A candidate whose match failed is rejected first.
        /// </summary>
        internal bool IsBelowAnchor((TextElement, Match) candidate) =>
            candidate.Item2.Success
            && candidate.Item1.Bounds.Top > Anchor.Bounds.Top
            && candidate.Item1.Bounds.Top - Anchor.Bounds.Top < 0.035
            && candidate.Item1.Bounds.Left >= Anchor.Bounds.Left - 0.008
            && candidate.Item1.Bounds.Left + candidate.Item1.Bounds.Width <= RightLimit + 0.004;
    }

    private sealed class NetAmountFilter
    {
        public InvoiceLine Line = null!;
        public PageEvidenceState Totals = null!;

        /// <summary>
        /// True when any evidence for the line's net amount falls inside the region, tested by
        /// EvidenceRegionFilter.
        /// </summary>
        internal bool HasNetAmountEvidence((double, double, decimal, TextElement, TextElement) region)
        {
            var filter = new EvidenceRegionFilter { Owner = this, Region = region };
            return Line.NetAmount.Evidence.Any(filter.IsInRegion);
        }
    }

    private sealed class EvidenceRegionFilter
    {
        public (double, double, decimal, TextElement, TextElement) Region;
        public NetAmountFilter Owner = null!;

        /// <summary>
        /// Region Item1 and Item2 are the left and right bounds, with 0.004 slack on the right.
        /// Item5's top is the upper limit, so evidence must start strictly below that element. The
        /// page must be the one in Owner.Totals.AmountLookup.
        /// </summary>
        internal bool IsInRegion(EvidenceReference evidence) =>
            evidence.PageNumber == Owner.Totals.AmountLookup.Page.PageNumber
            && evidence.Bounds.Top > Region.Item5.Bounds.Top
            && evidence.Bounds.Left >= Region.Item1
            && evidence.Bounds.Left + evidence.Bounds.Width <= Region.Item2 + 0.004;
    }

    private sealed class AmountRowFilter
    {
        public (double, double, decimal, TextElement, TextElement) Region;

        /// <summary>
        /// A group value that doesn't parse counts as a non-match rather than an error.
        /// </summary>
        internal bool IsSameAmount((PositionedText, Match) candidate) =>
            TryParseAmount(candidate.Item2.Groups[StringTable.GetText172()].Value, out var amount) && amount == Region.Item3;

        /// <summary>
        /// Same amount test for lookup entries, which already hold a parsed decimal in Item2.
        /// </summary>
        internal bool IsSameAmount((int, decimal, EvidenceReference[]) entry) =>
            entry.Item2 == Region.Item3;
    }

    private sealed class EvidenceContext
    {
        public (PositionedText, Match) Pair;

        internal bool IsAnchorPage(DocumentPage page) => page.PageNumber == Pair.Item1.PageNumber;

        /// <summary>
        /// Returns every element on the given page whose top is within 0.008 of the pair's top. It
        /// doesn't check the page number itself; IsAnchorPage is the separate page test.
        /// </summary>
        internal IEnumerable<EvidenceReference> FindItemEvidence(DocumentPage page)
        {
            var mapper = new EvidenceMapper2 { Page = page };
            return mapper.Page.Elements.Where(IsAnchorRow).Select(mapper.ToEvidence);
        }

        internal bool IsAnchorRow(TextElement element) =>
            Math.Abs(element.Bounds.Top - Pair.Item1.Top) < 0.008;
    }

    private sealed class EvidenceMapper2
    {
        public DocumentPage Page = null!;

        /// <summary>
        /// Only an OCR source gives EvidenceType.Ocr; any other source is recorded as Native.
        /// </summary>
        internal EvidenceReference ToEvidence(TextElement element) =>
            new(Page.PageNumber, element.Bounds, element.Text, element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Native);
    }

    private sealed class AmountCandidateSearch
    {
        /// <summary>
        /// Pattern goes into the regex between the fixed prefix and suffix unescaped, so its
        /// characters act as regex syntax.
        /// </summary>
        public string Pattern = string.Empty;
        public (PositionedText, string, bool, decimal) Anchor;

        /// <summary>
        /// The match may fail; callers read Match.Success rather than getting null.
        /// </summary>
        internal (PositionedText, Match) ToRowMatch(PositionedText word) =>
            (word, Regex.Match(word.Text, StringTable.GetText311() + Pattern + StringTable.StringSlot681(), RegexOptions.IgnoreCase));

        internal bool IsRowPage(DocumentPage page) => page.PageNumber == Anchor.Item1.PageNumber;

        internal IEnumerable<TextElement> SelectRowElements(DocumentPage page) => page.Elements.Where(IsRowCell);

        /// <summary>
        /// A row cell must sit within 0.008 of the anchor's top and fit inside the anchor's
        /// horizontal span with 0.001 slack. Example: an anchor spanning 0.30–0.45 accepts a cell
        /// spanning 0.299–0.451.
        /// </summary>
        internal bool IsRowCell(TextElement element) =>
            Math.Abs(element.Bounds.Top - Anchor.Item1.Top) < 0.008
            && element.Bounds.Left >= Anchor.Item1.Left - 0.001
            && element.Bounds.Left + element.Bounds.Width <= Anchor.Item1.Right + 0.001;

        /// <summary>
        /// Takes the page number from the anchor, not from the element, so the elements should come
        /// from the anchor's page.
        /// </summary>
        internal EvidenceReference ToRowEvidence(TextElement element) =>
            new(Anchor.Item1.PageNumber, element.Bounds, element.Text, element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Native);
    }

    private sealed class ExtractionState
    {
        public IReadOnlyList<PositionedText> Words = [];
        public DocumentAnalysis Analysis = null!;
        /// <summary>
        /// Item1 is the label HasLabel compares; Item3 and Item4 feed CreateDetectedField for a
        /// single winning row.
        /// </summary>
        public List<(string, int, decimal, string)> Candidates = [];
        public List<(string, decimal, string, PositionedText, double)> AmountCandidates = [];

        /// <summary>
        /// Returns fallback when no candidate carries the label. For one specific label, the field
        /// can instead be built by summing amount rows. Otherwise exactly one distinct top-priority
        /// row must remain. If none or several remain, the result is fallback for one other label
        /// and Missing for every other label.
        /// </summary>
        internal DetectedField<decimal> ResolveField(string label, string fieldName, DetectedField<decimal> fallback)
        {
            var filter = new LabelledRowFilter { Label = label };
            filter.Candidates = Candidates.Where(filter.HasLabel).ToArray();
            if (filter.Candidates.Length == 0)
            {
                return fallback;
            }

            // The summed path needs every labelled candidate to pass the cached predicate and one
            // amount candidate per labelled row. All amount candidates must share a single key
            // value, and the cached numeric values must spread by less than 0.12.
            if (filter.Label == StringTable.GetText183()
                && filter.Candidates.All(DelegateCache.RowIsFirstLine ??= DelegateCache.Instance.BuildLabelParts)
                && AmountCandidates.Count == filter.Candidates.Length
                && AmountCandidates.Select(DelegateCache.RowItemIndex ??= DelegateCache.Instance.BuildLabelParts).Distinct().Count() == 1
                && AmountCandidates.Max(DelegateCache.RowWeight ??= DelegateCache.Instance.CandidateTextFirst)
                    - AmountCandidates.Min(DelegateCache.RowOffset ??= DelegateCache.Instance.DateSourceText) < 0.12)
            {
                var groups = AmountCandidates
                    .GroupBy(DelegateCache.RowDescription ??= DelegateCache.Instance.MatchAmountNullable)
                    .ToArray();
                // Summing needs at least two groups, each passing the cached group check. Only the
                // first row of each group is added.
                if (groups.Length > 1 && groups.All(DelegateCache.RowGroupHasSingleAmount ??= DelegateCache.Instance.BuildTaxBreakdown))
                {
                    var firstRows = groups
                        .Select(DelegateCache.RowGroupFirst ??= DelegateCache.Instance.RowGroupFirstItem)
                        .ToArray();
                    // Distinct drops repeated page/element pairs, so a cell shared by rows counts
                    // once in the evidence and the confidence.
                    var elements = firstRows
                        .SelectMany(row => GetPageElements(row))
                        .Distinct()
                        .ToArray();
                    var evidence = elements
                        .Select(DelegateCache.ElementEvidence ??= DelegateCache.Instance.BuildLabelParts)
                        .ToArray();
                    // Confidence is the lowest element confidence, capped at 0.82. Example: 0.9
                    // and 0.7 give 0.7, and no elements give 0.82.
                    var confidence = Math.Min(0.82, elements
                        .Select(DelegateCache.ElementConfidence ??= DelegateCache.Instance.CandidateTextFirst)
                        .DefaultIfEmpty(0.82)
                        .Min());
                    // The sum is marked Inferred with LineItemSum, and the text joins each first
                    // row's text with the separator.
                    return new DetectedField<decimal>(
                        firstRows.Sum(DelegateCache.RowAmountAlt ??= DelegateCache.Instance.CandidateWithParsedGroup),
                        confidence,
                        FieldStatus.Inferred,
                        DetectionMethod.LineItemSum,
                        string.Join(StringTable.GetText173(), firstRows.Select(DelegateCache.RowDescriptionAlt ??= DelegateCache.Instance.RowTextValue)),
                        evidence,
                        false,
                        fieldName);
                }
            }

            // Rows repeating the same cached key collapse, so duplicates of one value still count
            // as a single match.
            var distinctRows = filter.Candidates
                .Where(filter.IsMaxPriority)
                .DistinctBy(DelegateCache.RowUnitPrice ??= DelegateCache.Instance.DateSourceText)
                .ToArray();
            if (distinctRows.Length != 1)
            {
                return filter.Label == StringTable.GetText185()
                    ? fallback
                    : Detected.Missing<decimal>(fieldName);
            }

            return CreateDetectedField(Analysis, distinctRows[0].Item3, distinctRows[0].Item4, 0.84, fieldName);
        }

        /// <summary>
        /// Finds the pages AmountPageLocator accepts for the row and returns the elements it
        /// locates there, paired with page numbers.
        /// </summary>
        internal IEnumerable<(int, TextElement)> GetPageElements((string, decimal, string, PositionedText, double) row)
        {
            var locator = new AmountPageLocator { Region = row };
            return Analysis.Pages
                .Where(locator.IsOnRegionPage)
                .SelectMany(page => locator.FindRegionElements(page));
        }
    }

    private sealed class DescriptionLabelFilter
    {
        public DocumentPage Page = null!;
        public TextElement[] PageElements = [];

        /// <summary>
        /// Only native-text elements qualify. They qualify either by matching the first pattern
        /// alone, or by matching the second pattern with a matching element right beside them on
        /// the same line.
        /// </summary>
        internal bool IsDescriptionLabel(TextElement element)
        {
            var check = new RightAdjacencyCheck { Reference = element };
            return element.Source == TextElementSource.NativeText
                && (Regex.IsMatch(element.Text, StringTable.StringSlot682())
                    || Regex.IsMatch(element.Text, StringTable.StringSlot683()) && Page.Elements.Any(check.IsRightAdjacent));
        }

        /// <summary>
        /// Non-native or non-matching text is always standalone. Matching native text is excluded
        /// only when SameLineOverlapCheck finds a larger element right beside it.
        /// </summary>
        internal bool IsStandaloneText(TextElement element)
        {
            var check = new SameLineOverlapCheck { Reference = element };
            return element.Source != TextElementSource.NativeText
                || !Regex.IsMatch(element.Text, StringTable.StringSlot684())
                || !PageElements.Any(check.IsSameLineLeftOf);
        }
    }

    private sealed class PageElementPairer
    {
        public DocumentPage Page = null!;

        internal (int, TextElement) PairWithPage(TextElement element) => (Page.PageNumber, element);
    }

    private sealed class RightAdjacencyCheck
    {
        public TextElement Reference = null!;

        /// <summary>
        /// The neighbour must start at or after the reference's right edge, with a gap under 0.015
        /// and tops within 0.003. Example: a reference ending at 0.50 accepts a neighbour starting
        /// anywhere from 0.50 up to just before 0.515.
        /// </summary>
        internal bool IsRightAdjacent(TextElement element) =>
            Regex.IsMatch(element.Text, StringTable.StringSlot685())
            && Math.Abs(element.Bounds.Top - Reference.Bounds.Top) < 0.003
            && element.Bounds.Left >= Reference.Bounds.Left + Reference.Bounds.Width
            && element.Bounds.Left - Reference.Bounds.Left - Reference.Bounds.Width < 0.015;
    }

    private sealed class SameLineOverlapCheck
    {
        public TextElement Reference = null!;

        /// <summary>
        /// The reference must be under 65% of the other element's height and start in its lower
        /// part. It must also end before the other begins, with a gap under 0.02. Example: other at
        /// top 0.50 and height 0.02 needs a reference top between 0.509 and 0.52, with height under
        /// 0.013.
        /// </summary>
        internal bool IsSameLineLeftOf(TextElement other) =>
            Reference.Bounds.Height < other.Bounds.Height * 0.65
            && Reference.Bounds.Top > other.Bounds.Top + other.Bounds.Height * 0.45
            && Reference.Bounds.Top < other.Bounds.Top + other.Bounds.Height
            && Reference.Bounds.Left + Reference.Bounds.Width <= other.Bounds.Left
            && other.Bounds.Left - Reference.Bounds.Left - Reference.Bounds.Width < 0.02;
    }

    private sealed class FieldLocationFinder
    {
        public PositionedText Anchor = null!;
        public ExtractionState Resolver = null!;

        internal bool IsAnchorPage(DocumentPage page) => page.PageNumber == Anchor.PageNumber;

        /// <summary>
        /// Projects matching elements above the anchor into PositionedText; the page filter is the
        /// separate IsAnchorPage.
        /// </summary>
        internal IEnumerable<PositionedText> FindWords(DocumentPage page)
        {
            var projector = new WordProjector { Page = page };
            return projector.Page.Elements.Where(IsAboveAnchorLabel).Select(projector.ToWord);
        }

        internal bool IsAboveAnchorLabel(TextElement element) =>
            element.Bounds.Top < Anchor.Top
            && Regex.IsMatch(element.Text, StringTable.StringSlot686(), RegexOptions.IgnoreCase);

        /// <summary>
        /// Both conditions must hold. First, a word on the anchor's row must be right-aligned with
        /// the candidate. Second, the candidate's page must show matching text in the column just
        /// below it.
        /// </summary>
        internal bool HasAnchorOnPage(PositionedText word)
        {
            var check = new ColumnAlignmentCheck { Finder = this, Candidate = word };
            return Resolver.Words.Any(check.IsAlignedWith)
                && Resolver.Analysis.Pages.Where(check.IsCandidatePage).Any(check.HasAlignedText);
        }

        internal bool IsSameRowAnchor(PositionedText word) =>
            word.PageNumber == Anchor.PageNumber
            && Math.Abs(word.Top - Anchor.Top) < 0.008
            && word.Left >= Anchor.Right
            && Regex.IsMatch(word.Text, StringTable.StringSlot687());

        /// <summary>
        /// Accepts words up to 0.05 below the anchor whose left edge is within 0.035 of the
        /// anchor's.
        /// </summary>
        internal bool IsNextRowBelow(PositionedText word) =>
            word.PageNumber == Anchor.PageNumber
            && word.Top > Anchor.Top
            && word.Top - Anchor.Top < 0.05
            && Math.Abs(word.Left - Anchor.Left) < 0.035;

        /// <summary>
        /// Same as IsSameRowAnchor, except that the text is trimmed and rewritten by the
        /// replacement pattern first, and case is ignored.
        /// </summary>
        internal bool IsAnchorRowNormalized(PositionedText word) =>
            word.PageNumber == Anchor.PageNumber
            && Math.Abs(word.Top - Anchor.Top) < 0.008
            && word.Left >= Anchor.Right
            && Regex.IsMatch(
                Regex.Replace(word.Text.Trim(), StringTable.GetText194(), StringTable.GetText156()),
                StringTable.StringSlot687(),
                RegexOptions.IgnoreCase);
    }

    private sealed class WordProjector
    {
        public DocumentPage Page = null!;

        /// <summary>
        /// The right edge is worked out as left plus width.
        /// </summary>
        internal PositionedText ToWord(TextElement element) =>
            new(Page.PageNumber, element.Bounds.Left, element.Bounds.Top, element.Bounds.Left + element.Bounds.Width, element.Text);
    }

    private sealed class ColumnAlignmentCheck
    {
        public PositionedText Candidate = null!;
        public FieldLocationFinder Finder = null!;

        /// <summary>
        /// Right edges are compared, not left edges, because the candidate is matched by its right
        /// alignment.
        /// </summary>
        internal bool IsAlignedWith(PositionedText word) =>
            word.PageNumber == Finder.Anchor.PageNumber
            && Math.Abs(word.Top - Finder.Anchor.Top) < 0.008
            && Math.Abs(word.Right - Candidate.Right) < 0.015
            && Regex.IsMatch(word.Text, StringTable.StringSlot687());

        internal bool IsCandidatePage(DocumentPage page) => page.PageNumber == Candidate.PageNumber;

        internal bool HasAlignedText(DocumentPage page)
        {
            // Column elements are ordered by the two cached keys and joined with the separator
            // before the single regex test, so text split across cells can still match.
            var columnText = string.Join(
                StringTable.GetText115(),
                page.Elements
                    .Where(IsInColumn)
                    .OrderBy(DelegateCache.ElementHeight ??= DelegateCache.Instance.ElementTopAlt)
                    .ThenBy(DelegateCache.ElementWidth ??= DelegateCache.Instance.ElementLeftAltCopy)
                    .Select(DelegateCache.ElementTextAlt ??= DelegateCache.Instance.ElementTextCopy));
            return Regex.IsMatch(columnText, StringTable.StringSlot688(), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Only elements starting below the candidate by less than 0.03 and within its span, ±0.01,
        /// count.
        /// </summary>
        internal bool IsInColumn(TextElement element) =>
            element.Bounds.Top > Candidate.Top
            && element.Bounds.Top - Candidate.Top < 0.03
            && element.Bounds.Left >= Candidate.Left - 0.01
            && element.Bounds.Left + element.Bounds.Width <= Candidate.Right + 0.01;
    }

    private sealed class AmountMatch
    {
        public decimal Amount;

        /// <summary>
        /// True when any match in the word parses to exactly Amount; matches that fail to parse are
        /// skipped.
        /// </summary>
        internal bool ContainsAmount(PositionedText word) =>
            Regex.Matches(word.Text, StringTable.StringSlot689(), RegexOptions.IgnoreCase).Any(IsAmountMatch);

        internal bool IsAmountMatch(Match match) =>
            TryParseAmount(match.Groups[StringTable.StringSlot690()].Value, out var amount) && amount == Amount;
    }

    private sealed partial class LabelledRowFilter
    {
        public string Label = string.Empty;
        public (string, int, decimal, string)[] Candidates = [];

        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive.
        /// </summary>
        internal bool HasLabel((string, int, decimal, string) row) => row.Item1 == Label;
    }
}

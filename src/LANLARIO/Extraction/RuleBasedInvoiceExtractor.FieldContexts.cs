/*
 * Supplies the small closure objects that the rule-based invoice extractor passes to LINQ as
 * predicates and projections. Each class captures an anchor row, page, party or pattern in public
 * fields, and its instance methods are passed as method groups to Where, Select, Any or Min. Most
 * of them decide by geometry on PositionedText and TextElement bounds: a Top difference under
 * 0.008 is treated as the same line, and other fixed tolerances limit how far away a neighbour may
 * sit. Fields are read without null checks, so they must be set before a method is used. Several
 * classes cache their default band test in a delegate field with ??=, so a caller can set that
 * field beforehand to replace it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using App.Strings;
using DateParsing;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Extraction;

public sealed partial class RuleBasedInvoiceExtractor : IInvoiceExtractor
{
    private sealed partial class LabelledRowFilter
    {
        /// <summary>
        /// Keeps a candidate only if its Item2 equals the highest Item2 in Candidates, so ties
        /// survive: with priorities 2, 5 and 5, both 5s pass. The maximum is recomputed on every
        /// call, once per candidate tested.
        /// </summary>
        internal bool IsMaxPriority((string, int, decimal, string) candidate)
        {
            return candidate.Item2 == Candidates.Max(item => item.Item2);
        }
    }

    /// <summary>
    /// Picks out page elements that lie on the same line as a region and between the region's left
    /// edge and a separate right bound.
    /// </summary>
    private sealed class AmountPageLocator
    {
        /// <summary>
        /// Item4 supplies the page, Top and Left of the region, and Item5 is used as its right
        /// edge.
        /// </summary>
        public (string, decimal, string, PositionedText, double) Region;
        /// <summary>
        /// When left null, it is filled with IsInRegionBand on first use and then reused. A caller
        /// may set it first to replace the band test.
        /// </summary>
        public Func<TextElement, bool> ElementPredicate;

        internal bool IsOnRegionPage(DocumentPage page)
        {
            return page.PageNumber == Region.Item4.PageNumber;
        }

        internal IEnumerable<(int, TextElement)> FindRegionElements(DocumentPage page)
        {
            var pairer = new PageElementPairer { Page = page };
            // The page number is not compared here, because IsOnRegionPage does that. Matching
            // elements are projected through PageElementPairer.PairWithPage.
            return pairer.Page.Elements.Where(ElementPredicate ??= IsInRegionBand).Select(pairer.PairWithPage);
        }

        /// <summary>
        /// Example: with Region.Item4 at Top 0.300 and Left 0.60 and Item5 at 0.80, an element at
        /// Top 0.305, Left 0.62 and width 0.15 ends at 0.77 and passes. With width 0.19 it ends at
        /// 0.81, beyond 0.801, and fails. The 0.001 slack absorbs rounding at both edges.
        /// </summary>
        internal bool IsInRegionBand(TextElement element)
        {
            return Math.Abs(element.Bounds.Top - Region.Item4.Top) < 0.008
                   && element.Bounds.Left >= Region.Item4.Left - 0.001
                   && element.Bounds.Left + element.Bounds.Width <= Region.Item5 + 0.001;
        }
    }

    /// <summary>
    /// Holds the payment information that BicLineContext reads the IBAN from.
    /// </summary>
    private sealed class PaymentContext
    {
        public PaymentInformation Payment;
    }

    private sealed class BicLineContext
    {
        public PositionedText AnchorWord;
        public PaymentContext Context;

        /// <summary>
        /// True when a row on the anchor's page matches the label pattern, has a Top smaller than
        /// the anchor's by less than 0.04, and starts within 0.04 of the anchor's Left.
        /// </summary>
        internal bool IsLabelAboveMatch(PositionedText row)
        {
            return row.PageNumber == AnchorWord.PageNumber
                   && Regex.IsMatch(row.Text, StringTable.StringSlot691(), RegexOptions.IgnoreCase)
                   && AnchorWord.Top > row.Top
                   && AnchorWord.Top - row.Top < 0.04
                   && Math.Abs(AnchorWord.Left - row.Left) < 0.04;
        }

        /// <summary>
        /// True when a row on the anchor's page is within 0.015 in Top and, after both texts pass
        /// through the same regex replacement, contains the IBAN as an ordinal substring. It reads
        /// Context.Payment.Iban.Value, so Context must be set.
        /// </summary>
        internal bool IsIbanRowMatch(PositionedText row)
        {
            return row.PageNumber == AnchorWord.PageNumber
                   && Math.Abs(row.Top - AnchorWord.Top) < 0.015
                   && Regex.Replace(row.Text, StringTable.GetText258(), StringTable.GetText156())
                       .Contains(Regex.Replace(Context.Payment.Iban.Value, StringTable.GetText258(), StringTable.GetText156()), StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Matches elements against SearchText either exactly or as a substring, both ignoring case.
    /// </summary>
    private sealed class ElementFinder
    {
        public string SearchText;
        public Func<TextElement, bool> ExactMatchFilter;
        public Func<TextElement, bool> ContainsMatchFilter;

        /// <summary>
        /// Only the element text is trimmed, so SearchText must already be trimmed for an exact
        /// match to succeed.
        /// </summary>
        internal bool MatchesExactText(TextElement element)
        {
            return string.Equals(element.Text.Trim(), SearchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The test is untrimmed and case-insensitive, so "Total" also matches inside "Subtotal".
        /// </summary>
        internal bool ContainsText(TextElement element)
        {
            return element.Text.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed class KeywordBelowMatcher
    {
        public PositionedText Anchor;

        /// <summary>
        /// True for a row on the anchor's page whose Top is smaller than the anchor's by under
        /// 0.045, whose Left is within 0.06 of the anchor's, and whose text matches the keyword
        /// pattern.
        /// </summary>
        internal bool IsBelowAnchorKeyword(PositionedText row)
        {
            return row.PageNumber == Anchor.PageNumber
                   && Anchor.Top > row.Top
                   && Anchor.Top - row.Top < 0.045
                   && Math.Abs(row.Left - Anchor.Left) < 0.06
                   && Regex.IsMatch(row.Text, StringTable.StringSlot692(), RegexOptions.IgnoreCase);
        }
    }

    private sealed class ColumnNeighborFilter
    {
        public PositionedText Anchor;

        /// <summary>
        /// Accepts rows on the anchor's page whose Top is smaller than the anchor's by more than
        /// 0.008, which leaves out the anchor's own line. Rows whose text matches the label pattern
        /// are rejected.
        /// </summary>
        internal bool IsBelowNonLabelWord(PositionedText row)
        {
            return row.PageNumber == Anchor.PageNumber
                   && row.Top < Anchor.Top - 0.008
                   && !Regex.IsMatch(row.Text, StringTable.StringSlot693(), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Looks only at the page before the anchor's (PageNumber − 1) and only at rows with Top
        /// above 0.7, again rejecting label-pattern rows. For an anchor on page 1 it looks for page
        /// 0.
        /// </summary>
        internal bool IsLeftColumnNonLabel(PositionedText row)
        {
            return row.PageNumber == Anchor.PageNumber - 1
                   && row.Top > 0.7
                   && !Regex.IsMatch(row.Text, StringTable.StringSlot693(), RegexOptions.IgnoreCase);
        }
    }

    /// <summary>
    /// Tests rows against Pattern and reads a field value from a row. Words is also the word list
    /// that AnchorProximityPicker scans for competing labels.
    /// </summary>
    private sealed class PatternFieldExtractor
    {
        public Regex Pattern;
        public IReadOnlyList<PositionedText> Words;
        public DocumentAnalysis Analysis;
        public Func<PositionedText, bool> WordPredicate;

        internal bool MatchesPattern(PositionedText row)
        {
            return Pattern.IsMatch(row.Text);
        }

        /// <summary>
        /// Parses with InvoiceNumberLinePattern() rather than the Pattern field, so a row selected
        /// by MatchesPattern is parsed by a different regex.
        /// </summary>
        internal DetectedField<string> ExtractDetectedValue(PositionedText row)
        {
            return DetectStringField(Analysis, row.Text, InvoiceNumberLinePattern(), StringTable.GetText249());
        }
    }

    private sealed class AnchorProximityPicker
    {
        public PositionedText Anchor;
        public PatternFieldExtractor FieldExtractor;

        /// <summary>
        /// Accepts two placements. The first is on the anchor's line (Top within 0.008), starting
        /// at or after its right edge by less than 0.45. The second has a greater Top by under 0.04
        /// and a Left within 0.035 of the anchor's Left.
        /// </summary>
        internal bool IsNearAnchor(PositionedText row)
        {
            return row.PageNumber == Anchor.PageNumber
                   && (Math.Abs(row.Top - Anchor.Top) < 0.008 && row.Left >= Anchor.Right && row.Left - Anchor.Right < 0.45
                       || row.Top > Anchor.Top && row.Top - Anchor.Top < 0.04 && Math.Abs(row.Left - Anchor.Left) < 0.035);
        }

        /// <summary>
        /// Rejects a candidate when Words holds another label-pattern row between the anchor and
        /// the candidate on the same line. That way a value behind a different label is not claimed
        /// for this anchor.
        /// </summary>
        internal bool HasNoCloserCandidate(PositionedText row)
        {
            var filter = new CompetingCandidateFilter { Picker = this, Candidate = row };
            return !FieldExtractor.Words.Any(filter.IsCompetingLabel);
        }

        /// <summary>
        /// Sums the Top gap and the gap from the anchor's right edge to the row's Left. Example:
        /// with the anchor at Top 0.20 and Right 0.30, a same-line row at Left 0.35 scores 0.05,
        /// while a row at Top 0.23 and Left 0.12 scores 0.03 + 0.18 = 0.21.
        /// </summary>
        internal double DistanceToAnchor(PositionedText row)
        {
            return Math.Abs(row.Top - Anchor.Top) + Math.Abs(row.Left - Anchor.Right);
        }
    }

    private sealed class CompetingCandidateFilter
    {
        public PositionedText Candidate;
        public AnchorProximityPicker Picker;

        /// <summary>
        /// A competitor must differ from the anchor and sit on the candidate's line (Top within
        /// 0.008). It must also start after the anchor's right edge, end at or before the
        /// candidate's Left, and match the label pattern.
        /// </summary>
        internal bool IsCompetingLabel(PositionedText row)
        {
            return row != Picker.Anchor
                   && row.PageNumber == Picker.Anchor.PageNumber
                   && Math.Abs(row.Top - Candidate.Top) < 0.008
                   && row.Left > Picker.Anchor.Right
                   && row.Right <= Candidate.Left
                   && Regex.IsMatch(row.Text, StringTable.StringSlot694(), RegexOptions.IgnoreCase);
        }
    }

    private sealed class PartyResolutionContext
    {
        public IReadOnlyList<PositionedText> Rows;
        public Party FirstParty;
        public Party SecondParty;
        public (string, PositionedText, string)[] LabeledRows;
        public string LabelText;

        /// <summary>
        /// A null row yields GetText256, and a row matching the pattern yields GetText125 without
        /// consulting party positions. Every other row goes to ClassifyNearestParty with the
        /// parties in FirstParty, SecondParty order.
        /// </summary>
        internal string ResolveRowValue(PositionedText row)
        {
            if (row is null)
            {
                return StringTable.GetText256();
            }
            if (Regex.IsMatch(row.Text, StringTable.StringSlot695(), RegexOptions.IgnoreCase))
            {
                return StringTable.GetText125();
            }
            return ClassifyNearestParty(row, Rows, FirstParty, SecondParty);
        }

        /// <summary>
        /// Reorders the tuple to (label, row, resolution) and drops the candidate's middle string.
        /// </summary>
        internal (string, PositionedText, string) ToResolvedRow((string, string, PositionedText) candidate)
        {
            return (candidate.Item1, candidate.Item3, ResolveRowValue(candidate.Item3));
        }

        /// <summary>
        /// Compares the label with LabeledRows[0] ignoring case and requires the GetText125
        /// resolution. LabeledRows must be non-empty, or the indexing throws.
        /// </summary>
        internal bool IsFirstRowLabel((string, PositionedText, string) candidate)
        {
            return candidate.Item1.Equals(LabeledRows[0].Item1, StringComparison.OrdinalIgnoreCase)
                   && candidate.Item3 == StringTable.GetText125();
        }

        internal bool MatchesLabelName((string, string, PositionedText) candidate)
        {
            return candidate.Item1.Equals(LabelText, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed class LineSplitContext
    {
        public PositionedText Row;

        /// <summary>
        /// Attaches the one captured Row to every pair, so all pairs found in a row share that
        /// row's position.
        /// </summary>
        internal (string, string, PositionedText) ToLabeledRow((string, string) match)
        {
            return (match.Item1, match.Item2, Row);
        }
    }

    private sealed class LabelNameMatcher
    {
        public (string, string) LabelKey;

        /// <summary>
        /// Compares only Item1 of the candidate with Item1 of LabelKey, ignoring case. The other
        /// parts are not checked.
        /// </summary>
        internal bool MatchesLabel((string, string, PositionedText) candidate)
        {
            return candidate.Item1.Equals(LabelKey.Item1, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed class AmountComparisonContext
    {
        public IReadOnlyList<PositionedText> Rows;
        public PositionedText Anchor;

        /// <summary>
        /// Returns the smallest distance from the anchor to a row in the band that mentions the
        /// party's name or street. When no row qualifies it returns positive infinity, so that
        /// party loses any Min comparison instead of Min throwing on an empty sequence.
        /// </summary>
        internal double GetNearestPartyDistance(Party party)
        {
            var matcher = new PartyMentionMatcher { Party = party };
            return Rows
                .Where(matcher.MentionsPartyName)
                .Where(IsInPartyBand)
                .Select(ComputePartyDistance)
                .DefaultIfEmpty(double.PositiveInfinity)
                .Min();
        }

        /// <summary>
        /// The band is the same page, a row Top at most 0.007 greater than the anchor's and less
        /// than 0.14 smaller, and a Left within 0.12.
        /// </summary>
        internal bool IsInPartyBand(PositionedText row)
        {
            return row.PageNumber == Anchor.PageNumber
                   && Anchor.Top - row.Top >= -0.007
                   && Anchor.Top - row.Top < 0.14
                   && Math.Abs(Anchor.Left - row.Left) < 0.12;
        }

        /// <summary>
        /// A row whose Top is greater than the anchor's (allowed up to 0.007) adds no vertical
        /// term. Example: with the anchor at Top 0.50 and Left 0.10, a row at Top 0.42 and Left
        /// 0.15 gives 0.08 + 0.05 = 0.13, and one at Top 0.505 and Left 0.10 gives 0.
        /// </summary>
        internal double ComputePartyDistance(PositionedText row)
        {
            return Math.Max(0d, Anchor.Top - row.Top) + Math.Abs(Anchor.Left - row.Left);
        }
    }

    private sealed class PartyMentionMatcher
    {
        public Party Party;

        internal bool MentionsPartyName(PositionedText row)
        {
            // Both sides go through NormalizeText2 before the substring test. The name is tried
            // first and the street only when the name test fails, each only if that field has a
            // value.
            return Party.Name.HasValue && NormalizeText2(row.Text).Contains(NormalizeText2(Party.Name.Value))
                   || Party.Address.Street.HasValue && NormalizeText2(row.Text).Contains(NormalizeText2(Party.Address.Street.Value));
        }
    }

    /// <summary>
    /// Runs the same line-band evidence search as AmountPageLocator, but takes the right bound from
    /// Anchor.Right.
    /// </summary>
    private sealed class EvidenceBandFinder
    {
        public PositionedText Anchor;
        public Func<TextElement, bool> ElementPredicate;

        internal bool IsOnAnchorPage(DocumentPage page)
        {
            return page.PageNumber == Anchor.PageNumber;
        }

        internal IEnumerable<EvidenceReference> FindEvidenceOnPage(DocumentPage page)
        {
            var mapper = new EvidenceMapper { Page = page };
            // ElementPredicate is filled with IsInAnchorBand on first use. The page number is not
            // checked here, because IsOnAnchorPage does that.
            return mapper.Page.Elements.Where(ElementPredicate ??= IsInAnchorBand).Select(mapper.ToEvidence);
        }

        internal bool IsInAnchorBand(TextElement element)
        {
            return Math.Abs(element.Bounds.Top - Anchor.Top) < 0.008
                   && element.Bounds.Left >= Anchor.Left - 0.001
                   && element.Bounds.Left + element.Bounds.Width <= Anchor.Right + 0.001;
        }
    }

    private sealed class EvidenceMapper
    {
        public DocumentPage Page;

        /// <summary>
        /// OCR-sourced elements become EvidenceType.Ocr and any other source becomes
        /// EvidenceType.Text. The page number comes from the mapped page.
        /// </summary>
        internal EvidenceReference ToEvidence(TextElement element)
        {
            return new EvidenceReference(Page.PageNumber, element.Bounds, element.Text,
                element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Text);
        }
    }

    /// <summary>
    /// Classifies candidate rows against the buyer and seller, which are passed to
    /// ClassifyNearestParty in that order by every method.
    /// </summary>
    private sealed class IbanResolutionContext
    {
        public IReadOnlyList<PositionedText> Rows;
        public Party BuyerParty;
        public Party SellerParty;
        public (string, string, PositionedText)[] LabelRows;

        /// <summary>
        /// True when the row classifies as GetText257 or GetText256. The two overloads differ only
        /// in where the row sits in the tuple.
        /// </summary>
        internal bool IsPlaceholderRow((string, PositionedText) candidate)
        {
            var status = ClassifyNearestParty(candidate.Item2, Rows, BuyerParty, SellerParty);
            return status == StringTable.GetText257() || status == StringTable.GetText256();
        }

        internal bool IsPlaceholderRow((string, string, PositionedText) candidate)
        {
            var status = ClassifyNearestParty(candidate.Item3, Rows, BuyerParty, SellerParty);
            return status == StringTable.GetText257() || status == StringTable.GetText256();
        }

        /// <summary>
        /// Unlike PartyResolutionContext.IsFirstRowLabel, this label comparison is ordinal and
        /// case-sensitive. LabelRows must be non-empty.
        /// </summary>
        internal bool MatchesFirstLabel((string, string, PositionedText) candidate)
        {
            return candidate.Item1 == LabelRows[0].Item1
                   && ClassifyNearestParty(candidate.Item3, Rows, BuyerParty, SellerParty) == StringTable.GetText125();
        }
    }

    private sealed class RegexMatchContext
    {
        public PositionedText MatchRow;

        /// <summary>
        /// Pairs the matched text with the row it came from, so its position stays available.
        /// </summary>
        internal (string, PositionedText) ToLabelMatch(Match match)
        {
            return (match.Value, MatchRow);
        }
    }

    private sealed class DueDateEvidenceCollector
    {
        public PaymentInformation Payment;
        public DocumentAnalysis Analysis;

        /// <summary>
        /// A candidate without a value counts as different without Payment.DueDate being read.
        /// Otherwise the two dates are compared.
        /// </summary>
        internal bool IsDifferentDueDate((DetectedField<DateOnly>, PositionedText, PositionedText) candidate)
        {
            return !candidate.Item1.HasValue || candidate.Item1.Value != Payment.DueDate.Value;
        }

        /// <summary>
        /// Restricts the search to the row's page and returns the elements on its line within its
        /// horizontal span.
        /// </summary>
        internal IEnumerable<EvidenceReference> FindPageEvidence(PositionedText row)
        {
            var finder = new AnchorBandEvidenceFinder { Anchor = row };
            return Analysis.Pages.Where(finder.IsOnAnchorPage).SelectMany(finder.FindElementsInBand);
        }

        /// <summary>
        /// Applies the same page filter and band test as FindPageEvidence. It maps with the page's
        /// own number, which equals the row's page after filtering, so both methods produce
        /// matching references.
        /// </summary>
        internal IEnumerable<EvidenceReference> FindDueDateEvidence(PositionedText row)
        {
            var collector = new BandEvidenceCollector { Anchor = row };
            return Analysis.Pages.Where(collector.IsOnAnchorPage).SelectMany(collector.FindBandEvidence);
        }
    }

    private sealed class DueDateCandidate
    {
        public PositionedText Row;
        public Func<TextElement, bool> ElementPredicate;

        internal bool IsOnRowPage(DocumentPage page)
        {
            return page.PageNumber == Row.PageNumber;
        }

        /// <summary>
        /// Returns a copy of the page that holds only the elements in the band. The page passed in
        /// keeps its Elements.
        /// </summary>
        internal DocumentPage WithElementsInRowBand(DocumentPage page)
        {
            return page with { Elements = page.Elements.Where(ElementPredicate ??= IsInRowBand).ToArray() };
        }

        /// <summary>
        /// The band takes elements whose Top is greater than the row's by under 0.04. They must
        /// start no more than 0.012 left of the row's Left and end no more than 0.025 past its
        /// Right.
        /// </summary>
        internal bool IsInRowBand(TextElement element)
        {
            return element.Bounds.Top > Row.Top
                   && element.Bounds.Top - Row.Top < 0.04
                   && element.Bounds.Left >= Row.Left - 0.012
                   && element.Bounds.Left + element.Bounds.Width <= Row.Right + 0.025;
        }
    }

    private sealed class AnchorBandEvidenceFinder
    {
        public PositionedText Anchor;
        public Func<TextElement, bool> ElementPredicate;
        public Func<TextElement, EvidenceReference> EvidenceSelector;

        internal bool IsOnAnchorPage(DocumentPage page)
        {
            return page.PageNumber == Anchor.PageNumber;
        }

        internal IEnumerable<EvidenceReference> FindElementsInBand(DocumentPage page)
        {
            // Both delegates are cached on first use. Evidence takes the anchor's page number, not
            // the page's.
            return page.Elements.Where(ElementPredicate ??= IsInAnchorBand).Select(EvidenceSelector ??= ToEvidenceReference);
        }

        internal bool IsInAnchorBand(TextElement element)
        {
            return Math.Abs(element.Bounds.Top - Anchor.Top) < 0.008
                   && element.Bounds.Left >= Anchor.Left - 0.001
                   && element.Bounds.Left + element.Bounds.Width <= Anchor.Right + 0.001;
        }

        internal EvidenceReference ToEvidenceReference(TextElement element)
        {
            return new EvidenceReference(Anchor.PageNumber, element.Bounds, element.Text,
                element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Text);
        }
    }

    private sealed class SameRowMatchFinder
    {
        public PositionedText Anchor;
        public Func<PositionedText, bool> RowPredicate;

        internal bool IsSameRowLabel(PositionedText row)
        {
            // Requires the same line as the anchor (Top within 0.008), a start at or after its
            // right edge, and a match with the label pattern.
            return row.PageNumber == Anchor.PageNumber
                   && Math.Abs(row.Top - Anchor.Top) < 0.008
                   && row.Left >= Anchor.Right
                   && Regex.IsMatch(row.Text, StringTable.StringSlot696(), RegexOptions.IgnoreCase);
        }

        internal bool IsBelowRelatedRow(PositionedText row)
        {
            // Beyond requiring the same page and a greater Top, proximity is decided by IsNearby.
            return row.PageNumber == Anchor.PageNumber && row.Top > Anchor.Top && IsNearby(row, Anchor);
        }
    }

    private sealed class BandEvidenceCollector
    {
        public PositionedText Anchor;
        public Func<TextElement, bool> ElementPredicate;

        internal bool IsOnAnchorPage(DocumentPage page)
        {
            return page.PageNumber == Anchor.PageNumber;
        }

        internal IEnumerable<EvidenceReference> FindBandEvidence(DocumentPage page)
        {
            var mapper = new PageEvidenceMapper { Page = page };
            // ElementPredicate caches IsInAnchorBand, and the page filter comes from
            // IsOnAnchorPage.
            return mapper.Page.Elements.Where(ElementPredicate ??= IsInAnchorBand).Select(mapper.ToEvidence);
        }

        internal bool IsInAnchorBand(TextElement element)
        {
            return Math.Abs(element.Bounds.Top - Anchor.Top) < 0.008
                   && element.Bounds.Left >= Anchor.Left - 0.001
                   && element.Bounds.Left + element.Bounds.Width <= Anchor.Right + 0.001;
        }
    }

    private sealed class PageEvidenceMapper
    {
        public DocumentPage Page;

        internal EvidenceReference ToEvidence(TextElement element)
        {
            return new EvidenceReference(Page.PageNumber, element.Bounds, element.Text,
                element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Text);
        }
    }

    /// <summary>
    /// Bundles the patterns, rows and cells used for date extraction. Its methods serve as
    /// delegates, and DateAnchorNeighborFilter and DateMatchExtractor read its fields.
    /// </summary>
    private sealed class DateFieldExtractor
    {
        public IReadOnlyList<PositionedText> Rows;
        public DocumentAnalysis Analysis;
        public Regex PrimaryDatePattern;
        public Regex SecondaryDatePattern;
        public PositionedText[] Cells;
        public Regex DueDatePattern;
        public Regex IssueDatePattern;
        public bool AllowAnyPosition;
        public (PositionedText, DetectedField<DateOnly>) DateAnchor;
        public Func<PositionedText, IEnumerable<PositionedText>> NearbyCellsSelector;
        public Func<PositionedText, DetectedField<DateOnly>> RowDateParser;
        public Func<TextElement, bool> DateBandPredicate;

        internal bool IsNotHeaderOrFooter(PositionedText row)
        {
            // Excludes rows for which HasOrderNumberContext or HasAlignedTotalsLabel holds when
            // checked against all Rows.
            return !HasOrderNumberContext(row, Rows) && !HasAlignedTotalsLabel(row, Rows);
        }

        internal DetectedField<DateOnly> ParseDateMatch(Match match)
        {
            // Re-parses just the matched substring with the primary pattern.
            // ParseAlternateDateMatch does the same with the secondary pattern.
            return DetectDateField(Analysis, match.Value, PrimaryDatePattern, StringTable.GetText137());
        }

        internal DetectedField<DateOnly> ParseAlternateDateMatch(Match match)
        {
            return DetectDateField(Analysis, match.Value, SecondaryDatePattern, StringTable.GetText137());
        }

        internal DetectedField<DateOnly> ParseRowDate(PositionedText row)
        {
            // Builds a new Regex from GetText269 on every call.
            return DetectDateField(Analysis, row.Text, new Regex(StringTable.GetText269()), StringTable.GetText137());
        }

        /// <summary>
        /// Returns the due-date cells placed next to the row, as judged by
        /// DateAnchorNeighborFilter.
        /// </summary>
        internal IEnumerable<PositionedText> FindNearbyDateCells(PositionedText row)
        {
            var filter = new DateAnchorNeighborFilter { Extractor = this, Anchor = row };
            return Cells.Where(filter.IsNearDateAnchor);
        }

        internal DetectedField<DateOnly> ParseDateFromRow(PositionedText row)
        {
            return DetectDateField(Analysis, row.Text, DueDatePattern, StringTable.GetText137());
        }

        /// <summary>
        /// A row qualifies when it matches the due or issue pattern and does not itself match the
        /// label pattern. Unless AllowAnyPosition is set, it must also be on page 1 with Top below
        /// 0.5 if it matches the issue pattern, or below 0.45 otherwise. Even then it is rejected
        /// if any cell is a neighbouring label. Example: a due-pattern row on page 1 at Top 0.47
        /// fails, but passes if it also matches the issue pattern.
        /// </summary>
        internal bool IsDateLabelRow(PositionedText row)
        {
            var filter = new DateLabelNeighborFilter { Anchor = row };
            if ((DueDatePattern.IsMatch(filter.Anchor.Text) || IssueDatePattern.IsMatch(filter.Anchor.Text))
                && (AllowAnyPosition || filter.Anchor.PageNumber == 1 && filter.Anchor.Top < (IssueDatePattern.IsMatch(filter.Anchor.Text) ? 0.5 : 0.45))
                && !Regex.IsMatch(filter.Anchor.Text, StringTable.StringSlot697(), RegexOptions.IgnoreCase))
            {
                return !Cells.Any(filter.IsDateLabelNeighbor);
            }
            return false;
        }

        internal (PositionedText, DetectedField<DateOnly>) PairRowWithDate(PositionedText row)
        {
            // When both patterns match the text, the due-date pattern is used.
            return (row, DetectDateField(Analysis, row.Text, DueDatePattern.IsMatch(row.Text) ? DueDatePattern : IssueDatePattern, StringTable.GetText137()));
        }

        internal bool IsOnDatePage(DocumentPage page)
        {
            return page.PageNumber == DateAnchor.Item1.PageNumber;
        }

        internal IEnumerable<EvidenceReference> FindDateEvidence(DocumentPage page)
        {
            var mapper = new DatePageEvidenceMapper { Page = page };
            // DateBandPredicate caches IsInDateBand on first use.
            return mapper.Page.Elements.Where(DateBandPredicate ??= IsInDateBand).Select(mapper.ToEvidence);
        }

        internal bool IsInDateBand(TextElement element)
        {
            // Uses the DateAnchor row's line and horizontal span, with the same 0.008 and 0.001
            // tolerances as the other bands.
            return Math.Abs(element.Bounds.Top - DateAnchor.Item1.Top) < 0.008
                   && element.Bounds.Left >= DateAnchor.Item1.Left - 0.001
                   && element.Bounds.Left + element.Bounds.Width <= DateAnchor.Item1.Right + 0.001;
        }
    }

    private sealed class DateMatchExtractor
    {
        public Regex DatePattern;
        public DateFieldExtractor Extractor;

        internal IEnumerable<Match> FindDateMatches(string text)
        {
            // Returns every match of DatePattern in the text, in order.
            return DatePattern.Matches(text);
        }

        internal DetectedField<DateOnly> ParseMatchedDate(Match match)
        {
            // Parses with the same DatePattern that found the match, against the extractor's
            // Analysis.
            return DetectDateField(Extractor.Analysis, match.Value, DatePattern, StringTable.GetText137());
        }
    }

    private sealed class FallbackContext
    {
        public string Pattern;
        public DateFieldExtractor Extractor;

        internal bool MatchesPatternRow(PositionedText row)
        {
            // The pattern string is matched ignoring case. Only when it equals GetText142 exactly
            // is the row also limited to page 1 with Top below 0.5.
            return Regex.IsMatch(row.Text, Pattern, RegexOptions.IgnoreCase)
                   && (Pattern != StringTable.GetText142() || row.PageNumber == 1 && row.Top < 0.5);
        }
    }

    private sealed class DateAnchorNeighborFilter
    {
        public PositionedText Anchor;
        public DateFieldExtractor Extractor;

        internal bool IsNearDateAnchor(PositionedText row)
        {
            // Accepts due-pattern rows on the anchor's page in two placements. One is on its line,
            // starting within 0.3 after its right edge. The other has a greater Top by under 0.05
            // and a Left within 0.04.
            return row.PageNumber == Anchor.PageNumber
                   && Extractor.DueDatePattern.IsMatch(row.Text)
                   && (Math.Abs(row.Top - Anchor.Top) < 0.008 && row.Left >= Anchor.Right && row.Left - Anchor.Right < 0.3
                       || row.Top > Anchor.Top && row.Top - Anchor.Top < 0.05 && Math.Abs(row.Left - Anchor.Left) < 0.04);
        }
    }

    private sealed class DateLabelNeighborFilter
    {
        public PositionedText Anchor;

        internal bool IsDateLabelNeighbor(PositionedText row)
        {
            // A label-pattern row counts in two cases. On the anchor's line, it must end at or
            // before the anchor's Left (at any distance) or start within 0.15 after its right
            // edge. Otherwise the anchor's Top must be at most 0.045 greater than the row's, with
            // Left within 0.06.
            return row.PageNumber == Anchor.PageNumber
                   && Regex.IsMatch(row.Text, StringTable.StringSlot697(), RegexOptions.IgnoreCase)
                   && (Math.Abs(row.Top - Anchor.Top) < 0.008 && (row.Right <= Anchor.Left || row.Left >= Anchor.Right && row.Left - Anchor.Right < 0.15)
                       || Anchor.Top >= row.Top && Anchor.Top - row.Top < 0.045 && Math.Abs(Anchor.Left - row.Left) < 0.06);
        }
    }

    private sealed class DatePageEvidenceMapper
    {
        public DocumentPage Page;

        internal EvidenceReference ToEvidence(TextElement element)
        {
            // The page number comes from the page. An OCR source maps to Ocr, and every other
            // source maps to Text.
            return new EvidenceReference(Page.PageNumber, element.Bounds, element.Text,
                element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Text);
        }
    }

    /// <summary>
    /// Yields each VAT ID VatIdPattern finds in the text with the text it matched, in text order.
    /// </summary>
    private static IEnumerable<(string, string)> EnumerateLabelValuePairs(string input)
    {
        // This is a lazy iterator, so VatIdPattern() runs only when enumeration starts.
        foreach (Match match in VatIdPattern().Matches(input))
        {
            // Item1 is the "value" group and Item2 is the whole match trimmed, so a consumer
            // reading Item1 gets the group text.
            yield return (match.Groups["value"].Value, match.Value.Trim());
        }
    }
}

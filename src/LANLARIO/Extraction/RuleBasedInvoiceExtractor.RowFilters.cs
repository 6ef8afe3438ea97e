/*
 * Supplies the small predicates, projections and captured-state holders that the rule-based
 * invoice extractor's LINQ queries pass as delegates. DelegateCache exposes stateless lambdas as
 * instance methods. Two of them create a delegate to another method of Instance on first use and
 * store it in a field, so later calls reuse that one delegate object. Each other nested class
 * carries captured values, usually an anchor or reference PositionedText, and the caller must set
 * these fields before handing its methods to Where, Any or Select. Most filters require the same
 * page number and then compare Top and Left against small fixed tolerances, with 0.007 serving as
 * the same-row band.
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
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Yields each non-overlapping match of the strict purchase-order pattern in the line text,
        /// cast to Match so LINQ can run over the MatchCollection.
        /// </summary>
        internal IEnumerable<Match> PageMatches(PositionedText line)
        {
            return PurchaseOrderStrictPattern().Matches(line.Text).Cast<Match>();
        }

        /// <summary>
        /// Reads the group whose name comes from slot 17; a group that did not take part in the
        /// match gives an empty string, not null.
        /// </summary>
        internal string GroupValue(Match match) => match.Groups[StringTable.GetText17()].Value;

        /// <summary>
        /// True when MatchesInvoiceTextPattern rejects the text; IsNotBlank below applies the same
        /// test.
        /// </summary>
        internal bool IsPresent(string text) => !MatchesInvoiceTextPattern(text);

        /// <summary>
        /// Both tests must pass: the text fits slot 664's pattern, and MatchesInvoiceTextPattern
        /// still rejects it.
        /// </summary>
        internal bool MatchesPatternAndNotBlank(string text) =>
            Regex.IsMatch(text, StringTable.StringSlot664()) && !MatchesInvoiceTextPattern(text);

        /// <summary>
        /// Returns the same group as GroupValue, untrimmed; TrimmedGroupValue is the variant that
        /// trims.
        /// </summary>
        internal string GroupText(Match match) => match.Groups[StringTable.GetText17()].Value;

        internal bool IsNotBlank(string text) => !MatchesInvoiceTextPattern(text);

        /// <summary>
        /// The pattern is matched ignoring case, and the digit check also rejects a line that
        /// matches but contains no digit at all.
        /// </summary>
        internal bool ContainsDigitLine(PositionedText line) =>
            Regex.IsMatch(line.Text, StringTable.StringSlot665(), RegexOptions.IgnoreCase) && line.Text.Any(char.IsDigit);

        /// <summary>
        /// A negated, case-sensitive match against slot 666, unlike the label checks nearby that
        /// ignore case.
        /// </summary>
        internal bool LacksPattern(PositionedText line) => !Regex.IsMatch(line.Text, StringTable.StringSlot666());

        /// <summary>
        /// Pairs with DateFieldValueGet: a Where on HasValue ahead of the Select lets only fields
        /// that carry a value reach Value.
        /// </summary>
        internal bool DateFieldHasValueCheck(DetectedField<string> field) => field.HasValue;

        internal string DateFieldValueGet(DetectedField<string> field) => field.Value;

        /// <summary>
        /// The context keeps the source line, so ToLabeledRow can attach it to each label/value
        /// pair that EnumerateLabelValuePairs yields for that line.
        /// </summary>
        internal IEnumerable<(string, string, PositionedText)> SplitCellPairs(PositionedText line)
        {
            var context = new LineSplitContext { Row = line };
            return EnumerateLabelValuePairs(context.Row.Text).Select(context.ToLabeledRow);
        }

        /// <summary>
        /// Splits on '\n' only and keeps empty entries, so a blank line still takes a position; a
        /// '\r' before a newline stays at the end of the previous piece.
        /// </summary>
        internal IEnumerable<string> SplitPageLines(DocumentPage page) => page.Text.Split('\n', StringSplitOptions.None);

        /// <summary>
        /// Keeps a row only when IsGenericLabel, given slot 232, rejects its first item.
        /// </summary>
        internal bool BuildLabelParts((string, string, PositionedText) row) => !IsGenericLabel(row.Item1, StringTable.GetText232());

        /// <summary>
        /// Keeps rows whose third item equals slot 257 exactly; string == compares ordinally and is
        /// case-sensitive.
        /// </summary>
        internal bool BuildLabelParts((string, PositionedText, string) row) => row.Item3 == StringTable.GetText257();

        /// <summary>
        /// Upper-cases with the invariant culture, so the key does not depend on the current
        /// culture.
        /// </summary>
        internal string CandidateTextFirst((string, PositionedText, string) row) => row.Item1.ToUpperInvariant();

        /// <summary>
        /// Same exact comparison as the overload above, here against slot 256.
        /// </summary>
        internal bool DateSourceText((string, PositionedText, string) row) => row.Item3 == StringTable.GetText256();

        /// <summary>
        /// Same projection as CandidateTextFirst for this tuple shape; the compiler picks the
        /// overload from the tuple's element types.
        /// </summary>
        internal string MatchAmountNullable((string, PositionedText, string) row) => row.Item1.ToUpperInvariant();

        /// <summary>
        /// The context holds the source line, so ToLabelMatch can pair each match of slot 667 with
        /// the line it came from.
        /// </summary>
        internal IEnumerable<(string, PositionedText)> MatchAllCandidates(PositionedText line)
        {
            var context = new RegexMatchContext { MatchRow = line };
            return Regex.Matches(context.MatchRow.Text, StringTable.StringSlot667()).Select(context.ToLabelMatch);
        }

        /// <summary>
        /// Runs the same pattern over the whole page text, which has no line position, so
        /// MatchToCandidate pairs each match with null. The selector is built from Instance once
        /// and kept in CandidateSelector.
        /// </summary>
        internal IEnumerable<(string, PositionedText)> PageCandidates(DocumentPage page) =>
            Regex.Matches(page.Text, StringTable.StringSlot667()).Select(CandidateSelector ?? (CandidateSelector = Instance.MatchToCandidate));

        /// <summary>
        /// The null line is the case the DateSourceText overloads let through without a position
        /// check.
        /// </summary>
        internal (string, PositionedText) MatchToCandidate(Match match) => (match.Value, null);

        /// <summary>
        /// A candidate with no source line passes outright; otherwise its line must not match slot
        /// 668, ignoring case.
        /// </summary>
        internal bool DateSourceText((string, PositionedText) candidate) =>
            candidate.Item2 is null || !Regex.IsMatch(candidate.Item2.Text, StringTable.StringSlot668(), RegexOptions.IgnoreCase);

        /// <summary>
        /// Replaces every match of slot 258 with slot 156's text and returns the result.
        /// </summary>
        internal string MatchAmountNullable((string, PositionedText) candidate) =>
            Regex.Replace(candidate.Item1, StringTable.GetText258(), StringTable.GetText156());

        /// <summary>
        /// Builds a triple of the cleaned text, the text as found and the source line, so the
        /// cleaned form can be checked while the original stays available.
        /// </summary>
        internal (string, string, PositionedText) MatchSucceededAlt((string, PositionedText) candidate) =>
            (Regex.Replace(candidate.Item1, StringTable.GetText258(), StringTable.GetText156()), candidate.Item1, candidate.Item2);

        /// <summary>
        /// Keeps only triples whose cleaned first item passes IsValidIbanChecksum.
        /// </summary>
        internal bool CandidateTextFirst((string, string, PositionedText) candidate) => IsValidIbanChecksum(candidate.Item1);

        /// <summary>
        /// Same rule as the two-item overload: a null line passes, and otherwise the line must not
        /// match slot 668.
        /// </summary>
        internal bool DateSourceText((string, string, PositionedText) candidate) =>
            candidate.Item3 is null || !Regex.IsMatch(candidate.Item3.Text, StringTable.StringSlot668(), RegexOptions.IgnoreCase);

        internal string MatchAmountNullable((string, string, PositionedText) candidate) => candidate.Item1;

        internal string CandidateText(PositionedText line) => line.Text;

        internal string PageText(DocumentPage page) => page.Text;

        internal string WithPrefix(string text) => StringTable.StringSlot669() + text;

        /// <summary>
        /// Reads the groups named by slots 274 and 276 into a pair, in that order.
        /// </summary>
        internal (string, string) ToGroupPair(Match match) =>
            (match.Groups[StringTable.GetText274()].Value, match.Groups[StringTable.GetText276()].Value);

        internal string ExtractGroupValue(Match match) => match.Groups[StringTable.GetText284()].Value;

        /// <summary>
        /// True when any element on the page passes ElementHasMarker; like CandidateSelector, the
        /// delegate is stored in ElementIsLabel after its first use.
        /// </summary>
        internal bool PageHasMarker(DocumentPage page) =>
            page.Elements.Any(ElementIsLabel ?? (ElementIsLabel = Instance.ElementHasMarker));

        /// <summary>
        /// Either of the two substrings is enough, compared ordinally and ignoring case.
        /// </summary>
        internal bool ElementHasMarker(TextElement element) =>
            element.Text.Contains(StringTable.StringSlot670(), StringComparison.OrdinalIgnoreCase) ||
            element.Text.Contains(StringTable.StringSlot671(), StringComparison.OrdinalIgnoreCase);

        internal bool MatchesAmountLabel(PositionedText line) =>
            Regex.IsMatch(line.Text, StringTable.StringSlot672(), RegexOptions.IgnoreCase);

        /// <summary>
        /// Case-sensitive, unlike MatchesAmountLabel and MatchesSectionLabel.
        /// </summary>
        internal bool MatchesKeyword(PositionedText line) => Regex.IsMatch(line.Text, StringTable.GetText132());

        /// <summary>
        /// Gives the field's status together with display text: the date formatted with slot 215
        /// when a value exists, otherwise the text as originally read.
        /// </summary>
        internal (FieldStatus, string) BuildLabelParts((DetectedField<DateOnly>, PositionedText, PositionedText) entry) =>
            (entry.Item1.Status, entry.Item1.HasValue ? entry.Item1.Value.ToString(StringTable.GetText215()) : entry.Item1.OriginalText);

        /// <summary>
        /// Returns the second item and then the third item of the entry as a two-element array.
        /// </summary>
        internal IEnumerable<PositionedText> CandidateTextFirst((DetectedField<DateOnly>, PositionedText, PositionedText) entry) =>
            new[] { entry.Item2, entry.Item3 };

        /// <summary>
        /// Joins the text of the two lines with slot 115 between them.
        /// </summary>
        internal string DateSourceText((DetectedField<DateOnly>, PositionedText, PositionedText) entry) =>
            entry.Item2.Text + StringTable.GetText115() + entry.Item3.Text;

        internal bool MatchesSectionLabel(PositionedText line) =>
            Regex.IsMatch(line.Text, StringTable.StringSlot673(), RegexOptions.IgnoreCase);

        /// <summary>
        /// CandidateTop and CandidateBaseline2 both return Top unchanged.
        /// </summary>
        internal double CandidateTop(PositionedText line) => line.Top;

        internal string BuildLabelParts((string, PositionedText[]) entry) => entry.Item1;

        internal string CandidateValue(PositionedText line) => line.Text;

        /// <summary>
        /// Trims surrounding whitespace after reading the group, which GroupValue does not do.
        /// </summary>
        internal string TrimmedGroupValue(Match match) => match.Groups[StringTable.GetText17()].Value.Trim();

        internal bool MatchesTotalLabel(PositionedText line) =>
            Regex.IsMatch(line.Text, StringTable.StringSlot674(), RegexOptions.IgnoreCase);

        internal string MatchText2(Match match) => match.Value;

        internal double CandidateBaseline2(PositionedText line) => line.Top;

        /// <summary>
        /// Pairs with NetAmountValue, which reads Nullable.Value without a check and would throw on
        /// a line that has no net amount.
        /// </summary>
        internal bool LacksNetAmount(InvoiceLine line) => !line.NetAmount.HasValue;

        internal decimal NetAmountValue(InvoiceLine line) => line.NetAmount.Value;

        internal string MatchedAmountGroup(Match match) => match.Groups[StringTable.GetText172()].Value;

        /// <summary>
        /// Discards the parsed value; ParseDecimal parses the same text again, so a Where on this
        /// followed by a Select on ParseDecimal parses each string twice.
        /// </summary>
        internal bool CanParseDecimal(string text) => TryParseAmount(text, out _);

        internal decimal ParseDecimal(string text)
        {
            TryParseAmount(text, out var amount);
            return amount;
        }
    }

    /// <summary>
    /// Holds one anchor line for checks against raw text elements and pages.
    /// </summary>
    private sealed class LineMatchContext
    {
        public PositionedText Anchor;

        internal bool IsAnchorPage(DocumentPage page) => page.PageNumber == Anchor.PageNumber;

        /// <summary>
        /// Accepts an element whose left edge lies from 0.005 before to 0.25 after the anchor's
        /// left edge, and whose Top exceeds the anchor's by more than 0.007 but less than 0.04.
        /// Example: an anchor at Left 0.30, Top 0.10 accepts Left 0.40, Top 0.12, and rejects Top
        /// 0.105, which falls inside the same-row band.
        /// </summary>
        internal bool IsBesideAnchor(TextElement element)
        {
            return element.Bounds.Left >= Anchor.Left - 0.005 &&
                   element.Bounds.Left < Anchor.Left + 0.25 &&
                   element.Bounds.Top > Anchor.Top + 0.007 &&
                   element.Bounds.Top - Anchor.Top < 0.04;
        }
    }

    private sealed class LineBoundsContext
    {
        public double RowTop;

        /// <summary>
        /// Elements within 0.007 of RowTop on either side count as one row.
        /// </summary>
        internal bool IsOnRow(TextElement element) => Math.Abs(element.Bounds.Top - RowTop) < 0.007;
    }

    private sealed class BelowCellFilter
    {
        public PositionedText Reference;
        public Func<PositionedText, bool> ExtraFilter;

        /// <summary>
        /// Needs the same page, a strictly greater Top and a gap under 0.06; Left is not compared,
        /// so any column qualifies.
        /// </summary>
        internal bool IsBelowReference(PositionedText line) =>
            line.PageNumber == Reference.PageNumber && line.Top > Reference.Top && line.Top - Reference.Top < 0.06;
    }

    private sealed class AboveCellFilter
    {
        public PositionedText Reference;

        /// <summary>
        /// Needs a smaller Top by under 0.025 and Left within 0.04 either way; a reference at Top
        /// 0.30, Left 0.20 accepts a line at Top 0.28, Left 0.23.
        /// </summary>
        internal bool IsAboveReference(PositionedText line) =>
            line.PageNumber == Reference.PageNumber && line.Top < Reference.Top && Reference.Top - line.Top < 0.025 &&
            Math.Abs(line.Left - Reference.Left) < 0.04;
    }

    /// <summary>
    /// Only the first entry of DefaultVatRates is read, so the array must hold at least one rate.
    /// </summary>
    private sealed class ExtractionContext2
    {
        public decimal[] DefaultVatRates;
        public DocumentAnalysis Analysis;
        public string PageSourceTag;

        /// <summary>
        /// True when the line already carries a rate other than the first default, or a category
        /// other than slot 175; a line with neither value gives false.
        /// </summary>
        internal bool NeedsVatDefaults(InvoiceLine line) =>
            (line.VatRate.HasValue && line.VatRate.Value != DefaultVatRates[0]) ||
            (line.VatCategory.HasValue && line.VatCategory.Value != StringTable.GetText175());

        /// <summary>
        /// Only a line with no VAT rate changes: both rate and category are set to defaults at
        /// confidence 0.8, replacing any category it had. A line that has a rate comes back as is,
        /// even with no category.
        /// </summary>
        internal InvoiceLine ApplyVatDefaults(InvoiceLine line)
        {
            if (!line.VatRate.HasValue)
            {
                return line with
                {
                    VatRate = CreateDetectedField(Analysis, DefaultVatRates[0], PageSourceTag, 0.8, StringTable.GetText174()),
                    VatCategory = CreateDetectedField(Analysis, StringTable.GetText175(), PageSourceTag, 0.8, StringTable.GetText176()),
                };
            }

            return line;
        }
    }

    private sealed class AmountPair
    {
        public DetectedField<decimal> FirstAmount;
        public DetectedField<decimal> TotalAmount;
        public Func<string, bool> AmountParser;

        /// <summary>
        /// Text that fails to parse is rejected before the sum. Example: first 100.00 and total
        /// 119.00 accept 19.01 (off by 0.01) and reject 18.97 (off by 0.03).
        /// </summary>
        internal bool IsBalancedAmount(string text) =>
            TryParseAmount(text, out var amount) && Math.Abs(amount + FirstAmount.Value - TotalAmount.Value) <= 0.02m;
    }

    private sealed class BlockContinuationFilter
    {
        /// <summary>
        /// Each block is a line, a candidate row and a flag that marks it as selected.
        /// </summary>
        public List<(PositionedText, CandidateRow, bool)> Blocks;
        public bool StrictMode;
        public IReadOnlyList<PositionedText> CandidateLines;

        /// <summary>
        /// A block counts as selected when its own flag is set, or when a flagged block in Blocks
        /// has the same Name, Text, Pattern and Source on its row.
        /// </summary>
        internal bool IsInSelectedGroup((PositionedText, CandidateRow, bool) block)
        {
            var checker = new DuplicateBlockChecker { Block = block };
            return checker.Block.Item3 || Blocks.Any(checker.MatchesBlockGroup);
        }

        /// <summary>
        /// In non-strict mode only unselected blocks on page 1 with Left and Top both under 0.5
        /// pass; in strict mode exactly the selected blocks pass, with no position test.
        /// </summary>
        internal bool IsAcceptedBlock((PositionedText, CandidateRow, bool) block)
        {
            if (!StrictMode)
                return !IsInSelectedGroup(block) && block.Item1.PageNumber == 1 && block.Item1.Left < 0.5 && block.Item1.Top < 0.5;
            return IsInSelectedGroup(block);
        }

        /// <summary>
        /// The line must sit at Left 0.55 or more or Top 0.72 or more, IsPlausibleName must accept
        /// its text, and a same-line neighbour carrying slot 676 must exist. Then it passes on
        /// MatchesSecondaryPattern or on an identical copy found far away.
        /// </summary>
        internal bool IsLabelCandidate(PositionedText line)
        {
            var finder = new CounterpartFinder { Target = line };
            if ((finder.Target.Left >= 0.55 || finder.Target.Top >= 0.72) &&
                IsPlausibleName(finder.Target.Text) && CandidateLines.Any(finder.IsSameLineNeighbour))
            {
                return MatchesSecondaryPattern(finder.Target.Text) || CandidateLines.Any(finder.IsDistantDuplicate);
            }

            return false;
        }
    }

    private sealed class HeaderAboveFilter
    {
        public PositionedText Anchor;

        /// <summary>
        /// A narrow window above the anchor (under 0.035) combined with IsNearby and a
        /// plausible-name check.
        /// </summary>
        internal bool IsAboveAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && line.Top < Anchor.Top && Anchor.Top - line.Top < 0.035 &&
            IsNearby(line, Anchor) && IsPlausibleName(line.Text);

        /// <summary>
        /// A box of 0.08 across and 0.12 up or down plus slot 675 ignoring case; the anchor itself
        /// passes when its own text matches.
        /// </summary>
        internal bool IsNearAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && Math.Abs(line.Left - Anchor.Left) < 0.08 && Math.Abs(line.Top - Anchor.Top) < 0.12 &&
            Regex.IsMatch(line.Text, StringTable.StringSlot675(), RegexOptions.IgnoreCase);
    }

    private sealed class LabelCellMatcher
    {
        public PositionedText Anchor;

        /// <summary>
        /// A wider window above than HeaderAboveFilter uses (0.12), with no name check.
        /// </summary>
        internal bool IsAboveAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && line.Top < Anchor.Top && Anchor.Top - line.Top < 0.12 && IsNearby(line, Anchor);

        internal bool IsNearAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && Math.Abs(line.Left - Anchor.Left) < 0.08 && Math.Abs(line.Top - Anchor.Top) < 0.12 &&
            Regex.IsMatch(line.Text, StringTable.StringSlot675(), RegexOptions.IgnoreCase);

        /// <summary>
        /// Up to 0.035 further down than the anchor, plus IsNearby.
        /// </summary>
        internal bool IsBelowAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && line.Top > Anchor.Top && line.Top - Anchor.Top < 0.035 && IsNearby(line, Anchor);
    }

    private sealed class AboveRowFilter
    {
        public PositionedText Reference;
        public Func<PositionedText, bool> ExtraFilter;

        /// <summary>
        /// Only Top is compared, with no page or distance check, so a line on any page with a
        /// smaller Top passes.
        /// </summary>
        internal bool IsAboveReference(PositionedText line) => line.Top < Reference.Top;
    }

    private sealed class KindMatcher
    {
        public string KindKey;

        /// <summary>
        /// Only flagged blocks whose row Name equals KindKey match, compared ordinally and
        /// case-sensitively.
        /// </summary>
        internal bool HasSameKind((PositionedText, CandidateRow, bool) block) => block.Item3 && block.Item2.Name == KindKey;
    }

    private sealed class DuplicateBlockChecker
    {
        public (PositionedText, CandidateRow, bool) Block;

        /// <summary>
        /// Requires the flag on the other block only, so an unflagged Block can still match a
        /// flagged twin.
        /// </summary>
        internal bool MatchesBlockGroup((PositionedText, CandidateRow, bool) other) =>
            other.Item3 && other.Item2.Name == Block.Item2.Name &&
            other.Item2.Text == Block.Item2.Text &&
            other.Item2.Pattern == Block.Item2.Pattern &&
            other.Item2.Source == Block.Item2.Source;
    }

    private sealed class SameRowChecker
    {
        public CandidateRow[] Rows;

        /// <summary>
        /// Compares each row with Rows[0] only, on Text, Pattern and Source but not Name; Rows must
        /// be non-empty.
        /// </summary>
        internal bool IsSameRowValue(CandidateRow row) =>
            row.Text == Rows[0].Text && row.Pattern == Rows[0].Pattern && row.Source == Rows[0].Source;
    }

    private sealed class CounterpartFinder
    {
        public PositionedText Target;

        /// <summary>
        /// A band of 0.1 vertically and 0.3 horizontally on either side, plus slot 676 in the text
        /// ignoring case.
        /// </summary>
        internal bool IsSameLineNeighbour(PositionedText line) =>
            line.PageNumber == Target.PageNumber && Math.Abs(line.Top - Target.Top) < 0.1 && Math.Abs(line.Left - Target.Left) < 0.3 &&
            line.Text.Contains(StringTable.StringSlot676(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Same text, more than 0.2 away in Top, and inside the same right-side or lower zone that
        /// IsLabelCandidate tests first; pages are not compared.
        /// </summary>
        internal bool IsDistantDuplicate(PositionedText line) =>
            line != Target && line.Text == Target.Text && Math.Abs(line.Top - Target.Top) > 0.2 && (line.Left >= 0.55 || line.Top >= 0.72);
    }

    private sealed class ColumnSearchState
    {
        public string Pattern;

        internal bool MatchesPattern(PositionedText line) => Regex.IsMatch(line.Text, Pattern, RegexOptions.IgnoreCase);
    }

    private sealed class BelowLabelFilter
    {
        public PositionedText Label;

        internal bool IsBelowLabel(PositionedText line) =>
            line.PageNumber == Label.PageNumber && line.Top > Label.Top && line.Top - Label.Top < 0.1 &&
            Math.Abs(line.Left - Label.Left) < 0.04 &&
            Regex.IsMatch(line.Text, StringTable.StringSlot677(), RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Each check takes its page from LabelFilter.Label, so LabelFilter must be set even when only
    /// Header or an anchor is used.
    /// </summary>
    private sealed class PairState
    {
        public PositionedText Header;
        public PositionedText[] Candidates;
        public PositionedText Anchor;
        public PositionedText TrailingAnchor;
        public BelowLabelFilter LabelFilter;

        /// <summary>
        /// Same row as Header within 0.007, starting past Header's right edge, with a plausible
        /// name.
        /// </summary>
        internal bool IsHeaderColumn(PositionedText line) =>
            line.PageNumber == LabelFilter.Label.PageNumber && Math.Abs(line.Top - Header.Top) < 0.007 &&
            line.Left > Header.Right && IsPlausibleName(line.Text);

        /// <summary>
        /// Candidates must be non-empty; the window below its first line is 0.045, and the text
        /// must look like an invoice number.
        /// </summary>
        internal bool IsAfterFirstCandidate(PositionedText line) =>
            line.PageNumber == LabelFilter.Label.PageNumber && line.Top > Candidates[0].Top && line.Top - Candidates[0].Top < 0.045 &&
            IsNearby(line, Candidates[0]) && LooksLikeInvoiceNumber(line.Text);

        internal bool IsAfterAnchor(PositionedText line) =>
            line.PageNumber == LabelFilter.Label.PageNumber && line.Top > Anchor.Top && line.Top - Anchor.Top < 0.045 &&
            IsNearby(line, Anchor) && PostalCityPattern().IsMatch(line.Text);

        /// <summary>
        /// A tighter 0.03 window below, and NormalizeCountryCode must return a non-null code for
        /// the text.
        /// </summary>
        internal bool IsAfterTrailingAnchor(PositionedText line) =>
            line.PageNumber == LabelFilter.Label.PageNumber && line.Top > TrailingAnchor.Top && line.Top - TrailingAnchor.Top < 0.03 &&
            IsNearby(line, TrailingAnchor) && NormalizeCountryCode(line.Text) != null;
    }

    private sealed class LabelMatcher
    {
        public Regex Pattern;

        /// <summary>
        /// Returns the pair even when the match fails, so callers must check Match.Success.
        /// </summary>
        internal (PositionedText, Match) ProjectMatch(PositionedText line) => (line, Pattern.Match(line.Text));
    }

    private sealed class PartyContactState
    {
        public Party Party;
        public IReadOnlyList<PositionedText> Candidates;
        public Regex NamePattern;
        public Regex StripPattern;
        public Func<PositionedText, bool> Predicate;
        public Func<PositionedText, Match> MatchSelector;
        public Func<PositionedText, string> TextSelector;

        internal bool IsPartyName(PositionedText line) => line.Text == Party.Name.Value;

        /// <summary>
        /// Returns the Candidates that fall inside NearbyRowFilter's box; since Top may equal the
        /// anchor's, the line itself is included when present.
        /// </summary>
        internal IEnumerable<PositionedText> CandidatesNearParty(PositionedText line)
        {
            var filter = new NearbyRowFilter { Anchor = line };
            return Candidates.Where(filter.IsBelowAnchor);
        }

        /// <summary>
        /// MatchName and MatchAddress both apply NamePattern.
        /// </summary>
        internal Match MatchName(PositionedText line) => NamePattern.Match(line.Text);

        internal bool HasPartyDetails(PositionedText line) => StripPattern.IsMatch(line.Text);

        internal Match MatchAddress(PositionedText line) => NamePattern.Match(line.Text);

        /// <summary>
        /// Removes NamePattern and then StripPattern matches by replacing them with slot 156,
        /// applies slot 678 ignoring case, trims, and finally applies slot 679.
        /// </summary>
        internal string CleanAddressText(PositionedText line)
        {
            var stripped = StripPattern.Replace(NamePattern.Replace(line.Text, StringTable.GetText156()), StringTable.GetText156());
            var cleaned = Regex.Replace(stripped, StringTable.StringSlot678(), StringTable.GetText156(), RegexOptions.IgnoreCase).Trim();
            return Regex.Replace(cleaned, StringTable.StringSlot679(), StringTable.GetText156(), RegexOptions.IgnoreCase);
        }
    }

    private sealed class SyntheticLineFactory
    {
        public DocumentPage Page;

        /// <summary>
        /// Index i becomes i × 0.02 as the third constructor argument, between 0 and 1, so index 3
        /// gets 0.06; the text is trimmed.
        /// </summary>
        internal PositionedText CreateLine(string text, int index) =>
            new PositionedText(Page.PageNumber, 0d, index * 0.02, 1d, text.Trim());
    }

    private sealed class NearbyRowFilter
    {
        public PositionedText Anchor;

        /// <summary>
        /// Top may equal the anchor's or exceed it by under 0.12, with Left within 0.08.
        /// </summary>
        internal bool IsBelowAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && line.Top >= Anchor.Top && line.Top - Anchor.Top < 0.12 &&
            Math.Abs(line.Left - Anchor.Left) < 0.08;
    }

    private sealed class ContactLineState
    {
        public PositionedText Anchor;

        /// <summary>
        /// A box 0.12 across and 0.075 up or down around the anchor.
        /// </summary>
        internal bool IsAlignedWithAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && Math.Abs(line.Left - Anchor.Left) < 0.12 && Math.Abs(line.Top - Anchor.Top) < 0.075;

        /// <summary>
        /// Includes a Top equal to the anchor's, and pages are not compared.
        /// </summary>
        internal bool IsAboveAnchor(PositionedText line) => line.Top <= Anchor.Top;
    }

    private sealed class EvidenceCollector
    {
        public (string, string, string, IReadOnlyList<PositionedText>) Context;
        public EvidenceReference[] Evidence;
        public Func<TextElement, bool> ElementFilter;

        /// <summary>
        /// The first line in Context.Item4 fixes the page, so that list must be non-empty.
        /// </summary>
        internal bool IsContextPage(DocumentPage page) => page.PageNumber == Context.Item4[0].PageNumber;

        internal IEnumerable<EvidenceReference> CollectEvidence(DocumentPage page)
        {
            var projector = new EvidenceProjector { Page = page };
            // Falls back to IsInContext as the element filter and stores it after the first call.
            return projector.Page.Elements.Where(ElementFilter ?? (ElementFilter = IsInContext)).Select(projector.ToEvidence);
        }

        internal bool IsInContext(TextElement element)
        {
            var filter = new ElementBoundsFilter { Element = element };
            return Context.Item4.Any(filter.IsWithinElementLine);
        }

        /// <summary>
        /// A user-confirmed field comes back untouched; otherwise a new rule-detected, auto-filled
        /// field at confidence 0.85, carrying Evidence and the source, takes its place.
        /// </summary>
        internal DetectedField<string> ApplyDetectedValue(DetectedField<string> field, string value, string source)
        {
            if (!field.UserConfirmed)
                return new DetectedField<string>(value, 0.85, FieldStatus.AutoFilled, DetectionMethod.Rule, value, Evidence, false, source);
            return field;
        }
    }

    private sealed class RightOfAnchorFilter
    {
        public PositionedText Anchor;
        public Func<PositionedText, bool> Predicate;

        /// <summary>
        /// Top greater by up to and including 0.14, with Left within 0.045.
        /// </summary>
        internal bool IsJustBelowAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && line.Top > Anchor.Top && line.Top - Anchor.Top <= 0.14 &&
            Math.Abs(line.Left - Anchor.Left) < 0.045;
    }

    private sealed class ColumnRightFilter
    {
        public PositionedText Anchor;

        /// <summary>
        /// Same row within 0.007, starting at or after the anchor's right edge and under 0.15 past
        /// it.
        /// </summary>
        internal bool IsRightOfAnchor(PositionedText line) =>
            line.PageNumber == Anchor.PageNumber && Math.Abs(line.Top - Anchor.Top) < 0.007 &&
            line.Left >= Anchor.Right && line.Left - Anchor.Right < 0.15;
    }

    private sealed class RegexFilter
    {
        public Regex Pattern;
        public Func<PositionedText, bool> Predicate;

        internal bool MatchesPattern(PositionedText line) => Pattern.IsMatch(line.Text);
    }

    private sealed class EvidenceProjector
    {
        public DocumentPage Page;

        /// <summary>
        /// Elements from OCR become Ocr evidence; every other source maps to Text.
        /// </summary>
        internal EvidenceReference ToEvidence(TextElement element) =>
            new EvidenceReference(Page.PageNumber, element.Bounds, element.Text,
                element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Text);
    }

    private sealed class ElementBoundsFilter
    {
        public TextElement Element;

        /// <summary>
        /// The element's top must be within 0.007 of the line's, and its span must fit inside the
        /// line's with 0.001 slack; a line spanning 0.10 to 0.40 accepts Left 0.0995 with Width
        /// 0.30.
        /// </summary>
        internal bool IsWithinElementLine(PositionedText line) =>
            Math.Abs(line.Top - Element.Bounds.Top) < 0.007 &&
            Element.Bounds.Left >= line.Left - 0.001 &&
            Element.Bounds.Left + Element.Bounds.Width <= line.Right + 0.001;
    }

    private sealed class LineEvidenceResolver
    {
        public InvoiceLine[] Lines;
        public DocumentAnalysis Analysis;
        public Func<(int, decimal, EvidenceReference[]), decimal> LineAmountSelector;
        public Func<(PositionedText, Match), IEnumerable<EvidenceReference>> EvidenceSelector;

        /// <summary>
        /// Uses the entry's index into Lines and ignores its stored amount; that line must carry a
        /// net amount.
        /// </summary>
        internal decimal GetLineAmount((int, decimal, EvidenceReference[]) entry) => Lines[entry.Item1].NetAmount.Value;

        internal IEnumerable<EvidenceReference> GetLineAmount((PositionedText, Match) entry)
        {
            var context = new EvidenceContext { Pair = entry };
            // Keeps the pages EvidenceContext accepts for the pair and joins the evidence it finds
            // on each of them.
            return Analysis.Pages.Where(context.IsAnchorPage).SelectMany(context.FindItemEvidence);
        }
    }

    private sealed class AmountIndex
    {
        public DocumentPage Page;
        public LineEvidenceResolver Owner;
        public Func<TextElement, EvidenceReference> EvidenceSelector;
        public Func<PositionedText, bool> Predicate;

        /// <summary>
        /// Same projection as EvidenceProjector, tied to this index's Page.
        /// </summary>
        internal EvidenceReference ToEvidence(TextElement element) =>
            new EvidenceReference(Page.PageNumber, element.Bounds, element.Text,
                element.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Text);

        internal bool IsOnPage(PositionedText line) => line.PageNumber == Page.PageNumber;
    }

    private sealed partial class PageEvidenceState
    {
        public TextElement[] Elements;
        public (PositionedText, Match)[] MatchedWords;
        /// <summary>
        /// Each entry holds an index, an amount and evidence, the shape GetLineAmount reads.
        /// </summary>
        public List<(int, decimal, EvidenceReference[])> AmountEntries;
        public AmountIndex AmountLookup;
    }
}

/*
 * Supplies the small selectors and predicates the rule-based extractor plugs into LINQ queries
 * over pages, text elements, positioned lines, invoice lines, detected dates and candidate tuples.
 * Many methods share a name, such as BuildLabelParts or CandidateTextFirst, and differ only in the
 * tuple or grouping type they take. The compiler therefore picks the body by the shape of the
 * sequence element, and changing a tuple's shape can rebind a call to another body or stop it
 * compiling. Pattern tests run Regex against texts from StringTable accessors, and amounts are
 * parsed through TryParseAmount.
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
        /// One instance shared by every caller, so the two instance delegate fields below are
        /// shared too; assigning one replaces it for every user of Instance.
        /// </summary>
        internal static readonly DelegateCache Instance = new();

        internal Func<Match, (string, PositionedText)>? CandidateSelector;
        internal Func<TextElement, bool>? ElementIsLabel;

        /// <summary>
        /// These static delegate fields start out null; each must be assigned before it is invoked,
        /// since invoking a null delegate throws NullReferenceException.
        /// </summary>
        internal static Func<(PositionedText, Match), bool>? MatchSucceeded;
        internal static Func<(PositionedText, Match), (PositionedText, string)>? CandidateWithMatchedGroup;
        internal static Func<(PositionedText, string), (PositionedText, string, bool, decimal)>? CandidateWithParsedAmount;
        internal static Func<(PositionedText, string, bool, decimal), bool>? AmountNotParsed;
        internal static Func<(PositionedText, string, bool, decimal), decimal>? ParsedAmountValue;
        internal static Func<(PositionedText, Match), bool>? AmountMatchFound;
        internal static Func<(PositionedText, Match), (PositionedText, string, bool, decimal)>? CandidateWithParsedAmountAlt;
        internal static Func<(PositionedText, string, bool, decimal), bool>? ParsedAmountFlagged;
        internal static Func<(PositionedText, string, bool, decimal), decimal>? ParsedAmountOfCandidate;
        internal static Func<TextElement, double>? ElementSpacing;
        internal static Func<InvoiceLine, bool>? LineIsCompleteAmount;
        internal static Func<InvoiceLine, decimal>? LineTotalAmount;
        internal static Func<Match, string>? MatchTextRaw;
        internal static Func<string, bool>? TextIsSummaryLabel;
        internal static Func<string, decimal>? TextAsDecimal;

        internal static Func<(PositionedText, Match), decimal?>? MatchedNullableAmount;
        internal static Func<(string, int, decimal, string), bool>? RowIsFirstLine;
        internal static Func<(string, decimal, string, PositionedText, double), int>? RowItemIndex;
        internal static Func<(string, decimal, string, PositionedText, double), double>? RowWeight;
        internal static Func<(string, decimal, string, PositionedText, double), double>? RowOffset;
        internal static Func<(string, decimal, string, PositionedText, double), string>? RowDescription;
        internal static Func<IGrouping<string, (string, decimal, string, PositionedText, double)>, bool>? RowGroupHasSingleAmount;
        internal static Func<IGrouping<string, (string, decimal, string, PositionedText, double)>, (string, decimal, string, PositionedText, double)>? RowGroupFirst;
        internal static Func<(int, TextElement), EvidenceReference>? ElementEvidence;
        internal static Func<(int, TextElement), double>? ElementConfidence;
        internal static Func<(string, decimal, string, PositionedText, double), decimal>? RowAmountAlt;
        internal static Func<(string, decimal, string, PositionedText, double), string>? RowDescriptionAlt;
        internal static Func<(string, int, decimal, string), decimal>? RowUnitPrice;
        internal static Func<TextElement, double>? ElementHeight;
        internal static Func<TextElement, double>? ElementWidth;
        internal static Func<TextElement, string>? ElementTextAlt;

        // Invoice date rules.
        internal string CandidateTextOfCandidate(PositionedText cell) => cell.Text;

        internal bool PageHasAnyElement(DocumentPage page) => page.Elements.Count > 0;

        /// <summary>
        /// Cells holding the slash date pattern the caller then reads them with.
        /// </summary>
        internal bool IsLowConfidenceSingle(PositionedText cell) =>
            Regex.IsMatch(cell.Text, StringTable.GetText136(), RegexOptions.IgnoreCase);

        internal string CandidateTextCopy(PositionedText cell) => cell.Text;

        /// <summary>
        /// The HasValue, Value and Invalid accessors here repeat under several suffixes with the
        /// same bodies; in a query the Value accessor belongs after a HasValue filter, because it
        /// reads Value without checking.
        /// </summary>
        internal bool DateFieldHasValueCheck(DetectedField<DateOnly> field) => field.HasValue;

        internal DateOnly DateFieldValueGet(DetectedField<DateOnly> field) => field.Value;

        /// <summary>
        /// A date that matched but fits no format is Invalid; it flags the whole rule.
        /// </summary>
        internal bool DateFieldIsInvalid(DetectedField<DateOnly> field) => field.Status == FieldStatus.Invalid;

        internal bool DateFieldHasValueSecond(DetectedField<DateOnly> field) => field.HasValue;

        internal DateOnly DateFieldValueSecond(DetectedField<DateOnly> field) => field.Value;

        internal bool DateFieldIsInvalidSecond(DetectedField<DateOnly> field) => field.Status == FieldStatus.Invalid;

        internal bool DateFieldHasValueThird(DetectedField<DateOnly> field) => field.HasValue;

        internal DateOnly DateFieldValueThird2(DetectedField<DateOnly> field) => field.Value;

        /// <summary>
        /// Case-sensitive, unlike the other pattern tests in this class, which all pass IgnoreCase.
        /// </summary>
        internal bool CandidateIsShortNumber(PositionedText cell) => Regex.IsMatch(cell.Text, StringTable.GetText269());

        internal bool DateFieldHasValueFourth(DetectedField<DateOnly> field) => field.HasValue;

        /// <summary>
        /// Keeps the first field of each date group in input order, so the same date found in
        /// several cells collapses to the earliest one.
        /// </summary>
        internal DetectedField<DateOnly> BuildTaxBreakdown(IGrouping<DateOnly, DetectedField<DateOnly>> group) => group.First();

        internal DateOnly DateFieldValueFourth(DetectedField<DateOnly> field) => field.Value;

        internal bool DateFieldHasValueFifth(DetectedField<DateOnly> field) => field.HasValue;

        internal DateOnly DateFieldValueFifth(DetectedField<DateOnly> field) => field.Value;

        internal bool DateFieldIsInvalidThird(DetectedField<DateOnly> field) => field.Status == FieldStatus.Invalid;

        /// <summary>
        /// The issue-date pattern the caller sets just before.
        /// </summary>
        internal bool CandidateMatchesDatePattern(PositionedText cell) =>
            Regex.IsMatch(cell.Text, StringTable.GetText143(), RegexOptions.IgnoreCase);

        /// <summary>
        /// Tuple forms of the date accessors: Item2 is the parsed field, Item1 the cell it came
        /// from.
        /// </summary>
        internal bool BuildLabelParts((PositionedText, DetectedField<DateOnly>) item) => item.Item2.HasValue;

        internal DateOnly CandidateTextFirst((PositionedText, DetectedField<DateOnly>) item) => item.Item2.Value;

        internal bool DateSourceText((PositionedText, DetectedField<DateOnly>) item) => item.Item2.Status == FieldStatus.Invalid;

        /// <summary>
        /// Reads the named group whose name comes from GetText46, the same group the amount readers
        /// below use.
        /// </summary>
        internal string MatchGroupValue(Match match) => match.Groups[StringTable.GetText46()].Value;

        // Contact details and VAT rates.
        /// <summary>
        /// A contact field line: the pattern of ContactFieldPattern, which the caller reads the block's
        /// lines with.
        /// </summary>
        internal bool CandidateIsRatePattern(PositionedText line) =>
            Regex.IsMatch(line.Text, StringTable.GetText309(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        internal double LineTop(PositionedText line) => line.Top;

        internal double LineLeft(PositionedText line) => line.Left;

        /// <summary>
        /// Drops the Lines list from a contact candidate and keeps only name, phone and email.
        /// </summary>
        internal (string, string, string) BuildLabelParts((string Name, string Phone, string Email, IReadOnlyList<PositionedText> Lines) candidate) =>
            (candidate.Name, candidate.Phone, candidate.Email);

        internal bool LineMissingVatData(InvoiceLine line) => !line.VatRate.HasValue;

        /// <summary>
        /// Case-insensitive test against the StringSlot680 pattern; the static Regex methods cache
        /// parsed patterns, so repeated calls inside a query do not reparse it.
        /// </summary>
        internal bool ElementIsSummaryText(TextElement element) =>
            Regex.IsMatch(element.Text, StringTable.StringSlot680(), RegexOptions.IgnoreCase);

        internal double ElementTopCopy(TextElement element) => element.Bounds.Top;

        internal double ElementLeftCopy(TextElement element) => element.Bounds.Left;

        /// <summary>
        /// Groups elements into rows by their top rounded to two decimals: tops 0.4951 and 0.5012
        /// both give 0.50 and share a row, while 0.5051 gives 0.51.
        /// </summary>
        internal double ElementRowBucket(TextElement element) => Math.Round(element.Bounds.Top, 2);

        /// <summary>
        /// A row counts only when it holds more than one element.
        /// </summary>
        internal bool BuildTaxBreakdown(IGrouping<double, TextElement> row) => row.Count() > 1;

        internal double ElementLeftAlt(TextElement element) => element.Bounds.Left;

        /// <summary>
        /// Pairs each element with its match, so later steps can filter on Success and still reach
        /// the element.
        /// </summary>
        internal (TextElement, Match) ElementAmountMatch(TextElement element) =>
            (element, Regex.Match(element.Text, StringTable.GetText307(), RegexOptions.IgnoreCase));

        /// <summary>
        /// True for an empty or reversed column span, such as Left 0.6 with Right 0.6.
        /// </summary>
        internal bool BuildLabelParts((double Left, double Right, decimal Rate, TextElement Marker, TextElement RateElement) column) =>
            column.Right <= column.Left;

        internal decimal CandidateTextFirst((double Left, double Right, decimal Rate, TextElement Marker, TextElement RateElement) column) => column.Rate;

        /// <summary>
        /// Same pattern and options as ElementAmountMatch, applied to positioned lines instead of
        /// elements.
        /// </summary>
        internal (PositionedText, Match) CandidateTotalMatch(PositionedText line) =>
            (line, Regex.Match(line.Text, StringTable.GetText307(), RegexOptions.IgnoreCase));

        internal bool DateSourceText((PositionedText, Match) candidate) => candidate.Item2.Success;

        internal string EvidenceTextValue(EvidenceReference evidence) => evidence.Text;

        internal string EvidenceTextCopy(EvidenceReference evidence) => evidence.Text;

        /// <summary>
        /// Parses the group text untrimmed and returns null when TryParseAmount fails, whereas
        /// CandidateTextFirst trims before parsing.
        /// </summary>
        internal decimal? MatchAmountNullable((PositionedText, Match) candidate) =>
            TryParseAmount(candidate.Item2.Groups[StringTable.GetText46()].Value, out var amount) ? amount : null;

        // Header, parties and tax breakdowns.
        /// <summary>
        /// Keeps the elements DescriptionLabelFilter.IsStandaloneText accepts.
        /// </summary>
        internal DocumentPage PageWithFilteredElements(DocumentPage page)
        {
            // The filter gets the page and its own array of the elements; the with expression
            // returns a new page with only Elements replaced, leaving the input page unchanged.
            var filter = new DescriptionLabelFilter { Page = page, PageElements = page.Elements.ToArray() };
            return page with { Elements = filter.PageElements.Where(filter.IsStandaloneText).ToArray() };
        }

        internal double CandidateWidth(PositionedText line) => line.Right - line.Left;

        internal string PageTextValue(DocumentPage page) => page.Text;

        internal string CandidateTextJ(PositionedText line) => line.Text;

        internal string CandidateTextPlain(PositionedText line) => line.Text;

        internal string CandidateTextK(PositionedText line) => line.Text;

        /// <summary>
        /// Requires both rate and category; LineVatGroupKeyValue reads both Values without
        /// checking, so it belongs only after this filter.
        /// </summary>
        internal bool LineHasVatData(InvoiceLine line) => line.VatRate.HasValue && line.VatCategory.HasValue;

        internal (string, decimal) LineVatGroupKeyValue(InvoiceLine line) => (line.VatCategory.Value, line.VatRate.Value);

        /// <summary>
        /// Lines without a net amount add nothing to the taxable amount.
        /// </summary>
        internal TaxBreakdown BuildTaxBreakdown(IGrouping<(string, decimal), InvoiceLine> group)
        {
            // Example: net amounts 10.00 and 0.50 at rate 7 give taxable 10.50 and 10.50 × 7 / 100
            // = 0.735, rounded away from zero to 0.74; a group whose lines all lack a net amount
            // gives 0 and 0.
            var taxable = group.Where(line => line.NetAmount.HasValue).Sum(line => line.NetAmount.Value);
            // Key.Item1 is the category and Key.Item2 the rate in percent, the same order
            // LineVatGroupKeyValue builds.
            return new TaxBreakdown(group.Key.Item1, group.Key.Item2, taxable,
                decimal.Round(taxable * group.Key.Item2 / 100m, 2, MidpointRounding.AwayFromZero));
        }

        internal decimal BreakdownRateValue(TaxBreakdown breakdown) => breakdown.Rate;

        // Labelled amounts.
        internal bool BuildLabelParts((PositionedText, Match) candidate) => candidate.Item2.Success;

        /// <summary>
        /// Trims the group text, so the string kept in the candidate is exactly the one parsed
        /// next.
        /// </summary>
        internal (PositionedText, string) CandidateTextFirst((PositionedText, Match) candidate) =>
            (candidate.Item1, candidate.Item2.Groups[StringTable.GetText46()].Value.Trim());

        /// <summary>
        /// Keeps the text and the parse result together: Item3 says whether parsing succeeded,
        /// Item4 holds the amount.
        /// </summary>
        internal (PositionedText, string, bool, decimal) BuildLabelParts((PositionedText, string) candidate)
        {
            var parsed = TryParseAmount(candidate.Item2, out var amount);
            return (candidate.Item1, candidate.Item2, parsed, amount);
        }

        /// <summary>
        /// True for candidates whose amount failed to parse; DateSourceText on the same tuple is
        /// its inverse.
        /// </summary>
        internal bool BuildLabelParts((PositionedText, string, bool, decimal) candidate) => !candidate.Item3;

        internal decimal CandidateTextFirst((PositionedText, string, bool, decimal) candidate) => candidate.Item4;

        internal bool MatchSucceededAlt((PositionedText, Match) candidate) => candidate.Item2.Success;

        /// <summary>
        /// Chains the two steps above: match to trimmed group text, then text to parse result.
        /// </summary>
        internal (PositionedText, string, bool, decimal) CandidateWithParsedGroup((PositionedText, Match) candidate) =>
            BuildLabelParts(CandidateTextFirst(candidate));

        internal bool DateSourceText((PositionedText, string, bool, decimal) candidate) => candidate.Item3;

        internal decimal MatchAmountNullable((PositionedText, string, bool, decimal) candidate) => candidate.Item4;

        internal double ElementConfidenceValue(TextElement element) => element.Confidence;

        // Summed net amounts per VAT rate.
        internal bool BuildLabelParts((string, int, decimal, string) row) => row.Item2 == 1;

        /// <summary>
        /// Row accessors: Item4 is the positioned line, which supplies page number and top, while
        /// Item1 is returned as is.
        /// </summary>
        internal int BuildLabelParts((string, decimal, string, PositionedText, double) row) => row.Item4.PageNumber;

        internal double CandidateTextFirst((string, decimal, string, PositionedText, double) row) => row.Item4.Top;

        internal double DateSourceText((string, decimal, string, PositionedText, double) row) => row.Item4.Top;

        internal string MatchAmountNullable((string, decimal, string, PositionedText, double) row) => row.Item1;

        /// <summary>
        /// True when every row in the group carries the same amount: 10 and 10 pass, 10 and 12
        /// fail; a LINQ group is never empty, so the count is at least 1.
        /// </summary>
        internal bool BuildTaxBreakdown(IGrouping<string, (string, decimal, string, PositionedText, double)> group) =>
            group.Select(row => row.Item2).Distinct().Count() == 1;

        internal (string, decimal, string, PositionedText, double) RowGroupFirstItem(IGrouping<string, (string, decimal, string, PositionedText, double)> group) =>
            group.First();

        /// <summary>
        /// Builds evidence from page number, bounds and text; only an Ocr source maps to
        /// EvidenceType.Ocr, and every other source, PdfText included, maps to Native.
        /// </summary>
        internal EvidenceReference BuildLabelParts((int, TextElement) item) =>
            new(item.Item1, item.Item2.Bounds, item.Item2.Text, item.Item2.Source == TextElementSource.Ocr ? EvidenceType.Ocr : EvidenceType.Native);

        internal double CandidateTextFirst((int, TextElement) item) => item.Item2.Confidence;

        internal decimal CandidateWithParsedGroup((string, decimal, string, PositionedText, double) row) => row.Item2;

        internal string RowTextValue((string, decimal, string, PositionedText, double) row) => row.Item3;

        internal decimal DateSourceText((string, int, decimal, string) row) => row.Item3;

        internal double ElementTopAlt(TextElement element) => element.Bounds.Top;

        internal double ElementLeftAltCopy(TextElement element) => element.Bounds.Left;

        /// <summary>
        /// Like the other element accessors, reads one property, giving queries a ready
        /// TextElement-to-string selector.
        /// </summary>
        internal string ElementTextCopy(TextElement element) => element.Text;
    }
}

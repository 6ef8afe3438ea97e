/*
 * Finds an invoice date and a total amount in an analysed document by trying rule-based passes in
 * a fixed order. ExtractInvoiceDate keeps a shared DateFieldExtractor context holding the
 * analysis, its rows, the filtered cells and each pass's pattern, which is assigned before the
 * pass uses the context. Each date pass parses candidates and groups them by value. If any
 * candidate is invalid or the values disagree, the whole search ends as Missing; exactly one value
 * returns it; no value moves on to the next pass. ExtractTotalAmount accepts a total only when it
 * is the single distinct number that IsBalancedAmount approves against the subtotal and tax
 * fields.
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
    private static DetectedField<DateOnly> ExtractInvoiceDate(
        DocumentAnalysis document,
        string allText,
        string preferredText)
    {
        var context = new DateFieldExtractor();
        context.Analysis = document;
        context.Rows = LineExtractor.GroupPageLines(context.Analysis, true);
        context.Cells = context.Rows.Where(row => context.IsNotHeaderOrFooter(row)).ToArray();
        // When any row was dropped as header or footer, both texts are rebuilt from the remaining
        // cells, and every later pass searches these rebuilt texts instead of the caller's.
        if (context.Cells.Length != context.Rows.Count)
        {
            allText = preferredText = string.Join(StringTable.GetText134(), context.Cells.Select(cell => DelegateCache.Instance.CandidateTextOfCandidate(cell)));
        }

        var europe = new Regex(StringTable.GetText135(), RegexOptions.IgnoreCase);
        var slash = new Regex(StringTable.GetText136(), RegexOptions.IgnoreCase);

        // The europe pattern runs first; the slash pattern runs only when the europe pass found
        // neither a value nor a conflict.
        foreach (var regex in new[] { europe, slash })
        {
            var matcher = new DateMatchExtractor { Extractor = context, DatePattern = regex };
            // The europe pass, or a document where no page passes PageHasAnyElement, searches
            // preferredText and then allText; otherwise the slash pass searches only the joined
            // text of cells that pass IsLowConfidenceSingle.
            var searchSources = matcher.DatePattern != slash || !matcher.Extractor.Analysis.Pages.Any(page => DelegateCache.Instance.PageHasAnyElement(page))
                ? new[] { preferredText, allText }
                : new[]
                {
                    string.Join(StringTable.GetText134(), matcher.Extractor.Cells
                        .Where(cell => DelegateCache.Instance.IsLowConfidenceSingle(cell))
                        .Select(cell => DelegateCache.Instance.CandidateTextCopy(cell))),
                };
            // Fields without a value are kept here so the invalid check below still sees them.
            var fieldsOnly = searchSources
                .SelectMany(source => matcher.FindDateMatches(source))
                .Select(match => matcher.ParseMatchedDate(match))
                .ToArray();
            // For example, three matches of the same date make one group and that date is
            // returned, while two different dates make two groups and the result is Missing.
            var distinct = fieldsOnly
                .Where(field => DelegateCache.Instance.DateFieldHasValueCheck(field))
                .GroupBy(field => DelegateCache.Instance.DateFieldValueGet(field))
                .ToArray();

            if (fieldsOnly.Any(field => DelegateCache.Instance.DateFieldIsInvalid(field)) || distinct.Length > 1)
            {
                return Detected.Missing<DateOnly>(StringTable.GetText137());
            }

            if (distinct.Length == 1)
            {
                return distinct[0].First();
            }
        }

        context.PrimaryDatePattern = new Regex(StringTable.GetText138(), RegexOptions.IgnoreCase);
        var datePattern = context.PrimaryDatePattern;
        // When no rows were filtered, the first page's text is used, falling back to allText if
        // there is no page or its text is null. After filtering, the rebuilt allText is used.
        var secondarySource = context.Cells.Length == context.Rows.Count
            ? context.Analysis.Pages.FirstOrDefault()?.Text ?? allText
            : allText;
        // Both sources are joined into one string, so a date found in both lands in a single group
        // rather than causing a conflict.
        var genericGlobal = datePattern.Matches(string.Join(StringTable.GetText134(), new[] { preferredText, secondarySource }))
            .Select(match => context.ParseDateMatch(match))
            .ToArray();
        var genericGroups = genericGlobal
            .Where(field => DelegateCache.Instance.DateFieldHasValueSecond(field))
            .GroupBy(field => DelegateCache.Instance.DateFieldValueSecond(field))
            .ToArray();
        if (genericGlobal.Any(field => DelegateCache.Instance.DateFieldIsInvalidSecond(field)) || genericGroups.Length > 1)
        {
            return Detected.Missing<DateOnly>(StringTable.GetText137());
        }

        if (genericGroups.Length == 1)
        {
            return genericGroups[0].First();
        }

        context.SecondaryDatePattern = new Regex(StringTable.GetText139(), RegexOptions.IgnoreCase);
        // Only preferredText is searched unless it is empty.
        var labeled = context.SecondaryDatePattern.Matches(preferredText.Length > 0 ? preferredText : allText)
            .Select(match => context.ParseAlternateDateMatch(match))
            .Where(field => DelegateCache.Instance.DateFieldHasValueThird(field))
            .GroupBy(field => DelegateCache.Instance.DateFieldValueThird2(field))
            .ToArray();
        if (labeled.Length != 0)
        {
            // Labeled matches are cross-checked: short-number cells parsed by ParseRowDate are
            // added to one field per labeled group, and more than one distinct value means the
            // document disagrees with itself.
            var distinctLabeled = context.Cells
                .Where(cell => DelegateCache.Instance.CandidateIsShortNumber(cell))
                .Select(cell => context.ParseRowDate(cell))
                .Where(field => DelegateCache.Instance.DateFieldHasValueFourth(field))
                .Concat(labeled.Select(group => DelegateCache.Instance.BuildTaxBreakdown(group)))
                .Select(field => DelegateCache.Instance.DateFieldValueFourth(field))
                .Distinct()
                .Count();
            if (distinctLabeled > 1)
            {
                return Detected.Missing<DateOnly>(StringTable.GetText137());
            }
        }

        if (labeled.Length == 1)
        {
            return labeled[0].First();
        }

        // Several distinct labeled values cannot be settled, so the result is Missing.
        if (labeled.Length > 1)
        {
            return Detected.Missing<DateOnly>(StringTable.GetText137());
        }

        // Unlike the other patterns, this one is case-sensitive.
        context.DueDatePattern = new Regex(StringTable.GetText140());

        // Two labels are tried in order. Cells matching a label lead to nearby date cells, and
        // those cells are parsed.
        foreach (var label in new[] { StringTable.GetText141(), StringTable.GetText142() })
        {
            var fallback = new FallbackContext { Extractor = context, Pattern = label };
            var candidates = fallback.Extractor.Cells
                .Where(cell => fallback.MatchesPatternRow(cell))
                .SelectMany(cell => fallback.Extractor.FindNearbyDateCells(cell))
                .Select(cell => fallback.Extractor.ParseDateFromRow(cell))
                .ToArray();
            var distinct = candidates
                .Where(field => DelegateCache.Instance.DateFieldHasValueFifth(field))
                .GroupBy(field => DelegateCache.Instance.DateFieldValueFifth(field))
                .ToArray();
            if (candidates.Any(field => DelegateCache.Instance.DateFieldIsInvalidThird(field)) || distinct.Length > 1)
            {
                return Detected.Missing<DateOnly>(StringTable.GetText137());
            }

            if (distinct.Length == 1)
            {
                // The confidence of 0.82 sits below the pattern passes, and the source text is
                // taken from the first field in the agreeing group.
                return CreateDetectedField(fallback.Extractor.Analysis, distinct[0].Key, distinct[0].First().OriginalText, 0.82, StringTable.GetText137());
            }
        }

        context.IssueDatePattern = new Regex(StringTable.GetText143(), RegexOptions.IgnoreCase);
        // Set before the label-row filter runs, so that filter sees whether any cell at all
        // matches the date pattern.
        context.AllowAnyPosition = context.Cells.Any(cell => DelegateCache.Instance.CandidateMatchesDatePattern(cell));
        var sourceFields = context.Cells
            .Where(cell => context.IsDateLabelRow(cell))
            .Select(cell => context.PairRowWithDate(cell))
            .ToArray();
        var sourceFieldsByDate = sourceFields
            .Where(item => DelegateCache.Instance.BuildLabelParts(item))
            .GroupBy(item => DelegateCache.Instance.CandidateTextFirst(item))
            .ToArray();

        // Fails when any pair is flagged by DateSourceText, when no pair survives, or when the
        // pairs give more than one date.
        if (sourceFields.Any(item => DelegateCache.Instance.DateSourceText(item)) || sourceFieldsByDate.Length != 1)
        {
            return Detected.Missing<DateOnly>(StringTable.GetText137());
        }

        // The anchor is stored on the context before IsOnDatePage and FindDateEvidence run over
        // the pages.
        context.DateAnchor = sourceFieldsByDate[0].First();
        var evidence = context.Analysis.Pages
            .Where(page => context.IsOnDatePage(page))
            .SelectMany(page => context.FindDateEvidence(page))
            .ToArray();

        // This last heuristic pass reports the lowest confidence, 0.7, using the anchor's date and
        // its label row's text.
        return new DetectedField<DateOnly>(
            context.DateAnchor.Item2.Value,
            0.7,
            FieldStatus.Detected,
            DetectionMethod.Heuristic,
            context.DateAnchor.Item1.Text,
            evidence,
            false,
            StringTable.GetText137());
    }

    private static DetectedField<decimal> ExtractTotalAmount(
        DocumentAnalysis document,
        string allText,
        string preferredText,
        DetectedField<decimal> subtotal,
        DetectedField<decimal> tax)
    {
        var amounts = new AmountPair { FirstAmount = subtotal, TotalAmount = tax };
        // Without both subtotal and tax there is nothing to balance a total against, so the result
        // is Missing.
        if (!amounts.FirstAmount.HasValue || !amounts.TotalAmount.HasValue)
        {
            return Detected.Missing<decimal>(StringTable.GetText119());
        }

        var numberPattern = new Regex(StringTable.GetText144());
        foreach (var source in new[] { preferredText, allText })
        {
            // Candidates are made distinct by matched text, so the same amount written in two ways
            // counts as two candidates and blocks this source.
            var candidates = numberPattern.Matches(source)
                .Select(match => DelegateCache.Instance.MatchGroupValue(match))
                .Where(value => amounts.IsBalancedAmount(value))
                .Distinct()
                .ToArray();
            // If the only candidate fails TryParseAmount, the search moves on to the next source
            // instead of returning.
            if (candidates.Length == 1 && TryParseAmount(candidates[0], out var total))
            {
                return CreateDetectedField(document, total, candidates[0], 0.86, StringTable.GetText119());
            }
        }

        return Detected.Missing<decimal>(StringTable.GetText119());
    }
}

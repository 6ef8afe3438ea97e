/*
 * Pulls the issue date, service period, due date, payment terms, totals and invoice lines out of
 * an analyzed document. It matches patterns from StringTable against the flattened text and
 * against positioned lines that LineExtractor groups per page. The methods are independent static
 * helpers, and each returns DetectedField values carrying a status, a confidence, raw evidence
 * text and a field key. Most searches accept a value only when their candidates reduce to exactly
 * one distinct result; several distinct results become Missing, or null for totals, rather than a
 * pick. EnrichPaymentInfo refines an existing PaymentInformation, and its OCR and terms steps skip
 * fields the user has confirmed.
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
    /// The service period is tried in three stages: first an explicit start/end pair, then a
    /// compact form where both dates share a year, and last a plain check for the period label. The
    /// issue date is found independently of how the period turns out.
    /// </summary>
    private static (DetectedField<DateOnly> IssueDate, DetectedField<DateOnly> ServicePeriodStart, DetectedField<DateOnly> ServicePeriodEnd) ExtractDates(
        DocumentAnalysis analysis, string text)
    {
        var issue = DetectDateField(analysis, text, new Regex(StringTable.GetText262(), RegexOptions.IgnoreCase), StringTable.GetText259());

        // The second issue pattern runs only when the first found nothing at all; a field the
        // first pattern returned with any other status, such as Invalid, is kept.
        if (issue.Status == FieldStatus.Missing)
        {
            issue = DetectDateField(analysis, text, new Regex(StringTable.GetText263(), RegexOptions.IgnoreCase), StringTable.GetText259());
        }

        var labelPattern = StringTable.GetText264();
        var blockPattern = new Regex(StringTable.GetText265(), RegexOptions.IgnoreCase);
        var rangeSource = LineExtractor.EnumerateBlockTexts(analysis, blockPattern, false);
        var linePattern = string.Concat(StringTable.GetText266(), labelPattern, StringTable.GetText267());
        // The search text is the document text followed by the normalized text of every block
        // matching blockPattern, all joined with one separator. The same period found in both
        // places is collapsed by the DistinctBy below.
        var matchesText = string.Concat(text, StringTable.GetText134(), string.Join(StringTable.GetText134(), rangeSource.Select(x => NormalizeText(x))));
        // The date pattern is inserted twice with its placeholder replaced differently, giving
        // separate start and end groups. Matches are deduplicated on the pair of captured texts,
        // so repeats of one period count once.
        var matches = new Regex(string.Concat(linePattern, StringTable.GetText268(), StringTable.GetText269().Replace(StringTable.GetText270(), StringTable.GetText271()), StringTable.GetText272(), StringTable.GetText269().Replace(StringTable.GetText270(), StringTable.GetText273())), RegexOptions.IgnoreCase)
            .Matches(matchesText)
            .DistinctBy(x => (x.Groups[StringTable.GetText274()].Value, x.Groups[StringTable.GetText276()].Value))
            .ToArray();

        // With exactly one distinct pair, each side is re-detected with the plain date pattern so
        // that parsing and validation follow DetectDateField. Two or more different pairs fall
        // through instead of choosing one.
        if (matches.Length == 1)
        {
            return (issue,
                    DetectDateField(analysis, matches[0].Groups[StringTable.GetText274()].Value, new Regex(StringTable.GetText269()), StringTable.GetText275()),
                    DetectDateField(analysis, matches[0].Groups[StringTable.GetText276()].Value, new Regex(StringTable.GetText269()), StringTable.GetText277()));
        }

        var ambiguousMatches = new Regex(
            string.Concat(linePattern, StringTable.GetText278()),
            RegexOptions.IgnoreCase)
            .Matches(matchesText)
            .DistinctBy(x => x.Value)
            .ToArray();

        if (ambiguousMatches.Length == 1)
        {
            var match = ambiguousMatches[0];
            // DateOnly throws ArgumentOutOfRangeException for a month or day outside its range,
            // for example day 31 in month 4. That pair is then treated as no match and control
            // falls through to the label check.
            try
            {
                var year = int.Parse(match.Groups[StringTable.GetText279()].Value);

                // When the start-month group did not take part in the match, the end month is
                // reused, so a range naming one month puts both days in that month.
                var start = new DateOnly(year,
                    int.Parse(match.Groups[match.Groups[StringTable.GetText280()].Success ? StringTable.GetText280() : StringTable.GetText281()].Value),
                    int.Parse(match.Groups[StringTable.GetText282()].Value));
                var end = new DateOnly(year, int.Parse(match.Groups[StringTable.GetText281()].Value), int.Parse(match.Groups[StringTable.GetText283()].Value));
                // Both dates take the same year, so a range crossing a year end is dropped. For
                // example, start month 12 day 20 and end month 1 day 5 give a start later than the
                // end.
                if (start <= end)
                {
                    return (issue,
                            CreateDetectedField(analysis, start, match.Groups[StringTable.GetText284()].Value, 0.84, StringTable.GetText275()),
                            CreateDetectedField(analysis, end, match.Groups[StringTable.GetText284()].Value, 0.84, StringTable.GetText277()));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Invalid ambiguous date pair.
            }
        }
        
        // This is reached when no period was parsed. If the label is present, both ends become
        // Invalid with the label text as the raw value, which keeps this case apart from a
        // document with no period label (Missing below).
        var labelMatch = Regex.Match(text, string.Concat(labelPattern, StringTable.GetText285()), RegexOptions.IgnoreCase);
        if (labelMatch.Success)
        {
            return (issue,
                    Detected.Invalid<DateOnly>(labelMatch.Value, DetectionMethod.DeterministicRule, StringTable.GetText275()),
                    Detected.Invalid<DateOnly>(labelMatch.Value, DetectionMethod.DeterministicRule, StringTable.GetText277()));
        }

        return (issue,
                Detected.Missing<DateOnly>(StringTable.GetText275()),
                Detected.Missing<DateOnly>(StringTable.GetText277()));
    }

    private static PaymentInformation EnrichPaymentInfo(DocumentAnalysis analysis, PaymentInformation payment, string text)
    {
        // The flat-text due-date pattern is used only when no due date is set yet.
        if (!payment.DueDate.HasValue)
        {
            payment = payment with { DueDate = DetectDateField(analysis, text, new Regex(StringTable.GetText286(), RegexOptions.IgnoreCase), StringTable.GetText238()) };
        }

        // The OCR pass runs only when the due date is neither user confirmed nor Verified, and
        // only if at least one page was read by OCR.
        if (!payment.DueDate.UserConfirmed && payment.DueDate.Status != FieldStatus.Verified)
        {
            if (analysis.Pages.Any(x => x.OcrUsed))
            {
                var words = LineExtractor.GroupPageLines(analysis, true);
                var ocrDueDates = new List<(DetectedField<DateOnly> Field, PositionedText Label, PositionedText Value)>();
                // Labels are lines whose whole text is the word "due" in any letter case.
                foreach (var label in words.Where(x => Regex.IsMatch(x.Text, @"(?i)^due$")))
                {
                    // The label's page is grouped again with only the elements in the band below the
                    // label.
                    var ocrWords = LineExtractor.GroupPageLines(analysis with
                    {
                        Pages = analysis.Pages.Where(x => x.PageNumber == label.PageNumber).Select(new DueDateCandidate { Row = label }.WithElementsInRowBand).ToArray()
                    }, false);
                    // Only a lone word shaped like one or two digits, one or two digits and a
                    // four-digit year, separated by slashes or hyphens, is taken. Zero or several
                    // such words leave this label unused.
                    var nearestValues = ocrWords.Where(x => Regex.IsMatch(x.Text, @"(?i)^\d{1,2}[/-]\d{1,2}[/-]\d{4}$")).ToArray();
                    if (nearestValues.Length == 1)
                    {
                        var value = nearestValues[0];
                        ocrDueDates.Add((DetectDateField(analysis, value.Text, new Regex(StringTable.GetText269()), StringTable.GetText238()), label, value));
                    }
                }

                if (ocrDueDates.Count > 0)
                {
                    // Each OCR result is reduced to its status plus the invariant "O" form of the
                    // date, so equal dates read under different labels compare equal.
                    var distinct = ocrDueDates.Select(x => (x.Field.Status, Normalized: x.Field.HasValue ? x.Field.Value.ToString("O", CultureInfo.InvariantCulture) : null)).Distinct().ToArray();
                    // Disagreement clears the field. If there is more than one distinct result, or
                    // an existing due date that any OCR date contradicts, the due date is set to
                    // Missing instead of picking one.
                    if (distinct.Length != 1 || (payment.DueDate.HasValue && ocrDueDates.Any(x => x.Field.HasValue && x.Field.Value != payment.DueDate.Value)))
                    {
                        payment = payment with { DueDate = Detected.Missing<DateOnly>(StringTable.GetText238()) };
                    }
                    else if (ocrDueDates[0].Field.Status == FieldStatus.Verified)
                    {
                        // When all results agree and the first is Verified, it replaces the due
                        // date as is.
                        payment = payment with { DueDate = ocrDueDates[0].Field };
                    }
                    else if (ocrDueDates[0].Field.HasValue)
                    {
                        // Otherwise a single agreed value becomes a Supported field at 0.84, with
                        // raw text joined from every value word and evidence taken from every
                        // label and value word. If no result has a value, the due date is left
                        // unchanged.
                        var evidence = ocrDueDates.SelectMany(x => new[] { x.Label, x.Value }).SelectMany(new DueDateEvidenceCollector { Analysis = analysis }.FindPageEvidence).Distinct().ToArray();
                        payment = payment with { DueDate = new DetectedField<DateOnly>(
                            ocrDueDates[0].Field.Value,
                            0.84,
                            FieldStatus.Supported,
                            DetectionMethod.GeometricInference,
                            string.Join(StringTable.GetText134(), ocrDueDates.Select(x => x.Value.Text)),
                            evidence,
                            false,
                            StringTable.GetText238()) };
                    }
                }
            }
        }

        // Existing terms matching this rejection pattern are dropped unless user confirmed; the
        // same pattern rejects candidate rows below.
        if (payment.PaymentTerms.HasValue && Regex.IsMatch(payment.PaymentTerms.Value!, StringTable.GetText132()) && !payment.PaymentTerms.UserConfirmed)
        {
            payment = payment with { PaymentTerms = Detected.Missing<string>(StringTable.GetText239()) };
        }

        var textLines = LineExtractor.GroupPageLines(analysis, true);
        var candidateLines = new List<(string Value, PositionedText[] Words)>();
        var rows = textLines.Where(x => Regex.IsMatch(x.Text, StringTable.GetText287(), RegexOptions.IgnoreCase));
        foreach (var row in rows)
        {
            var candidates = new List<PositionedText> { row };
            // The label text is stripped from each terms row, and the remainder is the value found
            // so far; a remainder matching the rejection pattern discards the whole row.
            var value = Regex.Replace(row.Text, StringTable.GetText287(), StringTable.GetText156(), RegexOptions.IgnoreCase);
            if (!Regex.IsMatch(value, StringTable.GetText132()))
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    // An empty remainder is filled from the one other line on the same page whose
                    // left edge is within a quarter of the row's width. For example, a row with
                    // Left 0.10 and Right 0.30 allows Left from 0.05 to 0.15. That line need not
                    // lie below the row, and two or more matches fill nothing.
                    var next = textLines.Where(x => x.PageNumber == row.PageNumber && Math.Abs(x.Left - row.Left) <= (row.Right - row.Left) * 0.25 && !Regex.IsMatch(x.Text, StringTable.GetText287(), RegexOptions.IgnoreCase)).ToArray();
                    if (next.Length == 1)
                    {
                        value = next[0].Text;
                        candidates.Add(next[0]);
                    }
                }

                var last = row;
                // Lines below the row whose left edges lie within 0.024 of it are then appended in
                // top-to-bottom order.
                foreach (var next in textLines.Where(x => x.PageNumber == row.PageNumber && x.Top > row.Top && Math.Abs(x.Left - row.Left) <= 0.024).OrderBy(x => x.Top))
                {
                    // The gap is measured from the last appended line, so a chain can run on as
                    // long as each step stays within 0.024.
                    if (next.Top - last.Top > 0.024)
                    {
                        break;
                    }
                    if (Regex.IsMatch(next.Text, StringTable.GetText288(), RegexOptions.IgnoreCase))
                    {
                        break;
                    }
                    // A line continues the value if the value so far is non-empty and its end does
                    // not match the ending pattern, if the line itself matches the continuation
                    // pattern, or if one of three paired value/line patterns holds.
                    var continues = (!string.IsNullOrWhiteSpace(value) && !Regex.IsMatch(value.TrimEnd(), StringTable.GetText289()))
                        || Regex.IsMatch(next.Text, StringTable.GetText290(), RegexOptions.IgnoreCase)
                        || (Regex.IsMatch(value, StringTable.GetText291(), RegexOptions.IgnoreCase) && Regex.IsMatch(next.Text, StringTable.GetText292(), RegexOptions.IgnoreCase))
                        || (Regex.IsMatch(value, StringTable.GetText293(), RegexOptions.IgnoreCase) && Regex.IsMatch(next.Text, StringTable.GetText294(), RegexOptions.IgnoreCase))
                        || (Regex.IsMatch(value, StringTable.GetText295(), RegexOptions.IgnoreCase) && Regex.IsMatch(next.Text, StringTable.GetText296(), RegexOptions.IgnoreCase));
                    if (!continues)
                    {
                        break;
                    }
                    value = value + StringTable.GetText115() + next.Text;
                    candidates.Add(next);
                    last = next;
                }

                // A row whose value is still blank after both steps yields no candidate.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    candidateLines.Add((value, [.. candidates]));
                }
            }
        }

        // Candidates are deduplicated on value text, so the same terms on two rows count once,
        // with the first row's words as evidence.
        var distinctTerms = candidateLines.DistinctBy(x => x.Value).ToArray();
        // One distinct value becomes Supported at 0.84, several become Missing, and none leaves
        // the existing terms as they were.
        if (!payment.PaymentTerms.UserConfirmed && distinctTerms.Length == 1)
        {
            var term = distinctTerms[0];
            var evidence = term.Words.SelectMany(new DueDateEvidenceCollector { Analysis = analysis }.FindPageEvidence).Distinct().ToArray();
            payment = payment with { PaymentTerms = new DetectedField<string>(term.Value, 0.84, FieldStatus.Supported, DetectionMethod.GeometricInference, string.Join(StringTable.GetText134(), term.Words.Select(x => x.Text)), evidence, false, StringTable.GetText239()) };
        }
        else if (!payment.PaymentTerms.UserConfirmed && distinctTerms.Length > 1)
        {
            payment = payment with { PaymentTerms = Detected.Missing<string>(StringTable.GetText239()) };
        }

        // The flat-text fallback runs only when no terms value remains and no row produced a
        // candidate; exactly one distinct trimmed match is accepted.
        if (!payment.PaymentTerms.HasValue && distinctTerms.Length == 0)
        {
            var termsPattern = new Regex(StringTable.GetText297(), RegexOptions.IgnoreCase);
            var expression = termsPattern.Matches(text).Select(x => x.Value.Trim()).Distinct().ToArray();
            if (expression.Length == 1)
            {
                payment = payment with { PaymentTerms = CreateDetectedField(analysis, expression[0], expression[0], 0.84, StringTable.GetText239()) };
            }
        }

        return payment;
    }

    /// <summary>
    /// Totals come from a single line holding three or four amounts, where the last three are taken
    /// as subtotal, tax and total. The method returns null unless exactly one distinct candidate
    /// survives.
    /// </summary>
    private static (DetectedField<decimal> Subtotal, DetectedField<decimal> Tax, DetectedField<decimal> Total)? ExtractTotals(DocumentAnalysis analysis)
    {
        var lineSource = LineExtractor.GroupPageLines(analysis, false);
        var candidates = new List<(decimal Subtotal, decimal Tax, decimal Total, string Evidence)>();
        foreach (var label in lineSource.Where(x => Regex.IsMatch(x.Text, @"(?i)(?:invoice\s+total|balance\s+due|(?:grand\s+)?total)\b")))
        {
            // Every line on the label's page at or below it is scanned, including the label line
            // itself.
            foreach (var line in lineSource.Where(x => x.PageNumber == label.PageNumber && x.Top >= label.Top))
            {
                var amounts = Regex.Matches(line.Text, StringTable.GetText298()).Select(x => x.Value).ToArray();
                // With four amounts, the first is ignored. The sum must hold within 0.02: 100.00
                // plus 8.25 against 108.25 passes, while against 108.28 (off by 0.03) it fails.
                if (amounts.Length >= 3 && amounts.Length <= 4 && TryParseAmount(amounts[amounts.Length - 3], out var subtotal) && TryParseAmount(amounts[amounts.Length - 2], out var tax) && TryParseAmount(amounts[amounts.Length - 1], out var total) && Math.Abs(subtotal + tax - total) <= 0.02m)
                {
                    candidates.Add((subtotal, tax, total, line.Text));
                }
            }
        }

        // Distinct compares the amounts and the line text. One line reached from several labels
        // therefore counts once, but the same amounts on two different lines make two candidates
        // and a null result.
        var distinct = candidates.Distinct().ToArray();
        return distinct.Length == 1 ? (CreateDetectedField(analysis, distinct[0].Subtotal, distinct[0].Evidence, 0.84, StringTable.GetText119()), CreateDetectedField(analysis, distinct[0].Tax, distinct[0].Evidence, 0.84, StringTable.GetText121()), CreateDetectedField(analysis, distinct[0].Total, distinct[0].Evidence, 0.84, StringTable.GetText123())) : null;
    }

    /// <summary>
    /// Each row that matches the line pattern and has two parseable amounts becomes an invoice
    /// line, provided the nearest row above it on the same page matches the description pattern.
    /// </summary>
    private static IReadOnlyList<InvoiceLine> ExtractInvoiceLines(DocumentAnalysis analysis)
    {
        var rows = LineExtractor.GroupPageLines(analysis, false);
        var lines = new List<InvoiceLine>();
        foreach (var line in rows)
        {
            var match = Regex.Match(line.Text, StringTable.GetText299(), RegexOptions.IgnoreCase);
            if (match.Success && TryParseAmount(match.Groups[StringTable.GetText172()].Value, out var subtotal) && TryParseAmount(match.Groups[StringTable.GetText46()].Value, out var total))
            {
                // The nearest row is the one with the greatest Top that is still above the line;
                // only that one row is tested.
                var label = rows.Where(x => x.PageNumber == line.PageNumber && x.Top < line.Top).OrderByDescending(x => x.Top).FirstOrDefault();
                if (label is not null && Regex.IsMatch(label.Text, StringTable.GetText300(), RegexOptions.IgnoreCase))
                {
                    // Ordinals count accepted lines only, starting at 1, and serve as both the id
                    // string and the number.
                    var ordinal = lines.Count + 1;
                    // The remaining fields are created Missing. The first parsed amount feeds the
                    // field keyed by GetText174 and decides whether the derived text field is
                    // added; the second amount feeds the field keyed by GetText305.
                    lines.Add(new InvoiceLine(ordinal.ToString(), ordinal, CreateDetectedField(analysis, label.Text, label.Text, 0.8, StringTable.GetText301()),
                        Detected.Missing<decimal>(StringTable.GetText302()), Detected.Missing<string>(StringTable.GetText303()), Detected.Missing<decimal>(StringTable.GetText304()), Detected.Missing<decimal>(null), Detected.Missing<decimal>(null),
                        CreateDetectedField(analysis, total, line.Text, 0.8, StringTable.GetText305()), CreateDetectedField(analysis, subtotal, line.Text, 0.8, StringTable.GetText174()), subtotal > decimal.Zero ? new DetectedField<string>(StringTable.GetText175(), 0.8, FieldStatus.Supported, DetectionMethod.Derived, line.Text, null, false, StringTable.GetText176()) : Detected.Missing<string>(StringTable.GetText176())));
                }
            }
        }

        return lines;
    }
}

/*
 * Refines fields of an extracted invoice by scanning page lines that LineExtractor.GroupPageLines
 * builds from a DocumentAnalysis. Each resolver leaves a user-confirmed field alone, collects
 * regex matches from lines that pass position checks, and removes duplicate values. A value is
 * accepted only when exactly one distinct candidate remains, and it is wrapped with its source
 * line through BuildEvidenceField; conflicting candidates turn the field into a Missing result.
 * Position checks compare Top and Left bounds against small tolerances, mostly on the same page.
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
    /// Matches German or English invoice-date labels, such as "Rechnungsdatum", "Rech. Datum" or
    /// "Invoice Date".
    /// </summary>
    private const string InvoiceDateLabelPattern = """(?:Rechnungs[ \-]?datum|Rech(?:n)?\.?[ \-]?Datum|Datum\s+der\s+Rechnung|Ausgestellt\s+am|Fakturadatum|Invoice\s*Date|Ausstellungsdatum|Belegdatum|Rechnung\s+vom)""";
    /// <summary>
    /// The bare "PO" alternative also matches, without a following "number" or "no".
    /// </summary>
    private const string OrderNumberLabelPattern = """(?:(?:Ihre?\s+)?(?:Auftrags|Bestell)[ \-]?(?:nummer|nr\.?)|Purchase[ \t]+order[ \t]+(?:number|no\.?)|PO(?:[ \-]?(?:number|no\.?))?)""";
    /// <summary>
    /// ^ and $ make the pattern accept only a whole line, with an optional "vollständig" and a
    /// trailing colon.
    /// </summary>
    private const string ReplacesInvoicePattern = """^(?:Diese|Die\s+vorliegende|Unsere|Die\s+aktuelle)\s+Rechnung\s+ersetzt(?:\s+vollständig)?\s*:?\s*$""";
    /// <summary>
    /// The four forms are ISO year-month-day, day and month with a four-digit year, a day with a
    /// month word, and a dotted two-digit year. (?!\d) rejects a match that a digit follows, so
    /// "1.2.20245" yields no date at its start.
    /// </summary>
    private const string InvoiceDateValuePattern = """(?<value>\d{4}\s*-\s*\d{2}\s*-\s*\d{2}|\d{1,2}\s*[./-]\s*\d{1,2}\s*[./-]\s*\d{4}|\d{1,2}\.\s*[\p{L}]+\.?\s+\d{4}|\d{1,2}\s*\.\s*\d{1,2}\s*\.\s*\d{2})(?!\d)""";

    /// <summary>
    /// Rebuilds each line's row from raw page elements, reads a tax-number match from the joined
    /// row text, and keeps values holding 4 to 20 digits.
    /// </summary>
    private static Party ApplyTaxNumberFallback(DocumentAnalysis analysis, Party party)
    {
        if (party.TaxNumber.UserConfirmed) return party;
        var anchors = LineExtractor.GroupPageLines(analysis, true).Where(line => line.Text.Length > 0).ToArray();
        if (anchors.Length == 0) return party;

        var candidates = new List<(string, PositionedText)>();
        foreach (var anchor in anchors)
        {
            // Single throws unless exactly one page carries the anchor's page number.
            var elements = analysis.Pages.Single(page => page.PageNumber == anchor.PageNumber).Elements
                .Where(element => Math.Abs(element.Bounds.Top - anchor.Top) < 0.01).ToArray();
            if (elements.Length == 0) continue;

            // Example: the anchor Top is 0.300 and the elements are at 0.295, 0.298 and 0.309. All
            // three lie within 0.01 of the anchor, rowTop becomes 0.295, and the cutoff of 0.300
            // drops the 0.309 element.
            var rowTop = elements.Min(element => element.Bounds.Top);
            var row = elements
                .Where(element => element.Bounds.Top <= rowTop + 0.005)
                .OrderBy(element => element.Bounds.Left).ToArray();
            // The box runs from the leftmost element to the furthest right edge among the row's
            // elements.
            var rowText = new PositionedText(anchor.PageNumber, row[0].Bounds.Left, rowTop, row.Max(element => element.Bounds.Left + element.Bounds.Width),
                string.Join(StringTable.GetText115(), row.Select(element => element.Text)));
            var match = Regex.Match(rowText.Text, StringTable.GetText116());
            if (match.Success)
            {
                var value = match.Groups[StringTable.GetText17()].Value.Trim();
                // Only digits are counted, so "12/345/67890" counts 10 and is kept.
                if (value.Count(char.IsDigit) is >= 4 and <= 20) candidates.Add((value, rowText));
            }
        }
        var distinct = candidates.DistinctBy(candidate => candidate.Item1).ToArray();
        // With no row candidate, an existing value with at least four digits is kept. Otherwise
        // zero or several distinct candidates give Missing.
        if (distinct.Length == 0 && party.TaxNumber.HasValue && party.TaxNumber.Value.Count(char.IsDigit) >= 4) return party;
        return party with { TaxNumber = distinct.Length == 1 ? BuildEvidenceField(analysis, distinct[0].Item1, distinct[0].Item1, distinct[0].Item2, StringTable.GetText117()) : Detected.Missing<string>(StringTable.GetText117()) };
    }

    private static (DetectedField<decimal>, DetectedField<decimal>, DetectedField<decimal>) FillMissingAmounts(
        DocumentAnalysis analysis, DetectedField<decimal> net, DetectedField<decimal> tax, DetectedField<decimal> gross)
    {
        // Passed by ref, so the net, tax and gross lookups share one context in that order.
        AmountFieldContext context = default;
        context.Document = analysis;
        context.Items = LineExtractor.GroupPageLines(context.Document, false);
        if (!net.HasValue) net = ExtractLabeledAmount(StringTable.GetText118(), StringTable.GetText119(), ref context);
        if (!tax.HasValue) tax = ExtractLabeledAmount(StringTable.GetText120(), StringTable.GetText121(), ref context);
        if (!gross.HasValue) gross = ExtractLabeledAmount(StringTable.GetText122(), StringTable.GetText123(), ref context);
        return (net, tax, gross);
    }

    internal static PaymentInformation ResolveBic(DocumentAnalysis analysis, PaymentInformation payment, Party seller, Party buyer)
    {
        if (payment.Bic.UserConfirmed) return payment;
        // Ein BIC ohne Etikett darf nur aus einem Kreditinstitutsblock stammen.
        var lines = LineExtractor.GroupPageLines(analysis, true);
        var candidates = new List<(string, PositionedText)>();
        foreach (var line in lines)
        {
            // A label either sits on the line itself or on a same-page line starting less than
            // 0.03 above it.
            var hasLabel = Regex.IsMatch(line.Text, StringTable.GetText124(), RegexOptions.IgnoreCase)
                || lines.Any(other => other.PageNumber == line.PageNumber
                    && other.Top < line.Top
                    && line.Top - other.Top < 0.03
                    && Regex.IsMatch(other.Text, StringTable.GetText124(), RegexOptions.IgnoreCase));
            // This applies only when an IBAN is known. A same-page line holding that IBAN and
            // starting less than 0.08 below qualifies.
            var nearIban = payment.Iban.HasValue
                && lines.Any(other => other.PageNumber == line.PageNumber
                    && other.Top > line.Top
                    && other.Top - line.Top < 0.08
                    && string.Concat(other.Text.Where(c => !char.IsWhiteSpace(c))).Contains(
                        string.Concat(payment.Iban.Value.Where(c => !char.IsWhiteSpace(c))), StringComparison.OrdinalIgnoreCase));
            // A line that qualifies is still skipped when ClassifyNearestParty returns either of
            // the two excluded owner values.
            var skip = !hasLabel && !nearIban;
            if (!skip)
            {
                var owner = ClassifyNearestParty(line, lines, seller, buyer);
                skip = owner == StringTable.GetText125() || owner == StringTable.GetText126();
            }
            if (skip) continue;
            foreach (Match match in Regex.Matches(line.Text, StringTable.GetText127()))
                if (!IsExcludedBicCandidate(match.Value)) candidates.Add((match.Value, line));
        }
        var distinct = candidates.DistinctBy(candidate => candidate.Item1).ToArray();
        if (distinct.Length == 1) return payment with { Bic = BuildEvidenceField(analysis, distinct[0].Item1, distinct[0].Item1, distinct[0].Item2, StringTable.GetText128()) };
        // With no candidate, an existing BIC is kept unless it matches the exclusion pattern.
        if (distinct.Length > 1 || (payment.Bic.HasValue && IsExcludedBicCandidate(payment.Bic.Value))) return payment with { Bic = Detected.Missing<string>(StringTable.GetText128()) };
        return payment;
    }

    private static bool IsExcludedBicCandidate(string value) => Regex.IsMatch(value, StringTable.GetText129(), RegexOptions.IgnoreCase);
    /// <summary>
    /// The second pattern counts only when a same-page line starts less than 0.035 below, where the
    /// value can follow.
    /// </summary>
    private static bool HasOrderNumberContext(PositionedText line, IReadOnlyList<PositionedText> lines) => Regex.IsMatch(line.Text, StringTable.GetText130(), RegexOptions.IgnoreCase)
        || (Regex.IsMatch(line.Text, StringTable.GetText131(), RegexOptions.IgnoreCase)
            && lines.Any(other => other.PageNumber == line.PageNumber && other.Top > line.Top && other.Top - line.Top < 0.035));

    /// <summary>
    /// The anchor must match the first pattern, lie at Top 0.2 or less on a page after page 1, and
    /// have no non-matching line within 0.02 below it. The lowest line on the previous page that
    /// starts left of the anchor's right edge must start within 0.06 of the anchor's Left and match
    /// the label pattern. For example, Left 0.70 against 0.66 passes.
    /// </summary>
    private static bool HasAlignedTotalsLabel(PositionedText anchor, IReadOnlyList<PositionedText> lines)
    {
        if (anchor.Top > 0.2 || anchor.PageNumber <= 1
            || !Regex.IsMatch(anchor.Text, StringTable.GetText132()))
            return false;
        if (lines.Any(other => other.PageNumber == anchor.PageNumber
                && other.Top > anchor.Top
                && other.Top - anchor.Top < 0.02
                && !Regex.IsMatch(other.Text, StringTable.GetText132())))
            return false;
        var label = lines
            .Where(other => other.PageNumber == anchor.PageNumber - 1
                && other.Left < anchor.Right)
            .OrderByDescending(other => other.Top).FirstOrDefault();
        return label is not null
            && Math.Abs(label.Left - anchor.Left) < 0.06
            && Regex.IsMatch(label.Text, StringTable.GetText133(), RegexOptions.IgnoreCase);
    }
}

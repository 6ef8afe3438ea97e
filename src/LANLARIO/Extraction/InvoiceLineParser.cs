/*
 * Reads invoice line items page by page, trying several sources in turn. The first source is a
 * delimited-row regex. If that finds nothing on a page, the generic line extractor runs, then a
 * layout extractor, then a last parser for four-cell rows. When the regex already found rows,
 * layout rows are used only to fill missing fields. Afterwards, continuation descriptions are
 * merged across all pages, a currency unit is inferred where none was found, and lines are
 * renumbered in output order. TryDecimal, Field and Evidence are shared by every path that builds
 * fields from text.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using App.Strings;
using DateParsing;
using InvoiceParsing;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Extraction;

public sealed partial class InvoiceLineParser
{
    /// <summary>
    /// One row per text line, seven cells split by "|" or ";". Quantity needs a decimal separator,
    /// unit price and net need exactly two decimals, and the VAT rate has no sign. "1 | Service |
    /// 2,00 | h | 50,00 | 100,00 | 19 %" matches, but a bare quantity "2" does not.
    /// </summary>
    [GeneratedRegex("""(?m)^\s*(?<no>\d{1,4})\s*[|;]\s*(?<description>[^|;\r\n]+?)\s*[|;]\s*(?<qty>-?\d[\d .']*[,.]\d+)\s*[|;]\s*(?<unit>[^|;\r\n]+?)\s*[|;]\s*(?<unitPrice>-?\d[\d .']*[,.]\d{2})\s*[|;]\s*(?<net>-?\d[\d .']*[,.]\d{2})\s*[|;]\s*(?<vat>\d{1,2}(?:[,.]\d+)?)\s*%?\s*$""", RegexOptions.CultureInvariant)]
    private static partial Regex Line();
    private static readonly CultureInfo GermanCulture = CultureInfo.GetCultureInfo("de-DE");

    public IReadOnlyList<InvoiceLine> Parse(DocumentAnalysis document)
    {
        ArgumentNullException.ThrowIfNull(document);
        var lines = new List<InvoiceLine>();
        foreach (var page in document.Pages)
        {
            // The count before this page lets each fallback below test only whether this page
            // produced lines, not the whole document.
            var beforePage = lines.Count;
            foreach (Match match in Line().Matches(page.Text))
            {
                // If any numeric cell fails to parse, the whole row is dropped rather than kept as
                // a partial line.
                if (!TryDecimal(match.Groups["qty"].Value, out var quantity)
                    || !TryDecimal(match.Groups["net"].Value, out var net)
                    || !TryDecimal(match.Groups["unitPrice"].Value, out var unitPrice)
                    || !TryDecimal(match.Groups["vat"].Value, out var vat))
                    continue;
                var number = match.Groups["no"].Value.Trim();
                // The printed number is kept as text in the line id; the parsed value is
                // overwritten by the renumbering at the end of Parse.
                if (!int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out var lineNumber))
                    continue;
                var description = match.Groups["description"].Value.Trim();
                var unitText = match.Groups["unit"].Value.Trim();
                var unitCode = UnitCodeNormalizer.Normalize(unitText);
                // A unit the normalizer cannot map still yields a line, with the raw unit kept in
                // an Invalid field.
                var unit = unitCode is null ? Detected.Invalid<string>(unitText, DetectionMethod.TableLayout, businessTermId: "SEM02-unitCode") : Field(document, unitCode, unitText, "SEM02-unitCode");
                var rate = match.Groups["vat"].Value.Trim();
                var vatCategory = Semantic(vat, rate, 0.99);
                // The two decimal fields between unit price and net have no column in this row
                // format and stay missing.
                lines.Add(new InvoiceLine(
                    number,
                    lineNumber,
                    Field(document, description, description, "SEM02-description"),
                    Field(document, quantity, match.Groups["qty"].Value.Trim(), "SEM02-quantity"),
                    unit,
                    Field(document, unitPrice, match.Groups["unitPrice"].Value.Trim(), "SEM02-unitPrice"),
                    Detected.Missing<decimal>(),
                    Detected.Missing<decimal>(),
                    Field(document, net, match.Groups["net"].Value.Trim(), "SEM02-netAmount"),
                    Field(document, vat, match.Groups["vat"].Value.Trim(), "SEM02-vatRate"),
                    vatCategory));
            }

            // The generic extractor gets a one-page copy of the document, so its results belong to
            // this page only.
            if (lines.Count == beforePage)
                lines.AddRange(new InvoiceLineExtractor().ExtractInvoiceLines(document with { Pages = [page], PageCount = 1 }));
            // Page copy whose text is its grouped rows joined by newlines; it is used only if the
            // layout extractor finds nothing in the raw page text.
            var columnized = page with { Text = string.Join(Environment.NewLine, LineExtractor.GroupPageLines(document with { Pages = [page] }, false).Select(row => row.Text)) };
            var layoutLines = LineItemExtractor.Extract(page);
            if (layoutLines.Count == 0)
                layoutLines = LineItemExtractor.Extract(columnized);
            if (lines.Count == beforePage)
            {
                lines.AddRange(layoutLines);
            }
            else if (layoutLines.Count == lines.Count - beforePage)
            {
                // Rows are paired by position. A pair merges only when both have equal description
                // and net amount, and every other field present on both sides agrees.
                for (var i = 0; i < layoutLines.Count; i++)
                {
                    var current = lines[beforePage + i];
                    var replacement = layoutLines[i];
                    if (current.Description.HasValue
                        && replacement.Description.HasValue
                        && current.Description.Value == replacement.Description.Value
                        && current.NetAmount.HasValue
                        && replacement.NetAmount.HasValue
                        && current.NetAmount.Value == replacement.NetAmount.Value
                        && (!current.Quantity.HasValue || !replacement.Quantity.HasValue || current.Quantity.Value == replacement.Quantity.Value)
                        && (!current.UnitPrice.HasValue || !replacement.UnitPrice.HasValue || current.UnitPrice.Value == replacement.UnitPrice.Value)
                        && (!current.VatRate.HasValue || !replacement.VatRate.HasValue || current.VatRate.Value == replacement.VatRate.Value)
                        && (!current.UnitCode.HasValue || !replacement.UnitCode.HasValue || current.UnitCode.Value == replacement.UnitCode.Value))
                    {
                        // Values from the regex row always win. Only quantity, unit, unit price,
                        // VAT rate or VAT category that are absent there are taken from the layout
                        // row.
                        lines[beforePage + i] = current with { Quantity = current.Quantity.HasValue ? current.Quantity : replacement.Quantity, UnitCode = current.UnitCode.HasValue ? current.UnitCode : replacement.UnitCode, UnitPrice = current.UnitPrice.HasValue ? current.UnitPrice : replacement.UnitPrice, VatRate = current.VatRate.HasValue ? current.VatRate : replacement.VatRate, VatCategory = current.VatCategory.HasValue || !replacement.VatCategory.HasValue ? current.VatCategory : replacement.VatCategory };
                    }
                }
            }

            // Last resort for this page, reached only when every earlier source produced nothing.
            if (lines.Count == beforePage)
                lines.AddRange(LegalTextLineParser(document, page));
        }

        // Renumbering from 1 runs after merging, so LineNumber follows output order across all
        // pages, whatever numbers were printed.
        return [.. InvoiceLineExtractor.MergeContinuationDescriptions(document, lines).Select(NormalizeCurrencyUnit).Select((line, index) => line with { LineNumber = index + 1 })];
    }

    private static InvoiceLine NormalizeCurrencyUnit(InvoiceLine line)
    {
        // Lines that already have a unit, or have no description to search, are returned
        // unchanged.
        if (line.UnitCode.HasValue || !line.Description.HasValue)
            return line;
        // Codes must stand alone, with no letter or digit next to them, and case is ignored.
        // Matches are deduplicated by normalized code, so repeating one currency counts once.
        var tokens = System.Text.RegularExpressions.Regex.Matches(line.Description.Value, @"(?<!\p{L}|\p{N})(CHF|EUR|USD|GBP|SAR)(?!\p{L}|\p{N})", RegexOptions.IgnoreCase)
            .Select(match => new { Text = match.Groups[1].Value, Code = UnitCodeNormalizer.Normalize(match.Groups[1].Value) })
            .Where(token => token.Code is not null)
            .DistinctBy(token => token.Code).ToArray();
        // A unit is set only when exactly one distinct code is found. It gets confidence 0.75,
        // needs review, and reuses the description's evidence. A description naming both CHF and
        // EUR leaves the line unchanged.
        return tokens.Length == 1 ? line with { UnitCode = new DetectedField<string>(tokens[0].Code!, 0.75, FieldStatus.NeedsReview, DetectionMethod.TableLayout, tokens[0].Text, line.Description.Evidence, businessTermId: "SEM02-unitCode") } : line;
    }

    /// <summary>
    /// A positive rate gives category "S" with the given confidence. Zero gives no value and
    /// NeedsReview, and a negative rate gives no value and Invalid, both with confidence 0.
    /// </summary>
    private static DetectedField<string> Semantic(decimal vatRate, string raw, double confidence) =>
     vatRate > 0m ? new DetectedField<string>("S", confidence, FieldStatus.Accepted, DetectionMethod.Pattern, raw, businessTermId: "SEM02-vatCategory")
        : DetectedField<string>.WithoutValue(vatRate == 0m ? FieldStatus.NeedsReview : FieldStatus.Invalid, DetectionMethod.Pattern, 0d, raw, businessTermId: "SEM02-vatCategory");

    /// <summary>
    /// Regex-table fields are always Accepted at 0.92. The evidence list is empty when no element's
    /// text matches.
    /// </summary>
    private static DetectedField<T> Field<T>(DocumentAnalysis document, T value, string text, string businessTermId)
    {
        var evidence = Evidence(document, text);
        return new DetectedField<T>(value, 0.92, FieldStatus.Accepted, DetectionMethod.TableLayout, text,
         evidence is null ? [] : [evidence], false, businessTermId);
    }

    private static EvidenceReference? Evidence(DocumentAnalysis document, string text)
    {
        var wanted = text.Trim();
        foreach (var page in document.Pages)
        {
            // Pages are searched in order, and the first element whose trimmed text equals the
            // value, ignoring case, is used. A value such as "1,00" repeated in the document may
            // therefore point to an earlier page than the line's own.
            var element = page.Elements.FirstOrDefault(item => string.Equals(item.Text.Trim(), wanted, StringComparison.OrdinalIgnoreCase));
            if (element is not null)
                return new EvidenceReference(page.PageNumber, element.Bounds, element.Text,
                    element.Source == TextElementSource.PdfText ? EvidenceType.PdfText : EvidenceType.Ocr);
        }

        return null;
    }

    private static bool TryDecimal(string value, out decimal result)
    {
        var trimmed = value.Trim()
         .Replace(" ", string.Empty, StringComparison.Ordinal)
         .Replace("'", string.Empty, StringComparison.Ordinal)
         .Replace("’", string.Empty, StringComparison.Ordinal);
        // With no separator at all, both indexes are -1 and German culture is chosen. With
        // "1.234,5", the comma is last, so it parses as 1234.5 with the dot read as a thousands
        // separator.
        var lastComma = trimmed.LastIndexOf(',');
        var lastDot = trimmed.LastIndexOf('.');
        // Example: "1'234.50" becomes "1234.50", the dot is last, so it parses as 1234.50; "1 234,50"
        // becomes "1234,50" and parses with the decimal comma.
        var culture = lastDot > lastComma && lastDot >= 0 ? CultureInfo.InvariantCulture : GermanCulture;
        return decimal.TryParse(trimmed, NumberStyles.Number, culture, out result);
    }

    private static IReadOnlyList<InvoiceLine> LegalTextLineParser(DocumentAnalysis document, DocumentPage page)
    {
        // The gate pattern is checked against grouped lines of the whole document, so a match on
        // any page enables this parser for every page.
        var ordered = LineExtractor.GroupPageLines(document, true);
        if (!ordered.Any(item => Regex.IsMatch(item.Text, StringTable.StringSlot657(), RegexOptions.IgnoreCase)))
            return [];
        var pageLines = ordered.Where(item => item.PageNumber == page.PageNumber).ToArray();
        var lines = new List<InvoiceLine>();
        foreach (var anchor in LineExtractor.GroupPageLines(document with { Pages = [page] }, false))
        {
            // Cells are lines whose top lies within 0.007 of the anchor row, read left to right as
            // description, quantity, unit price and net. Rows with any other cell count are
            // skipped.
            var cells = pageLines.Where(item => Math.Abs(item.Top - anchor.Top) < 0.007).OrderBy(item => item.Left).ToArray();
            if (cells.Length != 4
                || !pageLines.Any(item => item.Top > anchor.Top && Regex.IsMatch(item.Text, StringTable.StringSlot714(), RegexOptions.IgnoreCase))
                || !Regex.IsMatch(cells[0].Text, StringTable.StringSlot397())
                || Regex.IsMatch(cells[0].Text, StringTable.StringSlot398(), RegexOptions.IgnoreCase))
                continue;
            // The quantity cell must give both the named number and unit groups. Unit price and
            // net are read with the same pattern and group name.
            var quantityMatch = Regex.Match(cells[1].Text, StringTable.StringSlot399());
            var unitPriceMatch = Regex.Match(cells[2].Text, StringTable.StringSlot400(), RegexOptions.IgnoreCase);
            var netMatch = Regex.Match(cells[3].Text, StringTable.StringSlot400(), RegexOptions.IgnoreCase);
            if (!quantityMatch.Success || !unitPriceMatch.Success || !netMatch.Success)
                continue;
            var unitCode = UnitCodeNormalizer.Normalize(quantityMatch.Groups["unit"].Value);
            // Quantity must be positive, and the unit must normalize to a code.
            if (unitCode is null
                || !TryDecimal(quantityMatch.Groups["qty"].Value, out var quantity)
                || quantity <= 0m
                || !TryDecimal(unitPriceMatch.Groups[StringTable.GetText46()].Value, out var unitPrice)
                || !TryDecimal(netMatch.Groups[StringTable.GetText46()].Value, out var net))
                continue;
            decimal expected;
            try
            {
                // A product beyond the decimal range throws instead of wrapping, so such a row is
                // skipped.
                expected = quantity * unitPrice;
            }
            catch (OverflowException)
            {
                continue;
            }

            // Net must equal quantity times unit price within 0.02. For example, 3 × 19.99 =
            // 59.97: a printed net of 59.97 passes, while 60.00 is off by 0.03 and is rejected.
            if (Math.Abs(expected - net) > 0.02m)
                continue;

            // Evidence is every page element whose top is within 0.008 of the cell and whose left
            // and right edges lie inside the cell with 0.001 slack. Quantity and unit both cite
            // cell 1.
            DetectedField<T> FromCell<T>(int index, T value, string businessTermId)
            {
                var cell = cells[index];
                var evidence = page.Elements
                    .Where(element => Math.Abs(element.Bounds.Top - cell.Top) < 0.008
                        && element.Bounds.Left >= cell.Left - 0.001
                        && element.Bounds.Left + element.Bounds.Width <= cell.Right + 0.001)
                    .Select(element => new EvidenceReference(page.PageNumber, element.Bounds, element.Text, element.Source == TextElementSource.PdfText ? EvidenceType.PdfText : EvidenceType.Ocr))
                    .ToArray();
                return new DetectedField<T>(value, 0.75, FieldStatus.NeedsReview, DetectionMethod.LayoutSegmentation, cell.Text, evidence, false, businessTermId);
            }

            // Ids start at 1 for each call, since lines is local to this page. VAT rate and
            // category stay missing because the row has no such cells.
            lines.Add(new InvoiceLine((lines.Count + 1).ToString(), lines.Count + 1,
                FromCell(0, cells[0].Text, "SEM02-description"),
                FromCell(1, quantity, "SEM02-quantity"),
                FromCell(1, unitCode, "SEM02-unitCode"),
                FromCell(2, unitPrice, "SEM02-unitPrice"),
                Detected.Missing<decimal>(), Detected.Missing<decimal>(),
                FromCell(3, net, "SEM02-netAmount"),
                Detected.Missing<decimal>("SEM02-vatRate"),
                Detected.Missing<string>("SEM02-vatCategory")));
        }

        return lines;
    }
}

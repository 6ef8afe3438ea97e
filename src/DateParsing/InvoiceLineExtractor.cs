/*
 * Rebuilds invoice line items from positioned text elements, treating coordinates as fractions of
 * the page with 1 as the right edge. For each page, Rows groups elements into rows by vertical
 * position, and HeaderBands with ClassifyColumnHeader looks for a header row that has both a
 * description and a net amount column. Cells then assigns each later element to one of those
 * columns by horizontal position, and CreateLine turns a row's cells into an InvoiceLine with
 * evidence boxes. ExtractInvoiceLines walks body rows until a totals-like row, joining wrapped
 * descriptions. MergeContinuationDescriptions is a later pass that moves description text stranded
 * at the bottom of a previous page onto the first line of the next page.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using App.Strings;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.Extraction;

namespace DateParsing;

/// <summary>
/// All helpers are static and ExtractInvoiceLines keeps its state in locals, so an instance holds
/// no data between calls.
/// </summary>
internal sealed class InvoiceLineExtractor
{
    /// <summary>
    /// Largest difference between an element's top and the running average top of a row for the
    /// element to join that row. HeaderBands also uses it to check that a three-word header sits on
    /// one line.
    /// </summary>
    private const double HorizontalTolerance = 0.007;
    /// <summary>
    /// TryNumber uses this culture when no dot follows the last comma, so "1.234,56" reads dots as
    /// thousands separators and the comma as the decimal mark.
    /// </summary>
    private static readonly CultureInfo NumberCulture = CultureInfo.GetCultureInfo("es-AR");

    /// <summary>
    /// Lines accumulate across all pages in page order, and a page with no recognised header
    /// contributes nothing.
    /// </summary>
    public IReadOnlyList<InvoiceLine> ExtractInvoiceLines(DocumentAnalysis analysis)
    {
        var lines = new List<InvoiceLine>();
        // Used when a row has no usable item number. After each accepted line it becomes the
        // larger of itself plus one and that line's number plus one, so an item cell reading 7
        // makes the next fallback number 8.
        var syntheticLineNumber = 1;

        foreach (var page in analysis.Pages)
        {
            var rows = Rows(page.PageNumber, page.Elements);
            // Stays -1 when no row on the page qualifies as a header, which makes the page be
            // skipped below.
            var headerIndex = -1;
            IReadOnlyList<ColumnHeader>? columns = null;

            for (var rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                var headers = HeaderBands(rows[rowIndex]);
                if (headers.Count > 0)
                {
                    // A header can wrap onto two lines. This holds when both rows contain only
                    // header-like words and the second starts less than 0.035 lower. The two rows
                    // are then classified together, and the body starts after the second one.
                    var continuedHeaders = rows[rowIndex].Elements.All(IsHeaderLike) &&
                                           rowIndex + 1 < rows.Count &&
                                           rows[rowIndex + 1].Top - rows[rowIndex].Top < 0.035 &&
                                           rows[rowIndex + 1].Elements.All(IsHeaderLike);
                    if (continuedHeaders)
                    {
                        var combined = rows[rowIndex] with
                        {
                            Elements = rows[rowIndex].Elements.Concat(rows[rowIndex + 1].Elements).ToArray()
                        };
                        var combinedHeaders = HeaderBands(combined);
                        if (HasCoreColumns(combinedHeaders))
                        {
                            headerIndex = rowIndex + 1;
                            columns = combinedHeaders;
                            break;
                        }
                    }

                    // Falls back to the single row, and the first row with core columns ends the
                    // search.
                    if (HasCoreColumns(headers))
                    {
                        headerIndex = rowIndex;
                        columns = headers;
                        break;
                    }
                }
            }

            if (headerIndex < 0 || columns is null)
            {
                continue;
            }

            // Holds the line count from before this page, so comparing lines.Count with it tells
            // whether this page has produced a line yet.
            var nextInvoiceLine = lines.Count;
            // Description-only rows seen before the first priced row of the page. They are
            // prepended to the next row that yields a line.
            var continuation = new List<TextRow>();
            for (var index = headerIndex + 1; index < rows.Count; index++)
            {
                var rowText = string.Join(' ', rows[index].Elements.Select(element => element.Text));
                // Ends the table at a totals area. The pattern is anchored at the start of the
                // joined row text and ignores case, so a row beginning "TOTAL" or "SON:" stops the
                // scan.
                if (Regex.IsMatch(rowText, @"^(?:TOTA.?|BASE|EXENTA|PERCEPCI[ÓO]N|SON:)\b", RegexOptions.IgnoreCase))
                {
                    break;
                }

                // A header repeated inside the body is skipped rather than read as an item.
                if (HasCoreColumns(HeaderBands(rows[index])))
                {
                    continue;
                }

                // Rows naming victims, injured people, accused, drivers or national identity
                // documents belong to another kind of table. They are skipped unless their net
                // amount cell still parses as a number.
                if (NonInvoiceDetailTable(rowText) &&
                    !TryNumber(Text(Cells(rows[index], columns), ColumnKind.NetAmount), out _))
                {
                    continue;
                }

                // Buffered description rows are dropped when the current row starts more than 0.06
                // below the last of them, so distant text is not glued onto an unrelated priced
                // row.
                if (continuation.Count > 0 && rows[index].Top - continuation[^1].Top > 0.06)
                {
                    continuation.Clear();
                }

                var completeRow = rows[index];
                if (continuation.Count > 0)
                {
                    completeRow = rows[index] with
                    {
                        Elements = continuation.SelectMany(row => row.Elements).Concat(rows[index].Elements).ToArray()
                    };
                }

                // Null unless both the net amount parses and the description cell has text.
                var line = CreateLine(completeRow, columns, syntheticLineNumber);
                // Handles a priced row whose description is printed on the rows below it, and only
                // when both net amount and unit price parse. Following rows starting less than
                // 0.065 below are absorbed until one is a header, belongs to another table or
                // carries its own price. The merged candidate is kept only if quantity times unit
                // price is within 0.02 of net. For example, 3 × 10.50 = 31.50 against a net of
                // 31.51 passes.
                if (line is null && string.IsNullOrWhiteSpace(Text(Cells(completeRow, columns), ColumnKind.Description)))
                {
                    var pricedCells = Cells(completeRow, columns);
                    if (TryNumber(Text(pricedCells, ColumnKind.NetAmount), out _) &&
                        TryNumber(Text(pricedCells, ColumnKind.UnitPrice), out _))
                    {
                        var merged = completeRow.Elements.ToList();
                        var lastMerged = index;
                        for (var next = index + 1; next < rows.Count && rows[next].Top - rows[index].Top < 0.065; next++)
                        {
                            var nextCells = Cells(rows[next], columns);
                            var nextText = string.Join(' ', rows[next].Elements.Select(element => element.Text));
                            if (HasCoreColumns(HeaderBands(rows[next])) ||
                                NonInvoiceDetailTable(nextText) ||
                                TryNumber(Text(nextCells, ColumnKind.NetAmount), out _) ||
                                TryNumber(Text(nextCells, ColumnKind.UnitPrice), out _))
                            {
                                break;
                            }

                            merged.AddRange(rows[next].Elements);
                            lastMerged = next;
                        }

                        var candidate = CreateLine(completeRow with { Elements = merged }, columns, syntheticLineNumber);
                        if (candidate is not null && candidate.Quantity.HasValue && candidate.UnitCode.HasValue &&
                            candidate.UnitPrice.HasValue)
                        {
                            // Decimal multiplication throws OverflowException on huge values, and
                            // in that case the candidate is dropped and line stays null.
                            try
                            {
                                if (Math.Abs(candidate.Quantity.Value * candidate.UnitPrice.Value - candidate.NetAmount.Value) <= 0.02m)
                                {
                                    line = candidate;
                                    // Skips the absorbed rows so the loop does not read them again
                                    // as separate lines.
                                    index = lastMerged;
                                }
                            }
                            catch (OverflowException)
                            {
                            }
                        }
                    }
                }

                // Rows that yield no line are either buffered as leading description text or
                // appended to the previous line's description.
                if (line is null)
                {
                    var cells = Cells(rows[index], columns);
                    var descriptionText = Text(cells, ColumnKind.Description);
                    // Only possible before the page's first line. The append test below needs a
                    // line on this page, so one row never takes both paths.
                    var descriptionOnlyContinuation = lines.Count == nextInvoiceLine &&
                                                      !string.IsNullOrWhiteSpace(descriptionText) &&
                                                      string.IsNullOrWhiteSpace(Text(cells, ColumnKind.NetAmount));
                    if (descriptionOnlyContinuation)
                    {
                        continuation.Add(rows[index]);
                    }

                    // Appends wrapped text to the previous line when the text does not match the
                    // string-table pattern, a line from this page exists, this is not the first
                    // body row, it starts less than 0.035 below the row above, and every
                    // non-description cell is empty. Cells has an entry for every header kind, so
                    // the emptiness check covers all columns.
                    if (!Regex.IsMatch(descriptionText, StringTable.GetText315(), RegexOptions.IgnoreCase) &&
                        lines.Count > nextInvoiceLine &&
                        index > headerIndex + 1 &&
                        rows[index].Top - rows[index - 1].Top < 0.035 &&
                        !string.IsNullOrWhiteSpace(descriptionText))
                    {
                        if (cells.Where(cell => cell.Key is not ColumnKind.Description)
                            .All(cell => cell.Value.Count == 0))
                        {
                            var previous = lines[^1];
                            var description = previous.Description.Value + ' ' + descriptionText;
                            // The widened description drops to 0.85 confidence and keeps the
                            // earlier evidence, adding this row's box.
                            lines[^1] = previous with
                            {
                                Description = new DetectedField<string>(description, 0.85,
                                    FieldStatus.CandidateOnly, DetectionMethod.PdfTextOrder, description,
                                    previous.Description.Evidence.Concat(EvidenceFor(rows[index].RowIndex, cells,
                                        ColumnKind.Description, descriptionText,
                                        StringTable.GetText301()).Evidence).ToArray(),
                                    false, StringTable.GetText301())
                            };
                        }
                    }

                    continue;
                }

                // The buffered rows are now part of this line, so they must not be prepended to
                // the next one.
                continuation.Clear();
                lines.Add(line);
                syntheticLineNumber = Math.Max(syntheticLineNumber + 1, line.LineNumber + 1);
            }
        }

        return lines;
    }

    /// <summary>
    /// Whole words only, case-insensitive, with the i in víctima accented or not.
    /// </summary>
    private static bool NonInvoiceDetailTable(string text) =>
        Regex.IsMatch(text, @"\b(?:v[ií]ctima|v[ií]ctimas|herido|heridos|hechos|acusado|acusados|conductor|conductores|documento\s+nacional\s+de\s+identidad)\b",
            RegexOptions.IgnoreCase);

    /// <summary>
    /// For each page after the first, finds the first line whose description evidence lies on that
    /// page, and skips it if the user confirmed it or it has no value. The previous page's last
    /// header row and this page's first header row must have the same column kinds, each with a
    /// centre within 0.05 of its match. Text is then collected from description cells below the
    /// previous page's header. It is used only when a continuation label pointing to this page
    /// follows it.
    /// </summary>
    internal static IReadOnlyList<InvoiceLine> MergeContinuationDescriptions(DocumentAnalysis analysis,
        IReadOnlyList<InvoiceLine> lines)
    {
        // Works on a copy, replacing entries through with-expressions, so the caller's list is not
        // changed.
        var result = lines.ToArray();
        foreach (var page in analysis.Pages.Where(page => page.PageNumber > 1))
        {
            var index = Array.FindIndex(result, line =>
                line.Description.Evidence.Any(evidence => evidence.PageNumber == page.PageNumber));
            if (index < 0 || result[index].Description.UserConfirmed || !result[index].Description.HasValue)
            {
                continue;
            }

            var previousPage = analysis.Pages.FirstOrDefault(p => p.PageNumber == page.PageNumber - 1);
            if (previousPage is null)
            {
                continue;
            }

            var rows = Rows(previousPage.PageNumber, previousPage.Elements);
            // The last header on the previous page and the first on this one are compared, since
            // those bound the table's break.
            var headerRow = rows.LastOrDefault(row => HasCoreColumns(HeaderBands(row)));
            var firstOnPage = Rows(page.PageNumber, page.Elements).FirstOrDefault(row => HasCoreColumns(HeaderBands(row)));
            if (headerRow is null || firstOnPage is null)
            {
                continue;
            }

            var columns = HeaderBands(headerRow);
            var firstColumns = HeaderBands(firstOnPage);
            if (columns.Count != firstColumns.Count ||
                columns.Any(column => !firstColumns.Any(header =>
                    header.Kind == column.Kind && Math.Abs(header.Center - column.Center) < 0.05)))
            {
                continue;
            }

            var between = new List<TextElement>();
            var sawTableBody = false;
            foreach (var row in rows.Where(row => row.Top > headerRow.Top))
            {
                var text = string.Join(' ', row.Elements.Select(element => element.Text));
                // Matches a label such as "(sigue en página 3)" and captures the page number. It
                // marks the collected text as usable only if some text came before it and the
                // number names this page.
                var label = Regex.Match(text, @"^\(?(?:continua|sigue)\b.*p[áa]ginas?\s+(?<page>\d+)\)?\.?\s*$",
                    RegexOptions.IgnoreCase);
                if (label.Success)
                {
                    sawTableBody = between.Count > 0 && int.TryParse(label.Groups["page"].Value, out var labeledPage) &&
                                   labeledPage == page.PageNumber;
                }
                else if (!Regex.IsMatch(text, @"^\(?(?:continua|sigue)\b|contin(?:u[ae]s?|a|ua)|p[áa]ginas?|conversi[óo]n@?|files?",
                             RegexOptions.IgnoreCase))
                {
                    var cells = Cells(row, columns);
                    // A row with values outside the description column, or one belonging to
                    // another table, means the text so far belonged to earlier items, so
                    // collection restarts.
                    if (NonInvoiceDetailTable(text) ||
                        cells.Where(cell => cell.Key is not ColumnKind.Description).Any(cell => cell.Value.Count > 0))
                    {
                        between.Clear();
                        sawTableBody = false;
                    }
                    else if (row.Top > 0.65 && cells.TryGetValue(ColumnKind.Description, out var descriptionElements))
                    {
                        between.AddRange(descriptionElements);
                    }
                }
            }

            if (sawTableBody && between.Count != 0)
            {
                var labelText = string.Join(' ', between.Select(element => element.Text));
                var line = result[index];
                // Skipped when the description already starts with this text, or when a line
                // evidenced on the previous page already contains it. Running the pass on its own
                // output therefore adds nothing twice.
                if (!line.Description.Value.StartsWith(labelText + ' ', StringComparison.Ordinal) &&
                    !result.Any(other =>
                        other.Description.Evidence.Any(evidence => evidence.PageNumber == previousPage.PageNumber) &&
                        other.Description.HasValue &&
                        other.Description.Value.Contains(labelText, StringComparison.Ordinal)))
                {
                    var description = labelText + ' ' + line.Description.Value;
                    // The prepended result gets 0.75 confidence, and the previous page's box comes
                    // first in the evidence.
                    result[index] = line with
                    {
                        Description = new DetectedField<string>(description, 0.75, FieldStatus.CandidateOnly,
                            DetectionMethod.PdfTextOrder, description,
                            new[]
                            {
                                new EvidenceReference(previousPage.PageNumber, Bounds(between), labelText,
                                    between.Any(e => e.Source == TextElementSource.OptionalOcr) ? EvidenceType.OcrText : EvidenceType.ExactText)
                            }.Concat(line.Description.Evidence).ToArray(),
                            false, StringTable.GetText301())
                    };
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Net amount and description are required, and everything else becomes a missing field when
    /// absent. If the quantity cell matches a string-table pattern, its named groups supply the
    /// number and, when the unit cell is empty, the unit code. Unit evidence points at the quantity
    /// cell whenever that pattern matched.
    /// </summary>
    private static InvoiceLine? CreateLine(TextRow row, IReadOnlyList<ColumnHeader> columns, int syntheticLineNumber)
    {
        var cells = Cells(row, columns);
        var quantityValue = Text(cells, ColumnKind.Quantity);
        var quantityMatch = Regex.Match(quantityValue, StringTable.GetText320());
        var hasQuantity = TryNumber(quantityMatch.Success ? quantityMatch.Groups[StringTable.GetText7()].Value : quantityValue,
            out var quantity);
        var hasUnitPrice = TryNumber(Text(cells, ColumnKind.UnitPrice), out var unitPrice);
        if (!TryNumber(Text(cells, ColumnKind.NetAmount), out var net))
        {
            return null;
        }

        var description = Text(cells, ColumnKind.Description);
        var unitCode = Text(cells, ColumnKind.Unit);
        if (string.IsNullOrWhiteSpace(unitCode) && quantityMatch.Success)
        {
            unitCode = quantityMatch.Groups[StringTable.GetText8()].Value;
        }
        var normalizedUnitCode = UnitCodeNormalizer.Normalize(unitCode);

        if (string.IsNullOrWhiteSpace(description))
        {
            return null;
        }

        var lineNumber = syntheticLineNumber;
        var lineText = syntheticLineNumber.ToString(CultureInfo.InvariantCulture);
        var itemCell = Text(cells, ColumnKind.LineNumber);
        // A usable item cell overrides the fallback number. For example, "#03" gives digits "03",
        // so line number 3 and line text "#03"; zero or no digits keep the fallback.
        if (!string.IsNullOrWhiteSpace(itemCell))
        {
            var itemDigits = new string(itemCell.Where(char.IsDigit).ToArray());
            if (int.TryParse(itemDigits, NumberStyles.None, CultureInfo.InvariantCulture, out var itemNumber) && itemNumber > 0)
            {
                lineNumber = itemNumber;
                lineText = itemCell.Trim();
            }
        }
        var taxCell = Text(cells, ColumnKind.TaxRate);
        // Tax rates outside 0–100 are rejected. A positive rate gets a detected category at 0.9,
        // while a zero rate gets a valueless candidate-only category; with no parsed rate, both
        // fields are missing.
        var hasTaxRate = TryNumber(taxCell.Replace(StringTable.GetText321(), string.Empty, StringComparison.Ordinal), out var taxRate) &&
                         taxRate >= 0 && taxRate <= 100;
        var taxCategoryField = taxRate > 0
            ? new DetectedField<string>(StringTable.GetText175(), 0.9, FieldStatus.Detected, DetectionMethod.Derived, taxCell,
                null, false, StringTable.GetText176())
            : DetectedField<string>.WithoutValue(taxRate == 0 ? FieldStatus.CandidateOnly : FieldStatus.Unresolved,
                DetectionMethod.Derived, 0, taxCell, null, StringTable.GetText176());

        return new InvoiceLine(lineText, lineNumber,
            EvidenceFor(row.RowIndex, cells, ColumnKind.Description, description, StringTable.GetText301()),
            hasQuantity ? EvidenceFor(row.RowIndex, cells, ColumnKind.Quantity, quantity, StringTable.GetText302())
                : Detected.Missing<decimal>(StringTable.GetText302()),
            normalizedUnitCode is null ? Detected.Missing<string>(StringTable.GetText303()) : EvidenceFor(row.RowIndex, cells,
                quantityMatch.Success ? ColumnKind.Quantity : ColumnKind.Unit, normalizedUnitCode, StringTable.GetText303()),
            hasUnitPrice ? EvidenceFor(row.RowIndex, cells, ColumnKind.UnitPrice, unitPrice, StringTable.GetText304())
                : Detected.Missing<decimal>(StringTable.GetText304()),
            Detected.Missing<decimal>(null),
            Detected.Missing<decimal>(null),
            EvidenceFor(row.RowIndex, cells, ColumnKind.NetAmount, net, StringTable.GetText305()),
            hasTaxRate ? EvidenceFor(row.RowIndex, cells, ColumnKind.TaxRate, taxRate, StringTable.GetText174())
                : Detected.Missing<decimal>(StringTable.GetText174()),
            hasTaxRate ? taxCategoryField : Detected.Missing<string>(StringTable.GetText176()));
    }

    /// <summary>
    /// The first argument receives TextRow.RowIndex, which Rows fills with the page number.
    /// Evidence is empty when the cell has no elements, and is marked OCR if any element came from
    /// optional OCR.
    /// </summary>
    private static DetectedField<T> EvidenceFor<T>(int page, IReadOnlyDictionary<ColumnKind, IReadOnlyList<TextElement>> cells,
        ColumnKind band, T value, string label)
    {
        var elements = cells.TryGetValue(band, out var found) ? found : Array.Empty<TextElement>();
        var source = string.Join(' ', elements.Select(e => e.Text).Where(text => !string.IsNullOrWhiteSpace(text))).Trim();
        var evidence = elements.Count == 0 ? Array.Empty<EvidenceReference>() :
            new[] { new EvidenceReference(page, Bounds(elements), source, elements.Any(e => e.Source == TextElementSource.OptionalOcr) ? EvidenceType.OcrText : EvidenceType.ExactText) };
        return new DetectedField<T>(value, 0.88, FieldStatus.CandidateOnly, DetectionMethod.PdfTextOrder, source, evidence,
            false, label);
    }

    /// <summary>
    /// Union box of the elements. Min and Max throw on an empty sequence, so callers pass only
    /// non-empty lists.
    /// </summary>
    private static NormalizedBoundingBox Bounds(IReadOnlyList<TextElement> elements)
    {
        var left = elements.Min(e => e.Bounds.Left);
        var top = elements.Min(e => e.Bounds.Top);
        var right = elements.Max(e => e.Bounds.Left + e.Bounds.Width);
        var bottom = elements.Max(e => e.Bounds.Top + e.Bounds.Height);
        return new NormalizedBoundingBox(left, top, right - left, bottom - top).Clamp();
    }

    /// <summary>
    /// The description column takes precedence. An element starting no further left than 0.01
    /// before it, and before a limit, goes there, and anything else goes to the column with the
    /// nearest centre. With the description's right edge at 0.40 and the next column's left at
    /// 0.50, an unlabelled number's limit is 0.45, while other text's limit is 0.49.
    /// </summary>
    private static IReadOnlyDictionary<ColumnKind, IReadOnlyList<TextElement>> Cells(TextRow row, IReadOnlyList<ColumnHeader> bands)
    {
        var ordered = bands.OrderBy(band => band.Center).ToArray();
        var cells = ordered.ToDictionary(band => band.Kind, _ => new List<TextElement>());
        foreach (var element in row.Elements)
        {
            var centre = element.Bounds.Left + element.Bounds.Width / 2;
            var description = ordered.FirstOrDefault(column => column.Kind == ColumnKind.Description);
            var next = description is null ? null :
                ordered.FirstOrDefault(column => column.Center > description.Center);
            var isNumeric = Regex.IsMatch(element.Text.Trim(), StringTable.GetText322());
            // Nearest element ending at or before this one's left edge, with vertical centres
            // within half the smaller height.
            var leftNeighbor = row.Elements
                .Where(other => other != element &&
                                Math.Abs(other.Bounds.Top + other.Bounds.Height / 2 - (element.Bounds.Top + element.Bounds.Height / 2)) <=
                                Math.Min(other.Bounds.Height, element.Bounds.Height) * 0.5 &&
                                other.Bounds.Left + other.Bounds.Width <= element.Bounds.Left + 0.001)
                .OrderByDescending(other => other.Bounds.Left + other.Bounds.Width)
                .FirstOrDefault();
            // A number right after a word matching the string-table pattern, within max(0.04,
            // twice the taller height), counts as part of the description text.
            var labeled = isNumeric && leftNeighbor is not null &&
                          element.Bounds.Left - (leftNeighbor.Bounds.Left + leftNeighbor.Bounds.Width) <=
                          Math.Max(0.04, Math.Max(element.Bounds.Height, leftNeighbor.Bounds.Height) * 2) &&
                          Regex.IsMatch(leftNeighbor.Text.TrimEnd(), StringTable.GetText323(), RegexOptions.IgnoreCase);
            var descriptionLimit = next is null ? 1 :
                isNumeric && !labeled ? (description!.Right + next.Left) / 2 : next.Left - 0.01;
            var inDescription = description is not null &&
                                element.Bounds.Left >= description.Left - 0.01 &&
                                (next is null || element.Bounds.Left < descriptionLimit);
            var column = inDescription ? description : ordered.MinBy(band => Math.Abs(band.Center - centre));
            if (column is not null)
            {
                cells[column.Kind].Add(element);
            }
        }

        // Every header kind gets an entry, even if empty. Each cell's elements are regrouped
        // through Rows, so multi-line cells read top to bottom, then left to right.
        return cells.ToDictionary(pair => pair.Key,
            pair => (IReadOnlyList<TextElement>)Rows(row.RowIndex, pair.Value).SelectMany(line => line.Elements).ToArray());
    }

    /// <summary>
    /// Empty string when the kind has no cell, which makes TryNumber fail on it.
    /// </summary>
    private static string Text(IReadOnlyDictionary<ColumnKind, IReadOnlyList<TextElement>> cells, ColumnKind band) =>
        string.Join(' ', (cells.TryGetValue(band, out var value) ? value : Array.Empty<TextElement>()).Select(element => element.Text)).Trim();

    private static bool IsHeaderLike(TextElement element) =>
        ClassifyColumnHeader(element.Text).HasValue ||
        Regex.IsMatch(element.Text, StringTable.StringSlot709(), RegexOptions.IgnoreCase);

    /// <summary>
    /// Keeps the first header found for each kind, which Cells needs because it keys a dictionary
    /// by kind. Three adjacent words matching string-table texts, aligned and with gaps under 0.03,
    /// are merged into one element with replacement text and their union box. i += 2 skips the two
    /// consumed words.
    /// </summary>
    private static IReadOnlyList<ColumnHeader> HeaderBands(TextRow row)
    {
        var bands = new Dictionary<ColumnKind, ColumnHeader>();
        for (var i = 0; i < row.Elements.Count; i++)
        {
            var element = row.Elements[i];
            ColumnKind? kind;
            var englishHeader = i + 2 < row.Elements.Count &&
                                Clean(element.Text) == StringTable.GetText324() &&
                                (Clean(row.Elements[i + 1].Text) == StringTable.GetText325() ||
                                 Clean(row.Elements[i + 1].Text) == StringTable.GetText326()) &&
                                Clean(row.Elements[i + 2].Text) == StringTable.GetText327() &&
                                Math.Abs(row.Elements[i + 2].Bounds.Top - element.Bounds.Top) < HorizontalTolerance &&
                                row.Elements[i + 1].Bounds.Left - (element.Bounds.Left + element.Bounds.Width) < 0.03 &&
                                row.Elements[i + 2].Bounds.Left - (row.Elements[i + 1].Bounds.Left + row.Elements[i + 1].Bounds.Width) < 0.03;
            if (englishHeader)
            {
                var englishElements = row.Elements.Skip(i).Take(3).ToArray();
                element = element with { Text = StringTable.GetText328(), Bounds = Bounds(englishElements) };
                i += 2;
            }
            kind = ClassifyColumnHeader(element.Text);
            if (kind.HasValue && !bands.ContainsKey(kind.Value))
            {
                bands[kind.Value] = new ColumnHeader(kind.Value, element.Bounds.Left + element.Bounds.Width / 2,
                    element.Bounds.Left, element.Bounds.Left + element.Bounds.Width);
            }
        }

        return bands.Values.OrderBy(column => column.Center).ToArray();
    }

    /// <summary>
    /// Description and net amount are the columns a row needs to yield a line.
    /// </summary>
    private static bool HasCoreColumns(IReadOnlyList<ColumnHeader> bands)
    {
        var present = bands.Select(band => band.Kind).ToHashSet();
        return present.Contains(ColumnKind.Description) && present.Contains(ColumnKind.NetAmount);
    }

    /// <summary>
    /// An exclusion pattern is checked first. The cleaned text is then tested in a fixed order:
    /// line number, item code, description, quantity, unit, unit price, net amount, tax rate. The
    /// first match wins, so a text containing several keys gets the earliest kind.
    /// </summary>
    internal static ColumnKind? ClassifyColumnHeader(string text)
    {
        if (Regex.IsMatch(text, StringTable.GetText329(), RegexOptions.IgnoreCase))
        {
            return null;
        }

        var cleaned = Clean(Regex.Replace(text, StringTable.GetText330(), StringTable.GetText156(), RegexOptions.IgnoreCase));
        if (cleaned == StringTable.GetText331() || cleaned == StringTable.GetText332() || cleaned == StringTable.GetText333())
        {
            return ColumnKind.LineNumber;
        }
        if (cleaned == StringTable.GetText334() || cleaned == StringTable.GetText335() ||
            cleaned == StringTable.GetText336() || cleaned == StringTable.GetText337() ||
            cleaned == StringTable.GetText338())
        {
            return ColumnKind.ItemCode;
        }
        if (cleaned.Contains(StringTable.GetText339(), StringComparison.Ordinal) ||
            cleaned.Contains(StringTable.GetText340(), StringComparison.Ordinal) ||
            cleaned.Contains(StringTable.GetText341(), StringComparison.Ordinal) ||
            cleaned.Contains(StringTable.GetText342(), StringComparison.Ordinal) ||
            cleaned == StringTable.GetText4() || cleaned == StringTable.GetText343() ||
            cleaned == StringTable.GetText344())
        {
            return ColumnKind.Description;
        }
        if (cleaned == StringTable.GetText7() || cleaned == StringTable.GetText347() ||
            cleaned == StringTable.GetText348() || cleaned == StringTable.GetText345() ||
            cleaned == StringTable.GetText346() || cleaned == StringTable.GetText349() ||
            cleaned == StringTable.GetText350() || cleaned == StringTable.GetText351() ||
            cleaned == StringTable.GetText352())
        {
            return ColumnKind.Quantity;
        }
        if (cleaned == StringTable.GetText327() || cleaned == StringTable.GetText353() ||
            cleaned == StringTable.GetText354() || cleaned == StringTable.GetText355() ||
            cleaned == StringTable.GetText8())
        {
            return ColumnKind.Unit;
        }
        if (cleaned.Contains(StringTable.GetText356(), StringComparison.Ordinal) ||
            cleaned == StringTable.GetText357() || cleaned == StringTable.GetText324() ||
            cleaned == StringTable.GetText360() || cleaned == StringTable.GetText361() ||
            cleaned == StringTable.GetText364() || cleaned == StringTable.GetText365() ||
            cleaned == StringTable.GetText366() || cleaned == StringTable.GetText367() ||
            cleaned == StringTable.GetText358() || cleaned == StringTable.GetText359() ||
            cleaned == StringTable.GetText362() || cleaned == StringTable.GetText363())
        {
            return ColumnKind.UnitPrice;
        }
        if (cleaned.Contains(StringTable.GetText94(), StringComparison.Ordinal) ||
            cleaned.Contains(StringTable.GetText368(), StringComparison.Ordinal) ||
            cleaned.Contains(StringTable.GetText369(), StringComparison.Ordinal) ||
            cleaned == StringTable.GetText370() || cleaned == StringTable.GetText371() ||
            cleaned == StringTable.GetText372() || cleaned == StringTable.GetText93() ||
            cleaned == StringTable.GetText96() || cleaned == StringTable.GetText373() ||
            cleaned == StringTable.StringSlot374() || cleaned == StringTable.GetText46() ||
            cleaned == StringTable.StringSlot375())
        {
            return ColumnKind.NetAmount;
        }
        if (cleaned.Contains(StringTable.GetText83(), StringComparison.Ordinal) ||
            cleaned.Contains(StringTable.GetText84(), StringComparison.Ordinal) ||
            cleaned.Contains(StringTable.StringSlot376(), StringComparison.Ordinal) ||
            cleaned == StringTable.GetText10())
        {
            return ColumnKind.TaxRate;
        }

        return null;
    }

    /// <summary>
    /// Lower-cases with the invariant culture and keeps only letters and digits, so "P. Unit."
    /// becomes "punit".
    /// </summary>
    private static string Clean(string value)
    {
        var result = new StringBuilder(value.Length);
        foreach (var ch in value.Trim().ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(ch))
            {
                result.Append(ch);
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Blank elements are dropped, and the rest are sorted by top, then left. An element joins the
    /// latest row while its top is within tolerance of that row's average top, so the average
    /// drifts as elements join. For example, tops 0.100 and 0.105 average 0.1025, and 0.109 still
    /// joins.
    /// </summary>
    private static IReadOnlyList<TextRow> Rows(int page, IReadOnlyList<TextElement> elements)
    {
        var result = new List<List<TextElement>>();
        foreach (var element in elements.Where(e => !string.IsNullOrWhiteSpace(e.Text))
            .OrderBy(e => e.Bounds.Top).ThenBy(e => e.Bounds.Left))
        {
            if (result.Count == 0)
            {
                result.Add([element]);
                continue;
            }

            var current = result[^1];
            if (Math.Abs(current.Average(e => e.Bounds.Top) - element.Bounds.Top) <= HorizontalTolerance)
            {
                current.Add(element);
            }
            else
            {
                result.Add([element]);
            }
        }

        // A row's Top is its average top, and its elements are sorted left to right.
        return result.Select(row => new TextRow(page, row.Average(e => e.Bounds.Top), row.OrderBy(e => e.Bounds.Left).ToArray())).ToArray();
    }

    /// <summary>
    /// Removes string-table tokens, spaces and outer whitespace, then picks the culture from the
    /// last separator. "1,234.56" has the dot last, so it is parsed invariantly, while "1.234,56"
    /// and "1234" use es-AR. An empty result fails.
    /// </summary>
    private static bool TryNumber(string source, out decimal value)
    {
        var normalized = source
            .Replace(StringTable.GetText226(), StringTable.GetText156(), StringComparison.OrdinalIgnoreCase)
            .Replace(StringTable.GetText228(), StringTable.GetText156(), StringComparison.Ordinal)
            .Trim()
            .Replace(" ", string.Empty, StringComparison.Ordinal)
            .Replace(StringTable.GetText229(), string.Empty, StringComparison.Ordinal);
        var commaIndex = normalized.LastIndexOf(',');
        var dotIndex = normalized.LastIndexOf('.');
        var culture = dotIndex > commaIndex && dotIndex >= 0 ? CultureInfo.InvariantCulture : NumberCulture;
        return decimal.TryParse(normalized, NumberStyles.Number, culture, out value);
    }

    /// <summary>
    /// RowIndex carries the page number passed to Rows, not a row position.
    /// </summary>
    private sealed record TextRow(int RowIndex, double Top, IReadOnlyList<TextElement> Elements);
    /// <summary>
    /// Centre, left and right come from the header element's box, or from the union box for a
    /// merged three-word header.
    /// </summary>
    private sealed record ColumnHeader(ColumnKind Kind, double Center, double Left, double Right);

    /// <summary>
    /// HeaderBands keeps at most one header per kind on a row.
    /// </summary>
    internal enum ColumnKind
    {
        LineNumber,
        ItemCode,
        Description,
        Quantity,
        Unit,
        UnitPrice,
        NetAmount,
        TaxRate
    }
}

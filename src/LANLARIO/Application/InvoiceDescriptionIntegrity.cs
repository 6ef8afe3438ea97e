/*
 * Flags possible unlisted values in invoice line descriptions. For each line with an unconfirmed
 * description, it rebuilds the text rows that the description's text evidence touches, finds
 * NumberOrDate matches in them, and drops matches found in low-confidence elements or already
 * cited as a numeric field's amount. What is left, minus values the description already contains,
 * goes into a review note. PageRows groups each page's rows once, up front. Old notes with this
 * code are removed first, so each call replaces them rather than adding more.
 */
using System.Text.RegularExpressions;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public static partial class InvoiceDescriptionIntegrity
{
    private const string NoteCode = "MAP-DESCRIPTION-REFERENCE";

    public static Invoice Apply(DocumentAnalysis document, Invoice invoice)
    {
        // ToDictionary throws if two pages share a page number.
        var pagesByNumber = document.Pages.ToDictionary(page => page.PageNumber, PageRows);
        var notes = invoice.ExtractionNotes.Where(note => note.Code != NoteCode).ToList();

        for (var index = 0; index < invoice.Lines.Count; index++)
        {
            var line = invoice.Lines[index];
            var description = line.Description;
            // Lines with no description, or one the user has confirmed, get no note.
            if (!description.HasValue || description.UserConfirmed) continue;

            // A case-insensitive set keeps one copy of a value found in several rows or pages.
            var candidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var page in document.Pages)
            {
                var evidence = description.Evidence
                    .Where(item => item.PageNumber == page.PageNumber && item.Type is EvidenceType.Text or EvidenceType.Mixed)
                    .ToArray();
                if (evidence.Length == 0) continue;

                foreach (var row in pagesByNumber[page.PageNumber])
                {
                    // A row qualifies if any element lies inside the evidence. The whole row is
                    // then rebuilt, so values next to the description are seen too.
                    if (!row.Any(element => evidence.Any(item => Contains(item, element)))) continue;

                    var ordered = row.OrderBy(element => element.Bounds.Left).ToArray();
                    var text = string.Empty;
                    var spans = new List<(int Start, int End, TextElement Element)>();
                    TextElement? previous = null;
                    foreach (var element in ordered)
                    {
                        if (text.Length > 0)
                        {
                            // A gap wider than 0.04 gets two spaces. For example, previous Left
                            // 0.10 and Width 0.05, next Left 0.20: the gap is 0.05, so two spaces.
                            // Spans keep each element's character range for mapping matches back.
                            text += previous is not null && element.Bounds.Left - previous.Bounds.Left - previous.Bounds.Width > 0.04
                                ? "  "
                                : " ";
                        }

                        var start = text.Length;
                        text += element.Text;
                        spans.Add((start, text.Length, element));
                        previous = element;
                    }

                    foreach (Match match in NumberOrDate.Matches(text))
                    {
                        // Half-open overlap: an element counts if its range shares at least one
                        // character with the match.
                        var covered = spans.Where(item => item.Start < match.Index + match.Length && item.End > match.Index).ToArray();
                        if (covered.Any(item => item.Element.Confidence < 0.8)) continue;
                        if (!covered.Any(item => evidence.Any(candidate => Contains(candidate, item.Element)))) continue;

                        // The element at group 1's start is skipped if a quantity, price, net or
                        // VAT evidence cites it by page, bounds and text, and its trimmed text
                        // matches AmountPattern.
                        var matchStart = match.Groups[1].Index;
                        var sharedNumericFields = new[] { line.Quantity, line.UnitPrice, line.NetAmount, line.VatRate };
                        if (spans.Where(item => item.Start <= matchStart && item.End > matchStart)
                            .Any(item => sharedNumericFields.Any(field =>
                                field.Evidence.Any(reference => reference.PageNumber == page.PageNumber && reference.Bounds == item.Element.Bounds &&
                                    reference.Text == item.Element.Text && Regex.IsMatch(item.Element.Text.Trim(), AmountPattern))))) continue;

                        candidates.Add(match.Value);
                    }
                }
            }

            // Both sides pass through Normalise before comparison. The ordinal sort makes the note
            // text the same from run to run.
            var collisions = NumberOrDate.Matches(description.Value).Select(match => Normalise(match.Value)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var numbers = candidates
                .Where(value => !collisions.Contains(Normalise(value)))
                .OrderBy(value => value, StringComparer.Ordinal).ToArray();
            if (numbers.Length > 0)
            {
                notes.Add(new ExtractionReviewNote(NoteCode, $"Line {index + 1} may contain an unlisted shared number or date; values={string.Join(", ", numbers)}",
                    [$"page=-;line={index};kind=shared-info"]));
            }
        }

        // Returns the same instance when the notes are equal in order.
        return notes.SequenceEqual(invoice.ExtractionNotes) ? invoice : invoice with { ExtractionNotes = notes.ToArray() };
    }

    private static readonly Regex NumberOrDate = new(GeneratedSource.Literals[14], RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// The element must lie inside the evidence box, with a tolerance of 0.00001, and its text must
    /// appear in the evidence text by ordinal comparison.
    /// </summary>
    private static bool Contains(EvidenceReference evidence, TextElement element) =>
        element.Bounds.Left >= evidence.Bounds.Left - 0.00001 && element.Bounds.Top >= evidence.Bounds.Top - 0.00001 &&
        element.Bounds.Left + element.Bounds.Width <= evidence.Bounds.Left + evidence.Bounds.Width + 0.00001 &&
        element.Bounds.Top + element.Bounds.Height <= evidence.Bounds.Top + evidence.Bounds.Height + 0.00001 &&
        evidence.Text.Contains(element.Text, StringComparison.Ordinal);

    private static List<List<TextElement>> PageRows(DocumentPage page)
    {
        var rows = new List<List<TextElement>>();
        // Zero-size elements are dropped. Sorting by top, then left, puts elements in reading
        // order.
        foreach (var element in page.Elements.Where(item => item.Bounds.Width > 0 && item.Bounds.Height > 0).OrderBy(item => item.Bounds.Top).ThenBy(item => item.Bounds.Left))
        {
            var row = rows.LastOrDefault();
            // Each element is compared with the row's first element. With tops 0.100, 0.105 and
            // 0.109, the third is 0.009 from the first and starts a new row.
            if (row is null || Math.Abs(row[0].Bounds.Top - element.Bounds.Top) > 0.007) rows.Add(row = []);
            row.Add(element);
        }

        return rows;
    }

    /// <summary>
    /// Removes every match of the literal pattern, so formatting differences do not stop two values
    /// from matching.
    /// </summary>
    private static string Normalise(string value) => Regex.Replace(value, GeneratedSource.Literals[20], string.Empty);
}

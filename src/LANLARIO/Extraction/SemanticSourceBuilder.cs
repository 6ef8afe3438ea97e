/*
 * Turns a document into a flat list of identified text lines, page by page, and rounds each
 * coordinate to four decimals.
 */
using InvoiceParsing;
using LANLARIO.Contracts;

namespace LANLARIO.Extraction;

public static class SemanticSourceBuilder
{
    public static IReadOnlyList<SemanticSource> Build(DocumentAnalysis document)
    {
        ArgumentNullException.ThrowIfNull(document);

        var sources = new List<SemanticSource>();
        foreach (var page in document.Pages)
        {
            // Each page is grouped on its own. A page with non-blank text but no lines aborts the
            // build.
            var pageSource = document with { Pages = [page] };
            var emitted = LineExtractor.GroupPageLines(pageSource, true);
            if (emitted.Count == 0 && !string.IsNullOrWhiteSpace(page.Text))
            {
                throw new InvalidDataException("Semantic elements are empty although page text is present.");
            }

            foreach (var element in emitted)
            {
                // The counter spans the whole document: three lines on page 1 give p1-e1 to p1-e3,
                // so page 2 starts at p2-e4.
                sources.Add(new SemanticSource(
                    $"p{element.PageNumber}-e{sources.Count + 1}",
                    element.PageNumber,
                    Math.Round(element.Left, 4),
                    Math.Round(element.Top, 4),
                    Math.Round(element.Right, 4),
                    element.Text));
            }
        }

        return sources;
    }
}

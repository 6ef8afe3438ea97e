/*
 * Pulls text out of page layouts given as positioned text elements. EnumerateBlockTexts lazily
 * finds each element that matches the feature regex and shares its row with an element matching
 * the StringSlot715 pattern. For each such element it reads the row just below, starting at the
 * element's left edge and limited on the right by the nearest element to its right. GroupPageLines
 * instead clusters every non-blank element into rows by vertical position. With includeRepeated it
 * also splits rows at wide gaps, and hands each group to AddBlock to become a PositionedText.
 */
namespace InvoiceParsing;

using System.Text.RegularExpressions;
using App.Strings;
using DateParsing;
using LANLARIO.Contracts;

internal static class LineExtractor
{
    public static IEnumerable<string> EnumerateBlockTexts(
        DocumentAnalysis analysis,
        Regex featureLineRegex,
        bool includeRepeated = false)
    {
        foreach (var page in analysis.Pages)
        {
            var elements = page.Elements.Where(e => featureLineRegex.IsMatch(e.Text.Trim()));

            foreach (var element in elements)
            {
                // Rows are matched by tops within 0.007. A candidate with no companion on its row
                // matching the StringSlot715 pattern is skipped.
                var sameLine = page.Elements.Where(e =>
                    e != element &&
                    Math.Abs(e.Bounds.Top - element.Bounds.Top) < 0.007 &&
                    Regex.IsMatch(e.Text.Trim(), StringTable.StringSlot715(), RegexOptions.IgnoreCase));

                if (!sameLine.Any())
                {
                    continue;
                }

                var rightSameLineWithText = page.Elements.Where(e =>
                    Math.Abs(e.Bounds.Top - element.Bounds.Top) < 0.007 &&
                    e.Bounds.Left > element.Bounds.Left + element.Bounds.Width - 0.001);

                // The description column ends at the leftmost element starting right of the
                // candidate's right edge, or at 1 when there is none. For example, a candidate
                // spanning 0.10 to 0.30 with neighbours at 0.55 and 0.80 gives 0.55.
                var descriptionRightBound = rightSameLineWithText.Select(e => e.Bounds.Left).DefaultIfEmpty(1d).Min();

                // Rows below are elements whose tops lie more than 0.006 and less than 0.04 under
                // the candidate's top.
                var continuationBelow = page.Elements.Where(e =>
                    e.Bounds.Top > element.Bounds.Top + 0.006 &&
                    e.Bounds.Top - element.Bounds.Top < 0.04);

                if (includeRepeated)
                {
                    // The candidate is itself in this row, so Min cannot run on an empty set. Only
                    // the nearest row below is then kept, measured among elements starting no more
                    // than 0.015 left of the row's leftmost element.
                    var leftMargin = page.Elements.Where(e => Math.Abs(e.Bounds.Top - element.Bounds.Top) < 0.007)
                        .Min(e => e.Bounds.Left);

                    var minCodeAndHeaderTop = continuationBelow.Where(e => e.Bounds.Left >= leftMargin - 0.015)
                        .Select(e => e.Bounds.Top)
                        .DefaultIfEmpty(element.Bounds.Top)
                        .Min();

                    continuationBelow = continuationBelow
                        .Where(e => Math.Abs(e.Bounds.Top - minCodeAndHeaderTop) < 0.006);
                }

                // The continuation must start within 0.015 of the candidate's left edge.
                var firstLine = continuationBelow
                    .Where(e => Math.Abs(e.Bounds.Left - element.Bounds.Left) < 0.015)
                    .MinBy(static e => e.Bounds.Top);

                if (firstLine is null)
                {
                    // With includeRepeated, every candidate that passed the row check yields
                    // exactly one text, here the GetText156 value.
                    if (includeRepeated)
                    {
                        yield return StringTable.GetText156();
                    }

                    continue;
                }

                // Takes elements on the first line's row that start no more than 0.002 left of it
                // and end within 0.002 of the description bound, ordered left to right.
                var continuationLines = page.Elements.Where(e =>
                        Math.Abs(e.Bounds.Top - firstLine.Bounds.Top) < 0.006 &&
                        e.Bounds.Left >= firstLine.Bounds.Left - 0.002 &&
                        e.Bounds.Left + e.Bounds.Width <= descriptionRightBound + 0.002)
                    .OrderBy(static e => e.Bounds.Left)
                    .ToArray();

                // With includeRepeated, an empty selection still yields an empty string.
                if (continuationLines.Length > 0 || includeRepeated)
                {
                    yield return string.Join(StringTable.GetText115(), continuationLines.Select(l => l.Text)).Trim();
                }
            }
        }
    }

    public static IReadOnlyList<PositionedText> GroupPageLines(
        DocumentAnalysis analysis,
        bool includeRepeated = false)
    {
        var blocks = new List<PositionedText>();

        foreach (var page in analysis.Pages)
        {
            var lineGroups = new List<List<TextElement>>();

            foreach (var element in page.Elements
                .Where(static e => !string.IsNullOrWhiteSpace(e.Text))
                .OrderBy(static e => e.Bounds.Top)
                .ThenBy(static e => e.Bounds.Left))
            {
                // Elements sorted by top, then left, start a new row when their top differs by
                // more than 0.007 from the current row's average top. For example, tops 0.100 and
                // 0.104 average 0.102, so 0.108 joins the row and 0.110 starts a new one.
                if (lineGroups.Count == 0 ||
                    Math.Abs(lineGroups[^1].Average(static e => e.Bounds.Top) - element.Bounds.Top) > 0.007)
                {
                    lineGroups.Add([]);
                }

                lineGroups[^1].Add(element);
            }

            foreach (var lineGroup in lineGroups)
            {
                var words = new List<TextElement>();

                foreach (var word in lineGroup.OrderBy(static e => e.Bounds.Left))
                {
                    if (includeRepeated && words.Count > 0)
                    {
                        // The gap is measured from the previous word's right edge. Over 0.045 it
                        // closes the block, splitting one row into several.
                        var gap = word.Bounds.Left - (words[^1].Bounds.Left + words[^1].Bounds.Width);

                        if (gap > 0.045)
                        {
                            AddBlock(blocks, words, page);
                            words.Clear();
                        }
                    }

                    words.Add(word);
                }

                // Flushes the row's remaining words.
                AddBlock(blocks, words, page);
            }
        }

        return blocks;
    }

    private static void AddBlock(
        ICollection<PositionedText> blocks,
        IReadOnlyCollection<TextElement> words,
        DocumentPage page)
    {
        // A block's left is the minimum left, its top the mean top and its right the largest right
        // edge.
        if (words.Count == 0)
        {
            return;
        }

        blocks.Add(new PositionedText(
            page.PageNumber,
            words.Min(static e => e.Bounds.Left),
            words.Average(static e => e.Bounds.Top),
            words.Max(static e => e.Bounds.Left + e.Bounds.Width),
            string.Join(StringTable.GetText115(), words.Select(static e => e.Text))));
    }
}

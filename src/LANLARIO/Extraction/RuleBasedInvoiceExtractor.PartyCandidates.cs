/*
 * Picks a single reference row for a party (name text, reference, the values of the "po" and
 * "salesperson" groups, and an extra code) from page lines grouped by LineExtractor, and adds
 * contact details to a Party. FindInvoiceReference gathers candidates from three layouts: spaced
 * table cells, a date-initial-number line, and a stack of name lines above an all-digit line that
 * sits over a postal-city match. Each candidate is marked trusted by its position, a "Payment
 * Terms:" line or a seller label. A row is returned only when the trusted candidates settle on
 * one. EnrichPartyContact first defers to ApplyContactDetails and otherwise searches for a lone
 * email with an aligned phone.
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
    /// When strict, several trusted rows can still be settled by their extra value, and finding
    /// none can fall back to a payment-terms label; when not strict, anything but exactly one
    /// trusted row yields null.
    /// </summary>
    private static CandidateRow FindInvoiceReference(DocumentAnalysis analysis, bool strict)
    {
        var lines = LineExtractor.GroupPageLines(analysis, true);
        var candidates = new List<(PositionedText Line, CandidateRow Row, bool Trusted)>();
        foreach (var line in lines)
        {
            // Runs of two or more whitespace characters act as column gaps, so a row needs name,
            // number and postal-city cells in that order.
            var cells = Regex.Split(line.Text, @"\s{2,}");
            if (cells.Length < 3 || !IsPlausibleName(cells[0]) || !LooksLikeInvoiceNumber(cells[1])) continue;
            var match = PostalCityPattern().Match(cells[2]);
            if (!match.Success) continue;
            // The "number" group wins over a fourth cell; with neither, extra stays null.
            var extra = match.Groups["number"].Success ? StringTable.GetText146() : cells.Length > 3 ? NormalizeCountryCode(cells[3]) : null;
            // A candidate is trusted when its line starts at Left 0.55 or more or at Top 0.72 or
            // more.
            candidates.Add((line, new CandidateRow(cells[0], cells[1], match.Groups["po"].Value, match.Groups["salesperson"].Value, extra), line.Left >= 0.55 || line.Top >= 0.72));
        }
        foreach (var anchor in lines)
        {
            // Matches text such as "3/14/24 J. 123456-2"; this pattern has no "po" group, so the
            // po value recorded below is always empty.
            var match = Regex.Match(anchor.Text, @"(?<date>\d{1,2}/\d{1,2}/\d{2,4})\s+(?<salesperson>[A-Za-z]\.)\s+(?<number>\d{5,}(?:-\d+)?)");
            if (!match.Success || !LooksLikeInvoiceNumber(match.Groups[StringTable.GetText148()].Value)) continue;
            // The longest line containing the matched number is taken as the name text.
            var named = lines.Where(line => line.Text.Contains(match.Groups["number"].Value)).OrderByDescending(line => line.Text.Length).ToArray();
            if (named.Length == 0) continue;
            // A "Payment Terms:" line anywhere in the document also makes this candidate trusted.
            var trusted = anchor.Left >= 0.55 || anchor.Top >= 0.72 || lines.Any(line => line.Text.Contains("Payment Terms:"));
            candidates.Add((anchor, new CandidateRow(named[0].Text, match.Groups[StringTable.GetText148()].Value, match.Groups["po"].Value, match.Groups["salesperson"].Value, null), trusted));
        }
        foreach (var anchor in lines)
        {
            var match = PostalCityPattern().Match(anchor.Text);
            if (!match.Success) continue;
            // Lines above the anchor on the same page are sorted nearest first, so the walk below
            // moves upward.
            var above = lines.Where(line => line.PageNumber == anchor.PageNumber && line.Top < anchor.Top).OrderByDescending(line => line.Top).ToArray();
            // The nearest non-empty line made only of digits becomes the reference.
            var reference = above.FirstOrDefault(line => line.Text.Length > 0 && line.Text.All(char.IsDigit));
            if (reference == null) continue;
            var block = new List<PositionedText>();
            var previousTop = reference.Top;
            foreach (var line in above.Where(candidate => candidate.Top < reference.Top))
            {
                // The first gap up from the reference may be 0.055 and later gaps only 0.029; e.g.
                // tops 0.30, 0.26, 0.22 accept 0.26 (gap 0.04) and stop at 0.22.
                if (previousTop - line.Top > (block.Count == 0 ? 0.055 : 0.029)) break;
                previousTop = line.Top;
                // Lines with digits are skipped, but previousTop still moves so the gap check
                // continues from them.
                if (Regex.IsMatch(line.Text, @"\d", RegexOptions.IgnoreCase)) continue;
                var cleaned = CleanLine(line.Text);
                if (!IsPlausibleName(cleaned)) break;
                // Stops on a secondary-pattern line indented more than 0.025 right of the
                // reference whose text already appears as some candidate's extra.
                if (block.Count > 0 && MatchesSecondaryPattern(cleaned) && line.Left - reference.Left > 0.025 && candidates.Any(candidate => candidate.Row is (_, _, _, _, var known) && known == cleaned)) break;
                if (block.Count > 0 && MatchesSecondaryPattern(cleaned) && MatchesSecondaryPattern(block[0].Text)) break;
                // Inserting at the front keeps the block in top-to-bottom order while the loop
                // climbs; at most three lines are kept.
                block.Insert(0, line with { Text = cleaned });
                if (block.Count == 3) break;
            }
            if (block.Count == 0) continue;
            var blockText = string.Join(": ", block.Select(line => line.Text));
            // A five- or six-digit code starting 2 to 9, optionally after zeros and a prefix such
            // as "c." or "po.", makes trust depend only on SellerLabelPattern.
            var code = above.FirstOrDefault(line => Regex.IsMatch(line.Text, @"^(?:p?[co]\.)?\s*0*[2-9]\d{4,5}$", RegexOptions.IgnoreCase));
            var trusted = code != null ? SellerLabelPattern().IsMatch(code.Text) : anchor.Left >= 0.55 || anchor.Top >= 0.72 || lines.Any(line => line.Text.Contains("Payment Terms:"));
            // The first secondary-pattern line anywhere in the document is used, not only one
            // below the anchor.
            var below = lines.FirstOrDefault(line => MatchesSecondaryPattern(line.Text));
            var extra = match.Groups["number"].Success ? StringTable.GetText146() : below == null ? null : NormalizeCountryCode(below.Text);
            candidates.Add((anchor, new CandidateRow(blockText, reference.Text, match.Groups["po"].Value, match.Groups["salesperson"].Value, extra), trusted));
        }
        // Equal rows found by different passes collapse into one here.
        var accepted = candidates.Where(candidate => candidate.Trusted).Select(candidate => candidate.Row).Distinct().ToArray();
        if (strict && accepted.Length > 1)
        {
            var withExtra = accepted.Where(row => row is (_, _, _, _, not null)).ToArray();
            // Strict tie-break: a lone row with a non-null extra wins if every other row's extra
            // is null or the same.
            if (withExtra.Length == 1 && accepted.All(row => row is (_, _, _, _, var value) && withExtra[0] is (_, _, _, _, var extra) && (extra == value || value == null))) return withExtra[0];
        }
        if (accepted.Length == 1) return accepted[0];
        if (!strict || accepted.Length > 1) return null;
        // As a last resort, exactly one distinct "Payment Terms:" line (any case) becomes a
        // name-only row.
        var labels = lines.Where(line => line.Text.Contains("Payment Terms:", StringComparison.OrdinalIgnoreCase)).Select(line => line.Text).Distinct().ToArray();
        var fallback = labels.Length == 1 ? new CandidateRow(labels[0], null, null, null, null) : null;
        return fallback;
    }

    private static CandidateRow FindFallbackReference(DocumentAnalysis analysis, bool strict)
    {
        var lines = LineExtractor.GroupPageLines(analysis, true);
        // The loop body never reads the label, so each label adds the same row; the label text
        // matters only for whether any match.
        var labelText = strict ? "Payment Terms" : "Order date";
        var labels = lines.Where(line => line.Text.Contains(labelText, StringComparison.OrdinalIgnoreCase));
        var rows = new List<CandidateRow>();
        foreach (var label in labels)
        {
            var header = lines.FirstOrDefault(line => line.Text.Contains(":"));
            if (header == null) continue;
            var columnLines = lines.Where(line => line.Text.Contains(":")).ToArray();
            // Proceeds only when exactly one line in the whole document contains a colon.
            if (columnLines.Length != 1) continue;
            // The value is the first line below that header on the same page with an aligned left
            // or right edge.
            var value = lines.FirstOrDefault(line => line.PageNumber == columnLines[0].PageNumber && line.Top > columnLines[0].Top && IsNearby(line, columnLines[0]));
            if (value == null) continue;
            var detail = lines.FirstOrDefault(line => line.Text.Contains("Order @"));
            if (detail == null) continue;
            var match = PostalCityPattern().Match(detail.Text);
            var vendor = lines.FirstOrDefault(line => line.Text.Contains("Vendor Number"));
            // The extra code comes from the "number" group if present, otherwise from a "Vendor
            // Number" line.
            rows.Add(new CandidateRow(columnLines[0].Text, value.Text, match.Groups["po"].Value, match.Groups["salesperson"].Value, match.Groups["number"].Success ? StringTable.GetText146() : vendor == null ? null : NormalizeCountryCode(vendor.Text)));
        }
        var distinct = rows.Distinct().ToArray();
        return distinct.Length == 1 ? distinct[0] : null;
    }

    /// <summary>
    /// Any IsLabelLine text counts; otherwise one table pattern must match and a second must not.
    /// </summary>
    private static bool LooksLikeInvoiceNumber(string text) => IsLabelLine(text) || (Regex.IsMatch(text, StringTable.GetText152(), RegexOptions.IgnoreCase) && !Regex.IsMatch(text, StringTable.GetText153(), RegexOptions.IgnoreCase));

    /// <summary>
    /// Aligned means left edges or right edges within 0.035 of each other.
    /// </summary>
    private static bool IsNearby(PositionedText first, PositionedText second) => Math.Abs(first.Left - second.Left) < 0.035 || Math.Abs(first.Right - second.Right) < 0.035;

    private static bool HasLabelMatch(string text, Regex pattern)
    {
        var match = pattern.Match(text);
        // A match counts only if the text has a colon or the "name" group is blank.
        return match.Success && (text.Contains(':') || string.IsNullOrWhiteSpace(match.Groups["name"].Value));
    }

    private static bool MatchesSecondaryPattern(string text) => Regex.IsMatch(text, StringTable.GetText154(), RegexOptions.IgnoreCase);

    private static string CleanLine(string text) => Regex.Replace(text.Trim(), StringTable.GetText155(), StringTable.GetText156(), RegexOptions.IgnoreCase);

    /// <summary>
    /// Accepts text such as "PO: 12/345" or "Order no A-0123/4"; IgnoreCase also lets [A-Z] match
    /// lowercase.
    /// </summary>
    private static bool IsLabelLine(string text) => StreetOrPostBoxPattern().IsMatch(text) || Regex.IsMatch(text, @"^(?:order\s*no|p\.?o\.?\s*(?:number|box)?|purchase\s+order)\.?\s*:?\s*(?:\d{1,2}\s*/\s*\d+|[A-Z]-0*[1-9]\d{2}/\d+)\s*$", RegexOptions.IgnoreCase);

    private static bool IsPlausibleName(string text)
    {
        if (text.Length < 3) return false;
        if (!text.Any(char.IsLetter)) return false;
        // Rejects banking and tax words as well as label and postal-city lines.
        return !Regex.IsMatch(text, @"(?:iespk|rekvizīt|factor|account|bank|tax\s+id|kods|vat)", RegexOptions.IgnoreCase) && !IsLabelLine(text) && !PostalCityPattern().IsMatch(text);
    }

    private static Party EnrichPartyContact(DocumentAnalysis analysis, Party party)
    {
        IReadOnlyList<PositionedText> lines = LineExtractor.GroupPageLines(analysis, true);
        // With no grouped lines, each page's raw text is split on newlines into synthetic lines.
        if (lines.Count == 0) lines = analysis.Pages.SelectMany(page => page.Text.Split('\n').Select(new SyntheticLineFactory { Page = page }.CreateLine)).ToArray();
        var details = ApplyContactDetails(analysis, party, lines);
        // A non-null result from ApplyContactDetails is returned as it is, skipping the search
        // below.
        if (details != null) return details;

        var emailPattern = new Regex(@"[^@\s,;\]\)>]+@[^@\s,;\]\)>]+");
        // Needs the word "phone" followed by at least seven digit or punctuation characters, with
        // an optional extension.
        var phonePattern = new Regex(@"phone[:-]?\s*(?<phone>[-+().\s0-9]{7,}(?:\s+ext\.?\s*\d+)?)(?![a-z])", RegexOptions.IgnoreCase);
        if (!party.Phone.HasValue && party.Name.HasValue)
        {
            // Phones are taken from lines aligned with any line naming the party, and used only
            // when exactly one distinct value is found.
            var phones = lines.Where(line => line.Text.Contains(party.Name.Value, StringComparison.OrdinalIgnoreCase)).ToArray()
                .SelectMany(line => lines.Where(other => other.PageNumber == line.PageNumber && IsNearby(other, line)))
                .Select(line => phonePattern.Match(line.Text)).Where(match => match.Success).Select(match => match.Groups["phone"].Value).Distinct().ToArray();
            if (phones.Length == 1) party = party with { Phone = CreateDetectedField(analysis, phones[0], phones[0], 0.8, "contact phone") };
        }
        var contacts = new List<(string ContactName, string? Email, string? Phone)>();
        foreach (var anchor in lines.Where(line => emailPattern.IsMatch(line.Text)))
        {
            var aligned = lines.Where(line => line.PageNumber == anchor.PageNumber && IsNearby(line, anchor)).ToArray();
            var phoneMatch = aligned.Select(line => phonePattern.Match(line.Text)).FirstOrDefault(match => match.Success);
            if (phoneMatch == null)
            {
                // Without a "phone" line, a ContactLinePattern match is accepted if its "name"
                // group is empty or starts fewer than 8 characters past the id group's length.
                phoneMatch = aligned.Select(line => ContactLinePattern().Match(line.Text)).FirstOrDefault(match => match.Success && (match.Groups["name"].Length == 0 || match.Groups["name"].Index - match.Groups["id"].Length < 8));
            }
            if (phoneMatch != null)
            {
                // Candidate names are aligned lines above the email, with email text removed.
                var names = aligned.Where(line => line.Top < anchor.Top).Select(line => emailPattern.Replace(line.Text, string.Empty).Trim()).Where(text => IsPlausibleName(text)).Distinct().ToArray();
                // Two or more distinct names make the contact ambiguous, so it is dropped.
                if (names.Length <= 1)
                {
                    contacts.Add((names.SingleOrDefault() ?? StringTable.GetText156(), emailPattern.Match(anchor.Text).Value, phoneMatch.Groups["phone"].Value));
                }
            }
        }
        var distinct = contacts.Distinct().ToArray();
        // Any number of distinct contacts other than one leaves the party unchanged.
        if (distinct.Length != 1) return party;
        var (contactName, email, phone) = distinct[0];
        // An empty contact name keeps the party's existing ContactName, while Email and Phone are
        // replaced, including any phone set above.
        return party with { ContactName = string.IsNullOrEmpty(contactName) ? party.ContactName : CreateDetectedField(analysis, contactName, contactName, 0.8, "structured contact"), Email = CreateDetectedField(analysis, email, email, 0.8, "contact email"), Phone = CreateDetectedField(analysis, phone, phone, 0.8, "contact phone") };
    }

    /// <summary>
    /// Only ApplyContactDetails is consulted here, and the party is returned unchanged when it
    /// yields null.
    /// </summary>
    internal static Party ResolveParty(DocumentAnalysis analysis, Party party) => ApplyContactDetails(analysis, party, LineExtractor.GroupPageLines(analysis, true)) ?? party;
}

/*
 * Learns, confirms and applies local mapping profiles that tie invoice fields to text positions on
 * a document's pages. Sources groups each page's text elements into horizontal runs, and Create
 * and Learn accept only runs that Sources yields for the same document. A profile stores two
 * anchor runs plus rules whose boxes Apply shifts by how far each anchor moved on a new document.
 * Apply then looks for exactly one candidate run near the shifted box and pulls a value out of it
 * with Extract. Confirm reruns Apply on a second invoice and marks the profile verified only when
 * every expected field applied and agrees with the displayed invoice.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class LocalMappingProfileService
{
    /// <summary>
    /// Used by every regex call here, so a slow match throws a timeout instead of blocking.
    /// </summary>
    private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Elements are sorted by top, then by left, and cut into rows. Each row is split into runs
    /// wherever the horizontal gap exceeds 0.035. Example: an element spanning 0.10 to 0.15
    /// followed by one starting at 0.17 leaves a gap of 0.02, so both join one run.
    /// </summary>
    public static IReadOnlyList<ProfileSource> Sources(
        DocumentAnalysis document, CancellationToken cancellationToken = default)
    {
        var result = new List<ProfileSource>();
        foreach (var page in document.Pages)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Blank elements are dropped, so they neither start a row nor split a run.
            var items = page.Elements.Where(element => !string.IsNullOrWhiteSpace(element.Text)).OrderBy(element => element.Bounds.Top).ThenBy(element => element.Bounds.Left).ToArray();
            for (var start = 0; start < items.Length; start++)
            {
                cancellationToken.ThrowIfCancellationRequested(); var end = start + 1;
                while (end < items.Length && items[end].Bounds.Top - items[start].Bounds.Top <= 0.005) end++;
                var row = items[start..end].OrderBy(element => element.Bounds.Left).ToArray(); var run = new List<TextElement>();
                // Emits the run as one source whose box is the union of the run's element boxes.
                // It is native evidence if any element is native, otherwise OCR. Its confidence is
                // the minimum, so one weak element pulls the whole run below the 0.75 threshold
                // used elsewhere.
                void Flush()
                {
                    if (run.Count == 0) return;
                    var bounds = new NormalizedBoundingBox(run.Min(e => e.Bounds.Left), run.Min(e => e.Bounds.Top), run.Max(e => e.Bounds.Left + e.Bounds.Width) - run.Min(e => e.Bounds.Left), run.Max(e => e.Bounds.Top + e.Bounds.Height) - run.Min(e => e.Bounds.Top));
                    result.Add(new ProfileSource(page.PageNumber, bounds, string.Join(" ", run.Select(e => e.Text.Trim())), run.Any(e => e.Source == TextElementSource.NativeText) ? EvidenceType.NativeTextSpan : EvidenceType.OcrElement, run.Min(e => e.Confidence)));
                    run.Clear();
                }
                foreach (var item in row)
                {
                    if (run.Count > 0)
                    {
                        var last = run[^1]; var gap = item.Bounds.Left - (last.Bounds.Left + last.Bounds.Width);
                        if (gap > 0.035) Flush();
                    }
                    run.Add(item);
                }
                Flush();
                // Jumps past the consumed row; the loop increment then lands on the next row's
                // first element.
                start = end - 1;
            }
        }
        return result;
    }

    internal static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
    /// <summary>
    /// Collapses separator and control runs to one space and upper-cases the result, so anchor text
    /// compares regardless of spacing and case.
    /// </summary>
    internal static string Normalize(string value) => Regex.Replace(value.Trim(), @"[\p{Z}\p{C}]+", " ", RegexOptions.None, RegexTimeout).ToUpperInvariant();

    /// <summary>
    /// Page 1 is First even in a one-page document; the final page of a longer document is Last;
    /// any other page is recorded by number.
    /// </summary>
    private static ProfilePageRole Role(DocumentAnalysis document, int pageNumber)
    {
        if (pageNumber == 1) return ProfilePageRole.First;
        return pageNumber == document.PageCount ? ProfilePageRole.Last : ProfilePageRole.Number;
    }

    /// <summary>
    /// Last resolves to the current document's page count. For example, an anchor learned on page 3
    /// of 3 is looked for on page 5 of a 5-page invoice. Number keeps the stored page.
    /// </summary>
    private static int Role(DocumentAnalysis document, ProfilePageRole role, int pageNumber) => role switch
    {
        ProfilePageRole.First => 1,
        ProfilePageRole.Last => document.PageCount,
        _ => pageNumber,
    };

    /// <summary>
    /// Hash of invoice number and ISO date; empty when either is missing, which Create and Confirm
    /// both reject.
    /// </summary>
    private static string IdentityHash(Invoice invoice)
    {
        if (!invoice.Header.InvoiceNumber.HasValue || !invoice.Header.InvoiceDate.HasValue) return string.Empty;
        return Hash(invoice.Header.InvoiceNumber.Value + "|" + invoice.Header.InvoiceDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Produces "Type|MeansCode|entries", where entries are distinct, ordered "category:rate"
    /// strings. A line without a rate is included only for category "O", with rate 0. Example:
    /// lines S/19, S/19 and O give entries "O:0;S:19".
    /// </summary>
    private static string SafetyContext(Invoice invoice) =>
        invoice.Header.Type.ToString() + "|" + MappingProfileFields.Display(invoice.Payment.MeansCode) + "|" + string.Join(";", invoice.Lines
            .Where(line => line.VatCategory.HasValue && (line.VatRate.HasValue || line.VatCategory.Value == "O"))
            .Select(line => line.VatCategory.Value + ":" + (line.VatRate.HasValue ? line.VatRate.Value : 0m).ToString(CultureInfo.InvariantCulture))
            .Distinct().Order());

    /// <summary>
    /// User-confirmed values always count. Otherwise the field needs 0.75 confidence and must not
    /// come from a local profile, so a profile's own output never vouches for itself.
    /// </summary>
    private static bool IsReliable<T>(DetectedField<T> field) =>
        field.HasValue && (field.UserConfirmed || field.Confidence >= 0.75 && field.DetectionMethod != DetectionMethod.LocalProfile);

    /// <summary>
    /// Returns true when the stored context does not split into three parts, or when a reliable
    /// means code differs from it. It also returns true when the stored code is "58" or "59" and
    /// the text contains the matching phrases. Lines whose category is unreliable are ignored.
    /// </summary>
    private static bool ProfileIdentityChanges(LocalMappingProfile profile, DocumentAnalysis document, Invoice invoice)
    {
        var parts = profile.SafetyContext.Split('|');
        if (parts.Length != 3) return true;
        var meansCode = parts[1];
        if (IsReliable(invoice.Payment.MeansCode) && invoice.Payment.MeansCode.Value != meansCode) return true;
        var text = string.Join("\n", document.Pages.Select(page => page.Text));
        if (meansCode == "58" && Regex.IsMatch(text, @"(?i)\b(?:direct\s+debit|lastschrift)\b", RegexOptions.None, RegexTimeout)) return true;
        if (meansCode == "59" && Regex.IsMatch(text, @"(?i)\b(?:credit\s+transfer|überweisung)\b", RegexOptions.None, RegexTimeout)) return true;
        var allowed = parts[2].Split(';', StringSplitOptions.RemoveEmptyEntries).ToHashSet(StringComparer.Ordinal);
        // Categories are checked on their own, so a line with a known category but an unreliable
        // rate still passes.
        var categories = allowed.Select(entry => entry.Split(':')[0]).ToHashSet(StringComparer.Ordinal);
        foreach (var line in invoice.Lines)
        {
            if (!IsReliable(line.VatCategory)) continue;
            if (!categories.Contains(line.VatCategory.Value)) return true;
            // Rebuilds the entry exactly as SafetyContext does, including rate 0 for category "O"
            // without a rate.
            if (IsReliable(line.VatRate) || line.VatCategory.Value == "O")
            {
                var entry = line.VatCategory.Value + ":" + (line.VatRate.HasValue ? line.VatRate.Value : 0m).ToString(CultureInfo.InvariantCulture);
                if (!allowed.Contains(entry)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Throws ArgumentException for a blank name or one over 80 characters, for no rules, and for
    /// anchors that are not Sources of this document, are identical, or are below 0.75. It also
    /// throws for rules with an unknown field path or an anchor index other than 0 or 1, and for a
    /// missing invoice number or date. A previous profile keeps its Id and gets the next version.
    /// </summary>
    public LocalMappingProfile Create(string name, DocumentAnalysis document, Invoice invoice, ProfileSource issuerAnchor, ProfileSource layoutAnchor, IReadOnlyList<MappingProfileRule> rules, LocalMappingProfile? previous = null,
        string? issuerText = null, string? layoutText = null)
    {
        if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > 80 || rules.Count == 0) throw new ArgumentException("Name and at least one user-accepted rule are required.");
        var sources = Sources(document);
        // Anchors are compared against a fresh Sources list, so a caller-altered box or text is
        // rejected.
        if (!sources.Contains(issuerAnchor) || !sources.Contains(layoutAnchor) || issuerAnchor == layoutAnchor || issuerAnchor.Confidence < 0.75 || layoutAnchor.Confidence < 0.75) throw new ArgumentException("Two unique high-confidence anchors are required.");
        if (rules.Any(rule => !MappingProfileFields.All.Any(field => field.Path == rule.FieldPath) || rule.AnchorIndex is < 0 or > 1)) throw new ArgumentException("Invalid profile rule.");
        var key = IdentityHash(invoice); if (key.Length == 0) throw new ArgumentException("Invoice type and exemption reason are required for a local profile.");
        issuerText = (issuerText ?? issuerAnchor.Text).Trim(); layoutText = (layoutText ?? layoutAnchor.Text).Trim();
        foreach (var (source, expected) in new[] { (issuerAnchor, issuerText), (layoutAnchor, layoutText) })
        {
            if (!source.Text.Contains(expected, StringComparison.Ordinal) || expected.Count(char.IsLetter) < 3 || expected.Length > 300 || expected == MappingProfileFields.Display(invoice.Header.InvoiceNumber)) throw new ArgumentException("A safe contiguous learning example is required for each anchor.");
        }
        // Each anchor stores its page role, box, hash of normalized text, and the text that Apply
        // searches for.
        return new LocalMappingProfile(previous?.Id ?? Guid.NewGuid(), name.Trim(), (previous?.Version ?? 0) + 1, true, false, document.Sha256, key, SafetyContext(invoice),
            [new ProfileAnchor(Role(document, issuerAnchor.PageNumber), issuerAnchor.PageNumber, issuerAnchor.Bounds, Hash(Normalize(issuerText)), issuerText), new ProfileAnchor(Role(document, layoutAnchor.PageNumber), layoutAnchor.PageNumber, layoutAnchor.Bounds, Hash(Normalize(layoutText)), layoutText)], [.. rules]);
    }

    /// <summary>
    /// Accepts only a displayed run of at least 0.75 confidence, then builds the rule.
    /// </summary>
    public MappingProfileRule Learn(DocumentAnalysis document, Invoice invoice, string path, ProfileSource source, ProfileValuePart part = ProfileValuePart.Whole, int selectionStart = 0, int selectionLength = 0, int line = 0)
    {
        if (!Sources(document).Contains(source) || source.Confidence < 0.75) throw new ArgumentException("Select a displayed source span before learning.");
        return BuildRule(document, invoice, path, source, part, selectionStart, selectionLength, line);
    }

    /// <summary>
    /// For a selection, the text before and after it becomes the rule's prefix and suffix. Example:
    /// "Invoice No 4711 dated" with start 11 and length 4 gives prefix "Invoice No " and suffix "
    /// dated". Extract later reads "9902" from "Invoice No 9902 dated".
    /// </summary>
    internal MappingProfileRule BuildRule(DocumentAnalysis document, Invoice invoice, string path, ProfileSource source, ProfileValuePart part = ProfileValuePart.Whole, int selectionStart = 0, int selectionLength = 0, int line = 0)
    {
        var prefix = string.Empty; var suffix = string.Empty;
        if (part == ProfileValuePart.Selection)
        {
            if (selectionStart < 0 || selectionLength <= 0 || selectionStart + selectionLength > source.Text.Length) throw new ArgumentException("The selected source span is not valid.");
            prefix = source.Text[..selectionStart]; suffix = source.Text[(selectionStart + selectionLength)..];
        }
        // The rule keeps the run's page box and anchor index 0; Apply shifts that box by the
        // anchor's displacement.
        var candidateRule = new MappingProfileRule(path, Role(document, source.PageNumber), source.PageNumber, source.Bounds, 0, part, prefix, suffix);
        var extracted = Extract(source.Text, candidateRule) ?? throw new ArgumentException("The selected source span does not yield a field value.");
        var normalized = MappingProfileFields.Set(invoice, path, extracted, source.Evidence, line, false);
        var comparable = MappingProfileFields.Comparable(invoice, path, line);
        // When the field already has a value, the learned span must reproduce it. An empty
        // comparable value accepts any span.
        if (comparable.Length > 0 && MappingProfileFields.Comparable(normalized, path, line) != comparable) throw new ArgumentException("The selected source span conflicts with the current extracted field.");
        return candidateRule;
    }

    /// <summary>
    /// Applies a rule to a source the caller picked, with no position matching, and passes true
    /// where Apply passes false.
    /// </summary>
    public Invoice Assign(Invoice invoice, MappingProfileRule rule, ProfileSource source, int line = 0)
    {
        var extracted = Extract(source.Text, rule) ?? throw new ArgumentException("The selected source value does not match the learned span pattern.");
        return MappingProfileFields.Set(invoice, rule.FieldPath, extracted, source.Evidence, line, true);
    }

    public LocalMappingProfile Confirm(LocalMappingProfile profile, DocumentAnalysis document, Invoice invoice)
    {
        // Header rules count once and line rules once per line. For example, 3 header rules, 2
        // line rules and 4 lines expect 3 + 8 = 11 applied entries.
        var result = Apply(document, invoice, [profile]); var expectedCount = profile.Rules.Count(rule => !rule.FieldPath.StartsWith("Line.", StringComparison.Ordinal)) + profile.Rules.Count(rule => rule.FieldPath.StartsWith("Line.", StringComparison.Ordinal)) * invoice.Lines.Count;
        if (result.ProfileId != profile.Id || result.SuspendedFields.Count > 0 || result.AppliedFields.Count != expectedCount) throw new ArgumentException("The profile must apply to the complete displayed invoice.");
        // The invoice must come from a different document and carry a different number and date
        // than the training invoice.
        if (document.Sha256 == profile.TrainingDocumentHash || IdentityHash(invoice).Length == 0 || IdentityHash(invoice) == profile.TrainingIdentityHash) throw new ArgumentException("Confirmation requires a different matching invoice and the stored type.");
        // Compares every applied field, and line fields at every line index, between the displayed
        // invoice and the profile's result.
        foreach (var field in result.AppliedFields.Distinct())
        {
            var maxIndex = field.StartsWith("Line.", StringComparison.Ordinal) ? invoice.Lines.Count : 1;
            for (var index = 0; index < maxIndex; index++)
                if (MappingProfileFields.Comparable(invoice, field, index) != MappingProfileFields.Comparable(result.Invoice, field, index)) throw new ArgumentException("Profile value conflicts with the displayed invoice.");
        }
        // Returns a new record with the version bumped again; the caller must store it.
        var updated = profile with { Verified = true, Version = profile.Version + 1 };
        return updated;
    }

    /// <summary>
    /// Each enabled profile's anchors must each match exactly one run on the resolved page. That
    /// run needs confidence of at least 0.75, left and top within 0.04 of the stored box, and
    /// normalized text containing the stored text. Exactly one profile may match; otherwise the
    /// invoice comes back unchanged with a message.
    /// </summary>
    public ProfileApplication Apply(DocumentAnalysis document, Invoice invoice, IReadOnlyList<LocalMappingProfile> profiles, CancellationToken cancellationToken = default)
    {
        if (profiles.Count == 0) return new(invoice, null, [], [], string.Empty);
        var sources = Sources(document, cancellationToken); var matches = new List<(LocalMappingProfile Profile, ProfileSource[] Anchors)>();
        foreach (var profile in profiles.Where(profile => profile.Enabled))
        {
            cancellationToken.ThrowIfCancellationRequested(); var anchors = new List<ProfileSource>();
            foreach (var anchor in profile.Anchors)
            {
                var matching = sources.Where(s => s.Confidence >= 0.75 && s.PageNumber == Role(document, anchor.PageRole, anchor.PageNumber) && Math.Abs(s.Bounds.Left - anchor.Bounds.Left) <= 0.04 && Math.Abs(s.Bounds.Top - anchor.Bounds.Top) <= 0.04 && Normalize(s.Text).Contains(Normalize(anchor.Text), StringComparison.Ordinal)).ToArray();
                // Stops at the first anchor without a unique match, leaving fewer than two anchors
                // found.
                if (matching.Length != 1) break; anchors.Add(matching[0]);
            }
            if (anchors.Count == 2 && profile.Anchors.Count == 2) matches.Add((profile, [.. anchors]));
        }
        if (matches.Count != 1) return new(invoice, null, [], [], matches.Count > 1 ? "The profile is ambiguous on this document." : "No profile matches this invoice template.");
        var selected = matches[0]; var applied = new List<string>(); var skipped = new List<string>(); var conflicts = new List<string>();
        var protectsSafetyFields = ProfileIdentityChanges(selected.Profile, document, invoice);
        var changesInvoiceSafetyField = invoice.Header.Type != InvoiceType.Unknown && !selected.Profile.SafetyContext.StartsWith(invoice.Header.Type.ToString() + "|", StringComparison.Ordinal);
        var result = invoice;
        foreach (var rule in selected.Profile.Rules)
        {
            cancellationToken.ThrowIfCancellationRequested(); var lineField = rule.FieldPath.StartsWith("Line.", StringComparison.Ordinal);
            var lineCount = lineField ? invoice.Lines.Count : 1;
            // A line rule on an invoice without lines is recorded once as skipped.
            if (lineCount == 0) { skipped.Add(rule.FieldPath); continue; }
            for (var line = 0; line < lineCount; line++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (changesInvoiceSafetyField || protectsSafetyFields && (rule.FieldPath.StartsWith("Seller.", StringComparison.Ordinal) || rule.FieldPath.StartsWith("Buyer.", StringComparison.Ordinal) || lineField)) { skipped.Add(rule.FieldPath); continue; }
                var record = selected.Profile.Anchors[rule.AnchorIndex]; var found = selected.Anchors[rule.AnchorIndex];
                // Example: rule top 0.30, anchor stored at 0.10 and found at 0.12, so the target
                // top is 0.32.
                var relativeTop = rule.Bounds.Top + found.Bounds.Top - record.Bounds.Top;
                var relativeLeft = rule.Bounds.Left + found.Bounds.Left - record.Bounds.Left;
                var targetPage = Role(document, rule.PageRole, rule.PageNumber);
                var targetHeight = rule.Bounds.Height;
                // Decimal and date fields may also match by right edge, so right-aligned values
                // whose width changes still line up.
                var secondDecimalField = MappingProfileFields.Get(invoice, rule.FieldPath, line) is DetectedField<decimal> or DetectedField<DateOnly>;
                // Line rules ignore the stored vertical position. They take page and top from the
                // line's first native or OCR evidence for net amount or description. Height is the
                // larger of the rule's and the evidence's, capped at 0.04.
                if (lineField)
                {
                    var evidence = invoice.Lines[line].NetAmount.Evidence.Concat(invoice.Lines[line].Description.Evidence).FirstOrDefault(reference => reference.Type is EvidenceType.NativeTextSpan or EvidenceType.OcrElement);
                    if (evidence is null) { skipped.Add(rule.FieldPath); continue; }
                    targetPage = evidence.PageNumber; relativeTop = evidence.Bounds.Top;
                    targetHeight = Math.Min(.04, Math.Max(targetHeight, evidence.Bounds.Height));
                }
                // Left within 0.018, or the right edge for decimal and date fields; top from 0.009
                // above the target to 0.004 below its bottom.
                var candidates = sources.Where(candidate => candidate.PageNumber == targetPage && candidate.Confidence >= .75 && (Math.Abs(candidate.Bounds.Left - relativeLeft) <= .018 || secondDecimalField && Math.Abs(candidate.Bounds.Left + candidate.Bounds.Width - relativeLeft - rule.Bounds.Width) <= .018) && candidate.Bounds.Top >= relativeTop - .009 && candidate.Bounds.Top <= relativeTop + targetHeight + .004).ToArray();
                if (candidates.Length != 1) { skipped.Add(rule.FieldPath); continue; }
                var source = candidates[0]; var value = Extract(source.Text, rule);
                if (value is null) { skipped.Add(rule.FieldPath); continue; }
                try
                {
                    Invoice normalized;
                    try
                    {
                        normalized = MappingProfileFields.Set(result, rule.FieldPath, value, source.Evidence, line, false);
                    }
                    catch (ArgumentException) when (rule.Part == ProfileValuePart.Whole && secondDecimalField)
                    {
                        var pattern = MappingProfileFields.Get(invoice, rule.FieldPath, line) is DetectedField<DateOnly> ? RegexPatterns.InvoiceDate : RegexPatterns.InvoiceNumber;
                        var alternatives = Regex.Matches(source.Text, pattern, RegexOptions.None, RegexTimeout);
                        if (alternatives.Count != 1) throw new ArgumentException("Compound value does not contain exactly one field value.");
                        normalized = MappingProfileFields.Set(result, rule.FieldPath, alternatives[0].Value, source.Evidence, line, false);
                    }
                    // When existing totals already satisfy tax = inclusive − exclusive (119.00 −
                    // 100.00 = 19.00), a differing profile tax amount such as 17.00 is refused. It
                    // is counted as both a conflict and a skip.
                    if (rule.FieldPath == "totals.taxAmount" && invoice.Totals.TaxExclusiveAmount.HasValue && invoice.Totals.TaxInclusiveAmount.HasValue && invoice.Totals.TaxAmount.HasValue && invoice.Totals.TaxAmount.Value == invoice.Totals.TaxInclusiveAmount.Value - invoice.Totals.TaxExclusiveAmount.Value && normalized.Totals.TaxAmount.Value != invoice.Totals.TaxAmount.Value)
                    { conflicts.Add(rule.FieldPath); skipped.Add(rule.FieldPath); continue; }
                    // Unprotected fields are overwritten, and a differing non-empty prior value is
                    // still reported as a conflict. Protected fields count as applied only when
                    // the profile agrees, and are otherwise skipped untouched.
                    if (!MappingProfileFields.IsProtected(MappingProfileFields.Get(result, rule.FieldPath, line)))
                    {
                        var expected = MappingProfileFields.Comparable(result, rule.FieldPath, line);
                        if (expected.Length > 0 && expected != MappingProfileFields.Comparable(normalized, rule.FieldPath, line)) conflicts.Add(rule.FieldPath);
                        result = normalized;
                    }
                    else if (MappingProfileFields.Comparable(result, rule.FieldPath, line) != MappingProfileFields.Comparable(normalized, rule.FieldPath, line)) { skipped.Add(rule.FieldPath); continue; }
                    applied.Add(rule.FieldPath);
                }
                catch (ArgumentException) { skipped.Add(rule.FieldPath); }
            }
        }
        // The tax summary is rebuilt once, and only when a line rule applied.
        if (applied.Any(path => path.StartsWith("Line.", StringComparison.Ordinal))) result = result with { Taxes = InvoiceTaxSummary.Build(result) };
        // Line rules add one entry per line, so the counts can exceed the number of rules.
        return new(result, selected.Profile.Id, applied, skipped, $"Profile '{selected.Profile.Name}' ({(selected.Profile.Verified ? "verified" : "unverified")}) applied {applied.Count}; skipped {skipped.Count}.") { ConflictingFields = conflicts };
    }

    /// <summary>
    /// Whole returns the trimmed run. Selection needs the same prefix and suffix with text between
    /// them. Other parts pick a RegexPatterns pattern and return null when nothing fits, which
    /// callers treat as a skip or an error.
    /// </summary>
    private static string? Extract(string value, MappingProfileRule rule)
    {
        if (rule.Part == ProfileValuePart.Whole) return value.Trim();
        if (rule.Part == ProfileValuePart.Selection)
        {
            if (!value.StartsWith(rule.Prefix, StringComparison.Ordinal) || !value.EndsWith(rule.Suffix, StringComparison.Ordinal) || value.Length <= rule.Prefix.Length + rule.Suffix.Length) return null;
            return value[rule.Prefix.Length..(value.Length - rule.Suffix.Length)].Trim();
        }
        var pattern = rule.Part is ProfileValuePart.SingleNumber or ProfileValuePart.FirstNumber or ProfileValuePart.LastNumber ? RegexPatterns.InvoiceNumber : rule.Part is ProfileValuePart.CityAfterPostalCode or ProfileValuePart.PostalCode ? RegexPatterns.ConversionRate : RegexPatterns.InvoiceDate;
        // For tax-amount number parts, text matching DueDateProse is blanked first, so numbers
        // inside it are not picked.
        if (rule.FieldPath == "totals.taxAmount" && rule.Part is ProfileValuePart.SingleNumber or ProfileValuePart.FirstNumber or ProfileValuePart.LastNumber)
            value = Regex.Replace(value, RegexPatterns.DueDateProse, " ", RegexOptions.None, RegexTimeout);
        var matches = Regex.Matches(value, pattern, RegexOptions.None, RegexTimeout);
        if (matches.Count == 0) return null;
        if (rule.Part == ProfileValuePart.SingleNumber && matches.Count != 1) return null;
        // Postal parts need exactly one match; group 1 gives PostalCode and group 2 gives the
        // city.
        if (rule.Part is ProfileValuePart.CityAfterPostalCode or ProfileValuePart.PostalCode)
            return matches.Count == 1 ? matches[0].Groups[rule.Part == ProfileValuePart.PostalCode ? 1 : 2].Value.Trim() : null;
        // LastDate and LastNumber take the final match; every other part takes the first, and
        // SingleNumber has exactly one by this point.
        return matches[rule.Part is ProfileValuePart.LastDate or ProfileValuePart.LastNumber ? matches.Count - 1 : 0].Value;
    }
}

/*
 * Derives a local mapping profile from one document and the invoice a user has reviewed for it. It
 * first fixes two anchors among high-confidence text spans: one holding the seller's name or VAT
 * ID, and a second one holding a long digit run, the street or the VAT ID. It then learns at most
 * one extraction rule per field from the spans that reproduce the reviewed value. If the previous
 * profile still applies and already covers every learned field, it is confirmed instead of
 * replaced. Otherwise a new profile is created and test-applied, and fields the preview suspends
 * are moved to the suppressed list.
 */
using System.Text.RegularExpressions;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Holds no per-call state apart from the profile service, so each Learn call works only from its
/// own arguments.
/// </summary>
public sealed class AutomaticMappingLearning
{
    /// <summary>
    /// Bounds every regex run on document text, so a pathological span raises a timeout instead of
    /// hanging the learning pass.
    /// </summary>
    private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(100);

    private readonly LocalMappingProfileService service = new();

    /// <summary>
    /// Throws ArgumentException when no seller anchor, no block anchor, no rule, or no rule that
    /// survives the preview can be found.
    /// </summary>
    public AutomaticLearningResult Learn(
        DocumentAnalysis document,
        Invoice reviewed,
        LocalMappingProfile? previous = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Only spans with confidence of at least 0.75 take part, both as anchors and as rule
        // sources.
        var candidateSources = LocalMappingProfileService.Sources(document, cancellationToken)
            .Where(x => x.Confidence >= 0.75)
            .ToArray();
        // The seller name is tried before the VAT ID, so the name wins whenever both occur in some
        // span.
        var sourceSample = FindListedValue(
            candidateSources,
            MappingProfileFields.Display(reviewed.Seller.Name),
            MappingProfileFields.Display(reviewed.Seller.VatId));
        if (sourceSample is null)
            throw new ArgumentException("Automatisches Lernen benötigt eine eindeutige Fundstelle des Lieferanten.");

        (ProfileSource Source, string Value)? blockAnchor = candidateSources
            .Where(x => x != sourceSample.Value.Source)
            .Select(x => (Source: x, Match: Regex.Match(x.Text, @"\d{9,15}", RegexOptions.IgnoreCase, RegexTimeout)))
            .Where(x => x.Match.Success)
            // The span holding the number is the anchor text; the bare number could never be one,
            // since Create requires at least three letters in each anchor.
            .Select(x => ((ProfileSource Source, string Value)?)(x.Source, x.Source.Text))
            .FirstOrDefault()
            ?? FindListedValue(
                candidateSources.Where(x => x != sourceSample.Value.Source).ToArray(),
                MappingProfileFields.Display(reviewed.Seller.Address.Street),
                MappingProfileFields.Display(reviewed.Seller.VatId));
        if (blockAnchor is null)
            throw new ArgumentException("Automatisches Lernen benötigt einen Anchor für den dokumentlokalen Absenderblock.");

        var rules = new List<MappingProfileRule>();
        var suppressedFields = new List<string>();
        // Fields that have no reviewed value are skipped silently. Fields whose rules are
        // ambiguous or unstable are recorded as suppressed.
        foreach (var field in MappingProfileFields.All.Where(x => x.Path != "ES1010i"))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var repeatingLine = field.Path.StartsWith("Line.", StringComparison.Ordinal);
            var candidates = new List<MappingProfileRule>();
            // Line fields are learned once per reviewed line and must agree across all lines.
            // Header fields get a single pass with line index 0.
            var comparableCount = repeatingLine ? reviewed.Lines.Count : 1;
            var comparableFound = false;
            for (var lineIndex = 0; lineIndex < comparableCount; lineIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (MappingProfileFields.Comparable(reviewed, field.Path, lineIndex).Length == 0)
                    continue;
                comparableFound = true;
                var ownerSources = candidateSources;
                // The seller name may only come from the span that was chosen as the seller
                // anchor.
                if (field.Path == "Seller.Name")
                    ownerSources = [sourceSample.Value.Source];
                if (repeatingLine)
                {
                    // Line values are located through the first text or OCR evidence of the line's
                    // net amount or description. A line without such evidence yields no candidate,
                    // which later fails the count check.
                    var evidence = reviewed.Lines[lineIndex].NetAmount.Evidence
                        .Concat(reviewed.Lines[lineIndex].Description.Evidence)
                        .FirstOrDefault(x => x.Type is EvidenceType.Text or EvidenceType.Ocr);
                    if (evidence is null)
                        continue;
                    // Restricts the sources to spans on the same page whose top lies within 0.009
                    // of the evidence, which is roughly one text row.
                    ownerSources = candidateSources.Where(x => x.PageNumber == evidence.PageNumber
                        && Math.Abs(x.Bounds.Top - evidence.Bounds.Top) <= 0.009).ToArray();
                }
                var learned = ownerSources
                    .Select(source =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return LearnRule(document, reviewed, field.Path, source, lineIndex);
                    })
                    .Where(x => x is not null)
                    .Cast<MappingProfileRule>()
                    .ToArray();
                // A rule is kept only if exactly one source produces it. If two spans both
                // reproduce the value, the choice is ambiguous and nothing is kept for this line.
                if (learned.Length == 1)
                    candidates.Add(learned[0]);
            }
            if (!comparableFound)
                continue;
            // Amounts and dates in table columns may be right-aligned, so for these the right
            // edges may be compared instead of the left ones.
            var implicitlyStable = repeatingLine
                && MappingProfileFields.Get(reviewed, field.Path, 0) is DetectedField<decimal> or DetectedField<DateOnly>;
            // For example, lefts of 0.60, 0.61 and 0.615 give a stable family, since each lies
            // within 0.018 of the first.
            var stableFamily = candidates.Count > 0
                && (candidates.All(x => Math.Abs(x.Bounds.Left - candidates[0].Bounds.Left) <= 0.018)
                    || (implicitlyStable && candidates.All(x =>
                        Math.Abs(x.Bounds.Left + x.Bounds.Width - candidates[0].Bounds.Left - candidates[0].Bounds.Width) <= 0.018)));
            // A line field is suppressed unless every line produced a rule and all rules share
            // column alignment, value part, prefix and suffix.
            if (candidates.Count == 0
                || (repeatingLine
                    && (candidates.Count != comparableCount
                        || !stableFamily
                        || candidates.Any(x => x.Part != candidates[0].Part
                            || x.Prefix != candidates[0].Prefix
                            || x.Suffix != candidates[0].Suffix))))
            {
                suppressedFields.Add(field.Path);
                continue;
            }
            var reference = candidates[0];
            // The rule binds to the block anchor only if it sits on that anchor's page and is
            // vertically closer to it than to the seller anchor, or the seller anchor is on
            // another page. For example, with tops of 0.50 for the rule, 0.45 for the block anchor
            // and 0.10 for the seller anchor, 0.05 is less than 0.40, so the index becomes 1.
            var nearerBlockAnchor = reference.PageNumber == blockAnchor.Value.Source.PageNumber
                && (reference.PageNumber != sourceSample.Value.Source.PageNumber
                    || Math.Abs(reference.Bounds.Top - blockAnchor.Value.Source.Bounds.Top)
                        < Math.Abs(reference.Bounds.Top - sourceSample.Value.Source.Bounds.Top));
            var rule = reference with { AnchorIndex = nearerBlockAnchor ? 1 : 0 };
            rules.Add(rule);
        }
        if (rules.Count == 0)
            throw new ArgumentException("Automatisches Lernen konnte keine belastbare Interpretation aus der Prüfung ableiten.");
        cancellationToken.ThrowIfCancellationRequested();
        // A previous profile that no longer matches this document under Apply is discarded and not
        // extended.
        if (previous is not null)
        {
            var check = service.Apply(document, reviewed, [previous], cancellationToken);
            if (check.ProfileId != previous.Id)
                previous = null;
        }
        // Confirmation is used only when every learned field already has a rule in the previous
        // profile. The result then reports the previous profile's field list.
        if (previous is not null && rules.All(rule => previous.Rules.Any(existing => existing.FieldPath == rule.FieldPath)))
        {
            try
            {
                return new AutomaticLearningResult(
                    service.Confirm(previous, document, reviewed),
                    previous.Rules.Select(x => x.FieldPath).ToArray(),
                    suppressedFields);
            }
            catch (ArgumentException)
            {
                // Das geprüfte Profil ist zum Originaldokument inkompatibel; erzeuge stattdessen ein neues Profil.
            }
        }
        // The name falls back to "Lieferant" when it is blank and is cut to 80 characters.
        var profileName = previous?.Name ?? MappingProfileFields.Display(reviewed.Seller.Name);
        if (string.IsNullOrWhiteSpace(profileName))
            profileName = "Lieferant";
        if (profileName.Length > 80)
            profileName = profileName[..80];
        var profile = service.Create(profileName, document, reviewed, sourceSample.Value.Source, blockAnchor.Value.Source, rules, previous, sourceSample.Value.Value, blockAnchor.Value.Value);
        // A test run of the new profile on the same document must select it. Otherwise the learned
        // anchors do not identify this document consistently.
        var preview = service.Apply(document, reviewed, [profile], cancellationToken);
        if (preview.ProfileId != profile.Id)
            throw new ArgumentException("Automatisch gelerntes Profil lässt sich am aktuellen Dokument nicht konsistent anwenden.");
        // Fields that the preview suspends are dropped from the rules, and the profile is rebuilt
        // with only the rules that remain.
        if (preview.SuspendedFields.Count > 0)
        {
            suppressedFields.AddRange(preview.SuspendedFields);
            rules.RemoveAll(x => preview.SuspendedFields.Contains(x.FieldPath));
            if (rules.Count == 0)
                throw new ArgumentException("Keine gelernte Interpretation bleibt in dieser Seitengeometrie gültig.");
            profile = profile with { Rules = rules.ToArray() };
        }
        // A field can be suppressed both in the loop and by the preview, so duplicates are
        // removed.
        return new AutomaticLearningResult(
            profile,
            rules.Select(x => x.FieldPath).ToArray(),
            suppressedFields.Distinct().ToArray());
    }

    /// <summary>
    /// Returns the first span containing a listed value, together with that text as written in the
    /// span. Values with fewer than three letters are ignored, so a purely numeric VAT ID never
    /// matches here.
    /// </summary>
    private static (ProfileSource Source, string Value)? FindListedValue(ProfileSource[] sources, params string[] values)
    {
        // Values form the outer loop, so an earlier value found in any span takes priority over a
        // later value found in an earlier span.
        foreach (var value in values.Where(x => !string.IsNullOrWhiteSpace(x) && x.Count(char.IsLetter) >= 3))
        foreach (var source in sources)
        {
            var index = source.Text.IndexOf(value, StringComparison.OrdinalIgnoreCase);
            if (index >= 0) return (source, source.Text.Substring(index, value.Length));
        }
        return null;
    }

    /// <summary>
    /// Tries the structured value parts first and falls back to a literal text selection only for
    /// string fields. Returns null when nothing builds a rule.
    /// </summary>
    private MappingProfileRule? LearnRule(
        DocumentAnalysis document,
        Invoice reviewed,
        string path,
        ProfileSource source,
        int lineIndex)
    {
        var example = MappingProfileFields.Get(reviewed, path, lineIndex);
        var parts = example switch
        {
            DetectedField<DateOnly> => new[] { ProfileValuePart.Whole, ProfileValuePart.FirstDate, ProfileValuePart.LastDate },
            DetectedField<decimal> => new[] { ProfileValuePart.Whole, ProfileValuePart.FirstNumber, ProfileValuePart.LastNumber },
            _ when path.EndsWith(".postalCode", StringComparison.Ordinal) => new[] { ProfileValuePart.Whole, ProfileValuePart.PostalCode },
            _ when path.EndsWith(".city", StringComparison.Ordinal) => new[] { ProfileValuePart.Whole, ProfileValuePart.CityAfterPostalCode },
            _ => new[] { ProfileValuePart.Whole }
        };
        // For a span holding exactly one number, such as "Summe 12,50 EUR", SingleNumber is tried
        // first. A span like "Pos 3 12,50" has two matches and keeps the default order.
        if (example is DetectedField<decimal> && Regex.Matches(source.Text, @"\d+(?:[.,]\d+)?",
                RegexOptions.None, RegexTimeout).Count == 1)
            parts = new[] { ProfileValuePart.SingleNumber, ProfileValuePart.Whole };
        // The first part that BuildRule accepts wins. An ArgumentException only means that this
        // part does not reproduce the value.
        foreach (var part in parts)
        try { return service.BuildRule(document, reviewed, path, source, part, 0, 0, lineIndex); }
        catch (ArgumentException) { }
        if (example is not DetectedField<string>)
            return null;
        var expected = MappingProfileFields.Display(example);
        var selectionStart = source.Text.IndexOf(expected, StringComparison.OrdinalIgnoreCase);
        // The selection must be unique in the span. A second case-insensitive occurrence makes the
        // offset ambiguous.
        if (selectionStart < 0 || source.Text.IndexOf(expected, selectionStart + expected.Length, StringComparison.OrdinalIgnoreCase) >= 0)
            return null;
        // The match must not touch a letter or digit on either side, so "Bau" inside "Bauer" is
        // rejected.
        if (selectionStart > 0 && char.IsLetterOrDigit(source.Text[selectionStart - 1]) || selectionStart + expected.Length < source.Text.Length && char.IsLetterOrDigit(source.Text[selectionStart + expected.Length]))
            return null;
        // Any digit left outside the selection rejects the span, which keeps it from fitting spans
        // that carry other numeric data.
        if ((source.Text[..selectionStart] + source.Text[(selectionStart + expected.Length)..]).Any(char.IsDigit))
            return null;
        try { return service.BuildRule(document, reviewed, path, source, ProfileValuePart.Selection, selectionStart, expected.Length, lineIndex); }
        catch (ArgumentException) { return null; }
    }
}

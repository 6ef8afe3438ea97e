/*
 * Fills in invoice fields that are still empty, using regex rules over the document analysis's
 * text elements and grouped page lines, and returns a new invoice built with record with-copies.
 * It first infers a delivery country when the matching text agrees on one code. It then collects
 * exemption facts from matching elements and, when total tax is zero, from page rows. Those facts
 * can set one VAT category and rate on every line. When there are no facts, a VAT amount row can
 * instead back a zero rate. Last, it adds an exemption per category and rate group and rebuilds
 * the tax summary from the updated invoice.
 */
using App.Strings;
using DateParsing;

namespace InvoiceParsing;

internal static class InvoiceEnricher
    {

        /// <summary>
        /// The input is never changed in place: each step makes a new Invoice through with
        /// expressions, and any field marked UserConfirmed is left alone. The step order matters,
        /// because exemptionFacts feeds both the line update and the exemption list, and Taxes is
        /// built last so that it sees the final lines.
        /// </summary>
        internal static LANLARIO.Domain.Invoice Enrich(LANLARIO.Contracts.DocumentAnalysis analysis, LANLARIO.Domain.Invoice value)
        {
            // A country the user confirmed is kept even when it has no value.
            if (!value.Header.DeliveryCountryCode.HasValue && !value.Header.DeliveryCountryCode.UserConfirmed)
            {
                (int Page, LANLARIO.Contracts.TextElement Element, System.Text.RegularExpressions.Match Match)[] countries = analysis.Pages.SelectMany(e => e.Elements.Select(x => (e.PageNumber, Element: x, Match: System.Text.RegularExpressions.Regex.Match(x.Text, StringTable.LookupString758(), System.Text.RegularExpressions.RegexOptions.IgnoreCase)))).Where(x => x.Match.Success).ToArray();
                // Inference needs every match to give the same upper-cased group value, so two
                // matches that differ only in case count as one. No match, or two different
                // values, leaves the field untouched.
                if (countries.Select(x => x.Match.Groups[StringTable.StringSlot563()].Value.ToUpperInvariant()).Distinct().Count() == 1)
                {
                    (int Page, LANLARIO.Contracts.TextElement Element, System.Text.RegularExpressions.Match Match) found = countries[0];
                    LANLARIO.Domain.DetectedField<string> detectedCountry = new(
                        found.Match.Groups[StringTable.StringSlot563()].Value.ToUpperInvariant(),
                        0.8,
                        LANLARIO.Domain.FieldStatus.Inferred,
                        LANLARIO.Domain.DetectionMethod.TextRule,
                        found.Element.Text,
                        new[] { new LANLARIO.Domain.EvidenceReference(found.Page, found.Element.Bounds, found.Element.Text, found.Element.Source == LANLARIO.Contracts.TextElementSource.Native ? LANLARIO.Domain.EvidenceType.NativeText : LANLARIO.Domain.EvidenceType.OcrText) },
                        false,
                        StringTable.StringSlot564());
                    value = value with { Header = value.Header with { DeliveryCountryCode = detectedCountry } };
                }
            }
            (string Category, string Pattern)[] exemptionRules = new[]
            {
                (StringTable.StringSlot565(), StringTable.StringSlot566()),
                (StringTable.StringSlot567(), StringTable.StringSlot568()),
                (StringTable.StringSlot569(), StringTable.StringSlot570()),
                (StringTable.StringSlot571(), StringTable.StringSlot572()),
                (StringTable.StringSlot573(), StringTable.StringSlot574())
            };
            // Each fact holds a category, its source text and evidence. One element adds one fact
            // for each rule it matches, so the list can repeat a category, and Distinct later
            // collapses the repeats.
            List<(string Category, string Text, LANLARIO.Domain.EvidenceReference[] Evidence)> exemptionFacts = new();
            foreach (LANLARIO.Contracts.DocumentPage page in analysis.Pages)
            {
                foreach (LANLARIO.Contracts.TextElement e in page.Elements)
                {
                    foreach ((string Category, string Pattern) rule in exemptionRules.Where(p => System.Text.RegularExpressions.Regex.IsMatch(e.Text, p.Pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)))
                    {
                        // An element that also matches this pattern yields no fact for any rule,
                        // even if several rules matched it.
                        if (!System.Text.RegularExpressions.Regex.IsMatch(
                                e.Text,
                                StringTable.StringSlot575(),
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            exemptionFacts.Add((
                                rule.Category,
                                e.Text,
                                new[]
                                {
                                    new LANLARIO.Domain.EvidenceReference(
                                        page.PageNumber,
                                        e.Bounds,
                                        e.Text,
                                        e.Source == LANLARIO.Contracts.TextElementSource.Native ? LANLARIO.Domain.EvidenceType.NativeText : LANLARIO.Domain.EvidenceType.OcrText)
                                }));
                        }
                    }
                }
            }

            // Row-level facts are sought only when the invoice states a tax amount of exactly
            // zero; otherwise the loop below sees an empty list.
            IReadOnlyList<PositionedText> tableExemptionFacts = value.Totals.TaxAmount.HasValue && value.Totals.TaxAmount.Value == 0m
                ? LineExtractor.GroupPageLines(analysis, true)
                : System.Array.Empty<PositionedText>();
            foreach (PositionedText table in tableExemptionFacts)
            {
                string rowText = table.Text;
                // Each row is matched on its own; the category is taken from the named group and
                // upper-cased, so its case does not depend on the row text.
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(rowText, StringTable.StringSlot576(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    // Evidence is every element on the row's page whose top is within 0.008 of the
                    // row's top and whose left and right edges fit inside the row, with 0.001 of
                    // slack. The array can be empty.
                    LANLARIO.Domain.EvidenceReference[] evidence = analysis.Pages
                        .Where(page => page.PageNumber == table.PageNumber)
                        .SelectMany(page => page.Elements
                            .Where(entry => System.Math.Abs(entry.Bounds.Top - table.Top) < 0.008
                                && entry.Bounds.Left >= table.Left - 0.001
                                && entry.Bounds.Left + entry.Bounds.Width <= table.Right + 0.001)
                            .Select(entry => new LANLARIO.Domain.EvidenceReference(
                                table.PageNumber,
                                entry.Bounds,
                                entry.Text,
                                entry.Source == LANLARIO.Contracts.TextElementSource.Native ? LANLARIO.Domain.EvidenceType.NativeText : LANLARIO.Domain.EvidenceType.OcrText)))
                        .ToArray();
                    exemptionFacts.Add((match.Groups[StringTable.StringSlot563()].Value.ToUpperInvariant(), rowText, evidence));
                }
            }

            string[] detectedCategories = exemptionFacts.Select(x => x.Category).Distinct().ToArray();
            IReadOnlyList<LANLARIO.Domain.InvoiceLine> currentLines = value.Lines;
            // The category is applied only when the facts name exactly one category and every line
            // has a net amount and no confirmed VAT fields. Each line's rate must also be missing
            // or zero, and its category missing, the default text, or already the detected one.
            // The totals must show zero tax and carry both net and gross amounts.
            if (detectedCategories.Length == 1
                && currentLines.Count > 0
                && currentLines.All(x =>
                    x.NetAmount.HasValue
                    && !x.VatRate.UserConfirmed && !x.VatCategory.UserConfirmed
                    && (!x.VatRate.HasValue || x.VatRate.Value == 0m)
                    && (!x.VatCategory.HasValue || x.VatCategory.Value == StringTable.GetText175() || x.VatCategory.Value == detectedCategories[0]))
                && value.Totals.TaxAmount.HasValue && value.Totals.TaxAmount.Value == 0m
                && value.Totals.TaxExclusiveAmount.HasValue && value.Totals.TaxInclusiveAmount.HasValue)
            {
                decimal linesTotal = currentLines.Sum(x => x.NetAmount!.Value);
                // This constructor gives 2 scaled by two decimal places, i.e. 0.02.
                decimal zeroTolerance = new(2, 0, 0, false, 2);
                // For example, lines summing to 100.00 with a net total of 100.01 and a gross
                // total of 100.02 pass; a net total of 100.03 would not.
                if (System.Math.Abs(linesTotal - value.Totals.TaxExclusiveAmount.Value) <= zeroTolerance
                    && System.Math.Abs(value.Totals.TaxInclusiveAmount.Value - value.Totals.TaxExclusiveAmount.Value) <= zeroTolerance)
                {
                    (string Category, string Text, LANLARIO.Domain.EvidenceReference[] Evidence) fact = exemptionFacts[0];
                    LANLARIO.Domain.EvidenceReference[] evidence = fact.Evidence;
                    currentLines = currentLines.Select(line => line with
                        {
                            VatCategory = new(
                                fact.Category,
                                0.8,
                                LANLARIO.Domain.FieldStatus.Inferred,
                                LANLARIO.Domain.DetectionMethod.TextRule,
                                fact.Text,
                                evidence,
                                false,
                                StringTable.GetText176()),
                            VatRate = fact.Category == StringTable.StringSlot571()
                                ? LANLARIO.Domain.Detected.Missing<decimal>(StringTable.GetText174())
                                : new(0m, 0.8, LANLARIO.Domain.FieldStatus.Inferred, LANLARIO.Domain.DetectionMethod.TextRule, fact.Text, evidence, false, StringTable.GetText174())
                        }).ToArray();
                }
            }
            // This fallback cannot follow the branch above, since it needs no detected category at
            // all. It also needs no adjustments, zero tax, and net and gross totals that are
            // present and exactly equal.
            if (detectedCategories.Length == 0
                && value.Adjustments.Count == 0
                && currentLines.Count > 0
                && value.Totals.TaxAmount.HasValue && value.Totals.TaxAmount.Value == 0m
                && value.Totals.TaxExclusiveAmount.HasValue && value.Totals.TaxInclusiveAmount.HasValue
                && value.Totals.TaxExclusiveAmount.Value == value.Totals.TaxInclusiveAmount.Value)
            {
                // Every line must have a net amount of at least 1, no rate or category yet, and
                // neither field confirmed.
                if (currentLines.All(line =>
                    line.NetAmount.HasValue
                    && line.NetAmount.Value >= 1m
                    && !line.VatRate.HasValue && !line.VatCategory.HasValue
                    && !line.VatRate.UserConfirmed && !line.VatCategory.UserConfirmed))
                {
                    // The check is exact decimal equality here, unlike the 0.02 tolerance used
                    // above.
                    if (currentLines.Sum(x => x.NetAmount!.Value) == value.Totals.TaxExclusiveAmount.Value)
                    {
                        IReadOnlyList<PositionedText> vatTables = LineExtractor.GroupPageLines(analysis, false);
                        PositionedText? vatAmountTable = vatTables.FirstOrDefault(table => System.Text.RegularExpressions.Regex.IsMatch(table.Text, StringTable.LookupString756(), System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                        // It needs a row matching the VAT amount pattern and no row anywhere
                        // matching the second pattern; the first matching row becomes the
                        // evidence.
                        if (vatAmountTable is not null
                            && !vatTables.Any(table => System.Text.RegularExpressions.Regex.IsMatch(table.Text, StringTable.LookupString757())))
                        {
                            int vatAmountPage = vatAmountTable.PageNumber;
                            double vatAmountTop = vatAmountTable.Top;
                            double vatAmountLeft = vatAmountTable.Left;
                            double vatAmountRight = vatAmountTable.Right;
                            // Single requires exactly one page with that number and throws
                            // otherwise; elements are then picked with the same row bounds test
                            // used for table facts.
                            LANLARIO.Domain.EvidenceReference[] evidence = analysis.Pages.Single(page => page.PageNumber == vatAmountPage).Elements
                                .Where(entry => System.Math.Abs(entry.Bounds.Top - vatAmountTop) < 0.008
                                    && entry.Bounds.Left >= vatAmountLeft - 0.001
                                    && entry.Bounds.Left + entry.Bounds.Width <= vatAmountRight + 0.001)
                                .Select(entry => new LANLARIO.Domain.EvidenceReference(
                                    vatAmountPage,
                                    entry.Bounds,
                                    entry.Text,
                                    entry.Source == LANLARIO.Contracts.TextElementSource.Native ? LANLARIO.Domain.EvidenceType.NativeText : LANLARIO.Domain.EvidenceType.OcrText))
                                .ToArray();
                            var zeroFact = new LANLARIO.Domain.DetectedField<decimal>(
                                0m,
                                0.8,
                                LANLARIO.Domain.FieldStatus.Inferred,
                                LANLARIO.Domain.DetectionMethod.TableMapping,
                                vatAmountTable.Text,
                                evidence,
                                false,
                                StringTable.GetText174());
                            // Only VatRate is set and VatCategory stays empty, so the grouping
                            // below skips these lines and adds no exemption for them.
                            currentLines = currentLines.Select(line => line with { VatRate = zeroFact }).ToArray();
                        }
                    }
                }
            }

            // It starts from the invoice's existing exemptions so they are kept, and any group
            // they already cover is not added twice.
            List<LANLARIO.Domain.TaxExemption> exemptions = value.TaxExemptions.ToList();
            // Lines are grouped by category and by the rate InvoiceTaxSummary.Rate gives. Lines
            // with no category are left out, and so are lines with no rate unless their category
            // equals StringSlot571.
            foreach (IGrouping<(string Category, decimal Rate), LANLARIO.Domain.InvoiceLine> group in currentLines
                .Where(x => x.VatCategory.HasValue && (x.VatRate.HasValue || x.VatCategory.Value == StringTable.StringSlot571()))
                .GroupBy(x => (x.VatCategory!.Value, LANLARIO.Application.InvoiceTaxSummary.Rate(x))))
            {
                if (exemptions.Any(e => e.Category == group.Key.Category && e.Rate == group.Key.Rate))
                {
                    continue;
                }

                // Only facts of the group's category that do not match this pattern can supply the
                // exemption text.
                var facts = exemptionFacts
                    .Where(f => f.Category == group.Key.Category
                        && !System.Text.RegularExpressions.Regex.IsMatch(
                            f.Text,
                            StringTable.LookupString759(),
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    .ToArray();
                // An exemption is added only when the remaining facts agree on one trimmed text,
                // compared ordinally. Repeated copies of that text are fine, but zero facts or two
                // different texts leave the group without one.
                if (facts.Select(f => f.Text.Trim()).Distinct(System.StringComparer.Ordinal).Count() != 1)
                {
                    continue;
                }

                var selectedFact = facts[0];
                LANLARIO.Domain.EvidenceReference[] evidence = selectedFact.Evidence;
                // The exemption stores the trimmed fact text as its first detected field and
                // records the second field as missing.
                exemptions.Add(new(
                    group.Key.Category,
                    group.Key.Rate,
                    new LANLARIO.Domain.DetectedField<string>(
                        selectedFact.Text.Trim(),
                        0.8,
                        LANLARIO.Domain.FieldStatus.Inferred,
                        LANLARIO.Domain.DetectionMethod.TextRule,
                        selectedFact.Text,
                        evidence,
                        false,
                        StringTable.StringSlot577()),
                    LANLARIO.Domain.Detected.Missing<string>(StringTable.StringSlot578())));
            }

            value = value with { Lines = currentLines, TaxExemptions = exemptions };
            // Taxes is computed from value after Lines is replaced, so the summary reflects the
            // inferred rates and categories.
            return value with { Taxes = LANLARIO.Application.InvoiceTaxSummary.Build(value) };
        }
    }

/*
 * Reads monetary amounts out of positioned document text and decides whether to trust them. One
 * path finds a value next to a given label, another confirms an amount by locating the single row
 * that carries it and gathering that row's elements as evidence, and a third fills in VAT on line
 * items only when the totals and one stated rate all agree. Each path falls back to a missing or
 * unchanged result rather than choosing between conflicting readings. Lambdas are cached as
 * delegates on first use, so repeated calls allocate nothing for them.
 */
using App.Strings;
using DateParsing;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LANLARIO.Extraction;

public sealed partial class RuleBasedInvoiceExtractor : IInvoiceExtractor
{
    private static readonly Regex ExcludedLinePattern = new(StringTable.GetText308(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex ContactFieldPattern = new(StringTable.GetText309(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly CultureInfo alternateCulture = CultureInfo.GetCultureInfo(StringTable.GetText310());

    /// <summary>
    /// The label is placed between two fixed pattern fragments. The amount is accepted only if
    /// every surviving candidate yields the same value: two lines reading 100.00 give a detection,
    /// while 100.00 and 120.00 give Missing. The first candidate then supplies the value (Item4)
    /// and source text (Item2) at confidence 0.84.
    /// </summary>
    private static DetectedField<decimal> ExtractLabeledAmount(string label, string fieldName, ref AmountFieldContext context)
    {
        LabelMatcher matcher = new LabelMatcher();
        matcher.Pattern = new Regex(StringTable.GetText311() + label + StringTable.GetText312(), RegexOptions.IgnoreCase);
        (PositionedText, string, bool, decimal)[] array = context.Items
            .Select(matcher.ProjectMatch)
            .Where(DelegateCache.MatchSucceeded ?? (DelegateCache.MatchSucceeded = DelegateCache.Instance.BuildLabelParts))
            .ToArray()
            .Select(DelegateCache.CandidateWithMatchedGroup ?? (DelegateCache.CandidateWithMatchedGroup = DelegateCache.Instance.CandidateTextFirst))
            .Select(DelegateCache.CandidateWithParsedAmount ?? (DelegateCache.CandidateWithParsedAmount = DelegateCache.Instance.BuildLabelParts))
            .ToArray();
        if (array.Length == 0 || array.Any(DelegateCache.AmountNotParsed ?? (DelegateCache.AmountNotParsed = DelegateCache.Instance.BuildLabelParts)) || array.Select(DelegateCache.ParsedAmountValue ?? (DelegateCache.ParsedAmountValue = DelegateCache.Instance.CandidateTextFirst)).Distinct().Count() != 1)
        {
            return Detected.Missing<decimal>(fieldName);
        }

        (PositionedText, string, bool, decimal) tuple = array[0];
        return CreateDetectedField<decimal>(context.Document, tuple.Item4, tuple.Item2, 0.84, fieldName);
    }

    private static DetectedField<decimal> LocateAmountEvidence(string pattern, DetectedField<decimal> field, string fieldName, ref ExtractionContext context)
    {
        AmountCandidateSearch search = new AmountCandidateSearch();
        search.Pattern = pattern;
        // A value the user has confirmed is returned untouched, so inference never overrides it.
        if (field.UserConfirmed)
        {
            return field;
        }

        (PositionedText, string, bool, decimal)[] candidates = context.Lines
            .Select(search.ToRowMatch)
            .Where(DelegateCache.AmountMatchFound ?? (DelegateCache.AmountMatchFound = DelegateCache.Instance.MatchSucceededAlt))
            .Select(DelegateCache.CandidateWithParsedAmountAlt ?? (DelegateCache.CandidateWithParsedAmountAlt = DelegateCache.Instance.CandidateWithParsedGroup))
            .Where(DelegateCache.ParsedAmountFlagged ?? (DelegateCache.ParsedAmountFlagged = DelegateCache.Instance.DateSourceText))
            .DistinctBy(DelegateCache.ParsedAmountOfCandidate ?? (DelegateCache.ParsedAmountOfCandidate = DelegateCache.Instance.MatchAmountNullable))
            .ToArray();
        // Several distinct amounts mean the row is ambiguous, so the field is reported as missing
        // instead of guessed.
        if (candidates.Length > 1)
        {
            return Detected.Missing<decimal>(fieldName);
        }

        // With no matching row, the field as already detected is kept.
        if (candidates.Length == 0)
        {
            return field;
        }

        // The single candidate becomes the anchor that the page and element selectors read.
        search.Anchor = candidates[0];
        TextElement[] rowElements = context.Analysis.Pages.Where(search.IsRowPage).SelectMany(search.SelectRowElements).ToArray();
        EvidenceReference[] rowEvidence = rowElements.Select(search.ToRowEvidence).ToArray();
        // Confidence is capped at 0.84 and lowered to the weakest row element: elements at 0.9 and
        // 0.7 give 0.7. An empty row keeps 0.84.
        return new DetectedField<decimal>(search.Anchor.Item4, Math.Min(0.84, rowElements.Select(DelegateCache.ElementSpacing ?? (DelegateCache.ElementSpacing = DelegateCache.Instance.ElementConfidenceValue)).DefaultIfEmpty(0.84).Min()), FieldStatus.Detected, DetectionMethod.Inference, search.Anchor.Item1.Text, rowEvidence, false, fieldName);
    }

    internal static string NormalizeText2(string s)
    {
        // Upper-casing happens before the replacement, so the pattern only needs to handle
        // upper-case input.
        return Regex.Replace(s.ToUpperInvariant(), StringTable.GetText313(), StringTable.GetText156());
    }

    internal static IReadOnlyList<InvoiceLine> ReconcileLineItems(DocumentAnalysis analysis, IReadOnlyList<InvoiceLine> lines, string text, string totalsText, DetectedField<decimal> netAmount, DetectedField<decimal> vatAmount, DetectedField<decimal> grossAmount)
    {
        ExtractionContext2 context = new ExtractionContext2();
        context.Analysis = analysis;
        // The lines are changed only if the totals are consistent. The line sum must be within
        // 0.02 of net, and net plus VAT within 0.02 of gross, so net 100, VAT 19 and gross 119.01
        // pass.
        if (lines.Count == 0 || !netAmount.HasValue || !vatAmount.HasValue || !grossAmount.HasValue || lines.Any(DelegateCache.LineIsCompleteAmount ?? (DelegateCache.LineIsCompleteAmount = DelegateCache.Instance.LacksNetAmount)) || Math.Abs(lines.Sum(DelegateCache.LineTotalAmount ?? (DelegateCache.LineTotalAmount = DelegateCache.Instance.NetAmountValue)) - netAmount.Value) > 0.02m || Math.Abs(netAmount.Value + vatAmount.Value - grossAmount.Value) > 0.02m || Regex.IsMatch(totalsText, StringTable.GetText306(), RegexOptions.IgnoreCase))
        {
            return lines;
        }

        Regex regex = new Regex(StringTable.GetText307(), RegexOptions.IgnoreCase);
        // The two texts are joined with a separator so a match cannot run across their boundary,
        // and duplicate rates collapse to one.
        context.DefaultVatRates = regex.Matches(text + StringTable.GetText134() + totalsText)
            .Select(DelegateCache.MatchTextRaw ?? (DelegateCache.MatchTextRaw = DelegateCache.Instance.MatchedAmountGroup))
            .Where(DelegateCache.TextIsSummaryLabel ?? (DelegateCache.TextIsSummaryLabel = DelegateCache.Instance.CanParseDecimal))
            .Select(DelegateCache.TextAsDecimal ?? (DelegateCache.TextAsDecimal = DelegateCache.Instance.ParseDecimal))
            .Distinct()
            .ToArray();
        // Exactly one positive rate is needed, and it must reproduce the VAT. Net 100.00 at rate
        // 19 rounds to 19.00, which must lie within 0.02 of the stated VAT.
        if (context.DefaultVatRates.Length != 1 || context.DefaultVatRates[0] <= 0m || Math.Abs(decimal.Round(netAmount.Value * context.DefaultVatRates[0] / 100m, 2, MidpointRounding.AwayFromZero) - vatAmount.Value) > 0.02m || lines.Any(context.NeedsVatDefaults))
        {
            return lines;
        }

        // The matches are run again, and First cannot fail here because one rate already passed
        // the checks above.
        context.PageSourceTag = regex.Matches(text + StringTable.GetText134() + totalsText).First().Value;
        // A new array is built, and the input list is left unmodified.
        return lines.Select(context.ApplyVatDefaults).ToArray();
    }

    private sealed record EvidenceCandidate(EvidenceReference Evidence, TextElementSource Source, double Score);

    private sealed record CandidateRow(string Name, string Text, string Pattern, string Source, string Label);

    /// <summary>
    /// Passed by ref, so the extractor works on the caller's instance rather than a copy.
    /// </summary>
    private struct AmountFieldContext
    {
        public DocumentAnalysis Document;
        public IReadOnlyList<PositionedText> Items;
    }

    private struct ExtractionContext
    {
        public DocumentAnalysis Analysis;
        public IReadOnlyList<PositionedText> Lines;
    }
}

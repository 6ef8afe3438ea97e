/*
 * Fills in missing invoice header and reference fields by matching regular expressions from
 * StringTable against the text elements of an analyzed document. ExtractInvoice flattens all pages
 * into one ordered list, then runs five passes in a fixed order: type, note, contract, preceding
 * invoices, invoice number. Each pass is gated on a user-confirmed flag. Later passes read values
 * that earlier passes wrote: the note fallback checks the type just detected, and the invoice
 * number check compares against the preceding invoices just collected. Evidence and Field wrap a
 * matched element as a rule-based detection with a fixed confidence of 0.85.
 */
using System.Text.RegularExpressions;
using App.Strings;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace DateParsing;

internal static class InvoiceFieldExtractor
{
    /// <summary>
    /// Returns the input instance when no pass changes anything; otherwise it returns a copy
    /// carrying the updated header and references.
    /// </summary>
    internal static Invoice ExtractInvoice(DocumentAnalysis analysis, Invoice invoice)
    {
        // Keeps document order, with pages first and elements in page order within each page, so
        // every "first match" choice below picks the earliest element in the document.
        var textElements = analysis.Pages
            .SelectMany(page => page.Elements.Select(element => (page.PageNumber, Element: element)))
            .ToArray();
        var header = invoice.Header;

        // Runs only when no type is present and the user has not confirmed one, so an existing
        // value is never overwritten.
        if (!header.DetectedType.HasValue && !header.DetectedType.UserConfirmed)
        {
            var candidates = new[]
            {
                (InvoiceType.ReverseCharge, StringTable.StringSlot380()),
                (InvoiceType.Credit, StringTable.StringSlot381()),
                (InvoiceType.ReverseChargeCredit, StringTable.StringSlot382()),
                (InvoiceType.CreditReverseCharge, StringTable.StringSlot383()),
                (InvoiceType.Standard, StringTable.StringSlot384()),
                (InvoiceType.Immediate, StringTable.StringSlot385()),
                (InvoiceType.Other, StringTable.StringSlot386())
            };

            // Considers only page-1 elements with Bounds.Top under 0.65. One element can match
            // several candidate patterns and then yields one entry per matching type.
            var matches = textElements
                .Where(item => item.PageNumber == 1 && item.Element.Bounds.Top < 0.65)
                .SelectMany(item => candidates
                    .Where(candidate => Regex.IsMatch(item.Element.Text, candidate.Item2, RegexOptions.IgnoreCase | RegexOptions.Multiline))
                    .Select(candidate => (Type: candidate.Item1, item.PageNumber, item.Element)))
                .ToArray();
            // Other is excluded here so that it can act as the fallback result.
            var detectedTypes = matches.Select(candidate => candidate.Type).Where(type => type != InvoiceType.Other).Distinct().ToArray();
            if (matches.Length > 0)
            {
                // A type is chosen only when exactly one distinct non-Other type matched. For
                // example, matches for Credit and Standard give two distinct types, which resolves
                // to Other, as does a set of matches that were all Other.
                var detectedType = detectedTypes.Length == 1 ? detectedTypes[0] : InvoiceType.Other;
                // If Other was chosen but no Other pattern matched, FirstOrDefault returns the
                // default tuple with a null Element. The code then falls back to the earliest
                // match so that the evidence always points at a real element.
                var selected = matches.FirstOrDefault(candidate => candidate.Type == detectedType);
                if (selected.Element is null)
                {
                    selected = matches[0];
                }
                // Sets both Type and DetectedType, so the note pass below sees the new type.
                header = header with
                {
                    Type = detectedType,
                    DetectedType = new DetectedField<InvoiceType>(
                        detectedType,
                        0.85,
                        FieldStatus.Detected,
                        DetectionMethod.RuleBased,
                        selected.Element.Text,
                        Evidence(selected.PageNumber, selected.Element),
                        false,
                        StringTable.StringSlot387())
                };
            }
        }

        // Searches elements on every page. A note is accepted only when every match yields the
        // same trimmed group value. When there are no matches or the values conflict, the fallback
        // applies only to a ReverseChargeCredit header and stores the trimmed text of the whole
        // first matching element.
        if (!header.Note.HasValue && !header.Note.UserConfirmed)
        {
            var noteMatches = textElements
                .Select(item => (item.PageNumber, item.Element, Match: Regex.Match(item.Element.Text, StringTable.StringSlot710(), RegexOptions.IgnoreCase)))
                .Where(item => item.Match.Success)
                .ToArray();

            if (noteMatches.Select(match => match.Match.Groups[StringTable.StringSlot388()].Value.Trim()).Distinct().Count() == 1)
            {
                var selected = noteMatches[0];
                header = header with
                {
                    Note = Field(selected.Match.Groups[StringTable.StringSlot388()].Value.Trim(), selected.PageNumber, selected.Element, StringTable.StringSlot389())
                };
            }
            else if (header.Type == InvoiceType.ReverseChargeCredit && textElements.FirstOrDefault(item => Regex.IsMatch(item.Element.Text, StringTable.StringSlot711(), RegexOptions.IgnoreCase)) is { Element: not null } noteElement)
            {
                header = header with
                {
                    Note = Field(noteElement.Element.Text.Trim(), noteElement.PageNumber, noteElement.Element, StringTable.StringSlot389())
                };
            }
        }

        var references = invoice.References;
        // Uses the same single-distinct-value rule as the note pass, but the group value is stored
        // untrimmed. No fallback is used when values conflict.
        if (!references.Contract.HasValue && !references.Contract.UserConfirmed)
        {
            var contractMatches = textElements
                .Select(item => (item.PageNumber, item.Element, Match: Regex.Match(item.Element.Text, StringTable.StringSlot712(), RegexOptions.IgnoreCase)))
                .Where(item => item.Match.Success)
                .ToArray();
            if (contractMatches.Select(match => match.Match.Groups[StringTable.StringSlot390()].Value).Distinct().Count() == 1)
            {
                var selected = contractMatches[0];
                references = references with
                {
                    Contract = Field(selected.Match.Groups[StringTable.StringSlot390()].Value, selected.PageNumber, selected.Element, StringTable.GetText244())
                };
            }
        }

        // Runs only while no preceding invoices exist and PreviousInvoice is not user-confirmed.
        // It collects every reference found in every element.
        if (references.PrecedingInvoices.Count == 0 && !references.PreviousInvoice.UserConfirmed)
        {
            var precedingInvoiceReferences = new List<PrecedingInvoiceReference>();
            foreach (var item in textElements)
            {
                var matches = Regex.Matches(item.Element.Text, StringTable.StringSlot391(), RegexOptions.IgnoreCase);
                for (var index = 0; index < matches.Count; index++)
                {
                    var match = matches[index];
                    // The search for a date is limited to the text between the end of this match
                    // and the start of the next match in the same element. As a result, a date is
                    // tied only to the reference it directly follows.
                    var end = index + 1 < matches.Count ? matches[index + 1].Index : item.Element.Text.Length;
                    var context = item.Element.Text[(match.Index + match.Length)..end];
                    var dateMatch = Regex.Match(context, StringTable.StringSlot392(), RegexOptions.IgnoreCase);
                    // The date stays Missing when the context holds no date, and it becomes
                    // Invalid, keeping the raw text, when none of the three exact formats parse
                    // it.
                    DetectedField<DateOnly> date = Detected.Missing<DateOnly>(StringTable.StringSlot393());
                    if (dateMatch.Success)
                    {
                        var raw = dateMatch.Groups[StringTable.StringSlot394()].Value;
                        date = DateOnly.TryParseExact(raw, [StringTable.GetText212(), StringTable.GetText211(), StringTable.GetText215()], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed)
                            ? new DetectedField<DateOnly>(parsed, 0.85, FieldStatus.Detected, DetectionMethod.RuleBased, item.Element.Text, Evidence(item.PageNumber, item.Element), false, StringTable.StringSlot393())
                            : Detected.Invalid<DateOnly>(raw, DetectionMethod.RuleBased, StringTable.StringSlot393());
                    }

                    var number = match.Groups[StringTable.StringSlot390()].Value;
                    // Skips a duplicate only when both the number and the date match, with two
                    // missing dates counting as equal. The same number with two different dates
                    // gives two entries.
                    if (precedingInvoiceReferences.Any(reference => reference.Number.Value == number && reference.IssueDate.HasValue == date.HasValue && (!date.HasValue || reference.IssueDate.Value == date.Value)) == false)
                    {
                        precedingInvoiceReferences.Add(new PrecedingInvoiceReference(
                            Field(number, item.PageNumber, item.Element, StringTable.StringSlot395()),
                            date));
                    }
                }
            }

            // The list is assigned only when something was found, so the existing empty collection
            // is kept otherwise.
            if (precedingInvoiceReferences.Count > 0)
            {
                references = references with { PrecedingInvoices = precedingInvoiceReferences };
            }
        }

        // The group value must contain a digit. An existing number is replaced only when it equals
        // the number of a preceding invoice reference, which relies on the preceding pass having
        // already run.
        if (!header.InvoiceNumber.UserConfirmed)
        {
            var invoiceNumberMatches = textElements
                .Where(item => item.PageNumber == 1 && item.Element.Bounds.Top < 0.65)
                .Select(item => (item.PageNumber, item.Element, Match: Regex.Match(item.Element.Text, StringTable.StringSlot713(), RegexOptions.IgnoreCase | RegexOptions.Multiline)))
                .Where(item => item.Match.Success && item.Match.Groups[StringTable.StringSlot390()].Value.Any(char.IsDigit))
                .ToArray();
            if (invoiceNumberMatches.Select(match => match.Match.Groups[StringTable.StringSlot390()].Value).Distinct().Count() == 1
                && (header.InvoiceNumber.HasValue is false || references.PrecedingInvoices.Any(reference => reference.Number.HasValue && reference.Number.Value == header.InvoiceNumber.Value)))
            {
                var selected = invoiceNumberMatches[0];
                header = header with
                {
                    InvoiceNumber = Field(selected.Match.Groups[StringTable.StringSlot390()].Value, selected.PageNumber, selected.Element, StringTable.GetText249())
                };
            }
        }

        // Uses record value equality to detect changes; untouched passes leave header and
        // references equal to the originals.
        return Equals(header, invoice.Header) && Equals(references, invoice.References)
            ? invoice
            : invoice with
            {
                Header = header,
                References = references
            };
    }

    /// <summary>
    /// Produces a single evidence entry, marked OcrText when the element came from OCR and
    /// NativeText for any other source.
    /// </summary>
    private static EvidenceReference[] Evidence(int pageNumber, TextElement element) =>
        [
            new EvidenceReference(
                pageNumber,
                element.Bounds,
                element.Text,
                element.Source == TextElementSource.Ocr
                    ? EvidenceType.OcrText
                    : EvidenceType.NativeText)
        ];

    /// <summary>
    /// Records the whole element text as the raw source, even when the value is only a captured
    /// group, and always sets the user-confirmed flag to false.
    /// </summary>
    private static DetectedField<string> Field(string value, int pageNumber, TextElement element, string label) =>
        new(
            value,
            0.85,
            FieldStatus.Detected,
            DetectionMethod.RuleBased,
            element.Text,
            Evidence(pageNumber, element),
            false,
            label);
}

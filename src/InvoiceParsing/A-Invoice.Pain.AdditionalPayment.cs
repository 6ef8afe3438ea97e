/*
 * Fills gaps in an invoice's payment data by regex-scanning the analysed document's text, leaving
 * values that are already present or user-confirmed as they are. DetectPayment flattens all pages
 * once and shares that array with every lookup. FindPatternCandidates proposes payment means
 * codes, and Fill finds the mandate reference, creditor identifier and debtor IBAN, falling back
 * to grouped lines when no single element matches. Every result carries confidence 0.8 and
 * evidence pointing at its source text, and matches that disagree give a fixed placeholder marked
 * RequiresReview.
 */
using Domain = LANLARIO.Domain;
using Contracts = LANLARIO.Contracts;
using System.Text.RegularExpressions;
using App.Strings;

namespace InvoiceParsing;

internal static class PaymentDetector
{
    internal static Domain.Invoice DetectPayment(Contracts.DocumentAnalysis document, Domain.Invoice invoice)
    {
        // Pairs each element with its page number so evidence can cite the page.
        var allElements = document.Pages.SelectMany(page => page.Elements.Select(element => (PageNumber: page.PageNumber, Element: element))).ToArray();
        var payment = invoice.Payment;
        if (!payment.MeansCode.HasValue && !payment.MeansCode.UserConfirmed)
        {
            var candidates = allElements.SelectMany(element => FindPatternCandidates(element)).ToArray();
            if (candidates.Length != 0)
            {
                // The first candidate supplies the evidence, and the distinct codes decide the
                // status: codes [A, A] give A with Detected, while [A, B] give the placeholder
                // with RequiresReview.
                var candidate = candidates[0];
                var codes = candidates.Select(item => item.Code).Distinct().ToArray();
                payment = payment with
                {
                    MeansCode = Field(
                        codes.Length == 1 ? codes[0] : StringTable.StringSlot490(),
                        candidate.PageNumber,
                        candidate.Element,
                        StringTable.StringSlot491(),
                        codes.Length == 1 ? Domain.FieldStatus.Detected : Domain.FieldStatus.RequiresReview)
                };
            }
        }

        payment = payment
            with
            {
                // Fill returns a field unchanged when it has a value or is user-confirmed.
                MandateReference = Fill(payment.MandateReference, StringTable.StringSlot492(), StringTable.StringSlot493(), document, allElements),
                CreditorIdentifier = Fill(payment.CreditorIdentifier, StringTable.StringSlot494(), StringTable.StringSlot495(), document, allElements),
                DebtorIban = Fill(payment.DebtorIban, StringTable.StringSlot496(), StringTable.StringSlot497(), document, allElements)
            };

        // This runs after the Fill calls so that a newly found DebtorIban also counts. An
        // unconfirmed Iban equal to it after Canonicalize is cleared to Missing with a reason
        // text.
        if (payment.DebtorIban.HasValue && payment.Iban.HasValue && !payment.Iban.UserConfirmed && Canonicalize(payment.DebtorIban.Value) == Canonicalize(payment.Iban.Value))
        {
            payment = payment with { Iban = Domain.Detected.Missing<string>(StringTable.GetText237()) };
        }

        // When nothing changed, the caller gets back the same invoice instance rather than an
        // equal copy.
        return payment == invoice.Payment ? invoice : invoice with { Payment = payment };
    }

    private static string Canonicalize(string value)
    {
        // Values that differ only in case or in the removed text compare equal.
        return value.Replace(StringTable.GetText115(), string.Empty, StringComparison.Ordinal).ToUpperInvariant();
    }

    private static IEnumerable<(string Code, int PageNumber, Contracts.TextElement Element)> FindPatternCandidates(
        (int PageNumber, Contracts.TextElement Element) source)
    {
        var text = source.Element.Text;
        // A match on this pattern rules out the whole element, whatever else it contains.
        if (Regex.IsMatch(text, StringTable.StringSlot717(), RegexOptions.IgnoreCase))
        {
            return [];
        }

        var codes = new List<string>();
        // The first two checks exclude each other, and the first one wins. The three checks after
        // them are independent, so one element can yield up to four codes.
        if (Regex.IsMatch(text, StringTable.StringSlot718(), RegexOptions.IgnoreCase))
        {
            codes.Add(StringTable.StringSlot719());
        }
        else if (Regex.IsMatch(text, StringTable.StringSlot720(), RegexOptions.IgnoreCase))
        {
            codes.Add(StringTable.StringSlot721());
        }

        if (Regex.IsMatch(text, StringTable.StringSlot722(), RegexOptions.IgnoreCase))
        {
            codes.Add(StringTable.StringSlot723());
        }

        if (Regex.IsMatch(text, StringTable.StringSlot724(), RegexOptions.IgnoreCase))
        {
            codes.Add(StringTable.StringSlot725());
        }

        if (Regex.IsMatch(text, StringTable.StringSlot726(), RegexOptions.IgnoreCase))
        {
            codes.Add(StringTable.StringSlot727());
        }

        return codes.Select(code => (code, source.PageNumber, source.Element)).ToArray();
    }

    private static Domain.DetectedField<string> Fill(
        Domain.DetectedField<string> field,
        string pattern,
        string group,
        Contracts.DocumentAnalysis document,
        (int PageNumber, Contracts.TextElement Element)[] allElements)
    {
        if (field.HasValue || field.UserConfirmed)
        {
            return field;
        }

        var lines = allElements.Select(item => (pageNumber: item.PageNumber, element: item.Element, match: Regex.Match(item.Element.Text, pattern, RegexOptions.IgnoreCase)))

            .Where(match => match.match.Success)

            .ToArray();

        if (lines.Length == 0)
        {
            // This fallback runs only when no single element matches. It tries the pattern against
            // lines that LineExtractor rebuilds over the whole document.
            var visualMatches = LineExtractor.GroupPageLines(document, false).Select(line => (Element: line, Match: Regex.Match(line.Text, pattern, RegexOptions.IgnoreCase)))

                .Where(match => match.Match.Success)

                .ToArray();
            if (visualMatches.Length == 0)
            {
                return field;
            }

            // The mandate reference keeps its captured text, only trimmed. Other groups are
            // canonicalized before Distinct, so variants count once.
            var visualValues = visualMatches.Select(match => group == StringTable.StringSlot493()
                    ? match.Match.Groups[StringTable.GetText17()].Value.Trim()
                    : PaymentDetector.Canonicalize(match.Match.Groups[StringTable.GetText17()].Value)
            ).Distinct().ToArray();

            if (visualValues.Length == 0)
            {
                return field;
            }

            // Evidence comes from elements on the line's page whose top lies within 0.008 of the
            // line's top and whose horizontal extent fits inside the line, with 0.001 slack. For a
            // line at Top 0.500, Left 0.10 and Right 0.60, an element at Top 0.505 with Left 0.12
            // and Width 0.30 is kept, but one at Top 0.509 is not.
            var visual = visualMatches[0].Element;
            var visualEvidence = document.Pages.Where(page => page.PageNumber == visual.PageNumber)

                .SelectMany(page => page.Elements.Where(item => Math.Abs(item.Bounds.Top - visual.Top) < 0.008 && item.Bounds.Left >= visual.Left - 0.001 && item.Bounds.Left + item.Bounds.Width <= visual.Right + 0.001)

                .Select(textElement => new Domain.EvidenceReference(page.PageNumber, textElement.Bounds, textElement.Text, textElement.Source == Contracts.TextElementSource.Ocr ? Domain.EvidenceType.RasterOcr : Domain.EvidenceType.Text)))

                .ToArray();

            return new Domain.DetectedField<string>(
                visualValues.Length == 1 ? visualValues[0] : StringTable.StringSlot490(),
                0.8,
                visualValues.Length == 1 ? Domain.FieldStatus.Detected : Domain.FieldStatus.RequiresReview,
                Domain.DetectionMethod.Regex,
                visual.Text,
                visualEvidence,
                false,
                group);
        }

        // In the element path, mandate values are not trimmed.
        var values = lines.Select(match => group == StringTable.StringSlot493()
                ? match.match.Groups[StringTable.GetText17()].Value
                : PaymentDetector.Canonicalize(match.match.Groups[StringTable.GetText17()].Value))

            .Distinct()
            .ToArray();
        var source = lines[0];

        return Field(
            values.Length == 1 ? values[0] : StringTable.StringSlot490(),
            source.pageNumber,
            source.element,
            group,
            values.Length == 1 ? Domain.FieldStatus.Detected : Domain.FieldStatus.RequiresReview);
    }

    /// <summary>
    /// The method argument becomes the field's last value: the group from Fill, or a fixed text
    /// from DetectPayment.
    /// </summary>
    private static Domain.DetectedField<string> Field(
        string value,
        int pageNumber,
        Contracts.TextElement source,
        string method,
        Domain.FieldStatus status)
    {
        return new Domain.DetectedField<string>(
            value,
            0.8,
            status,
            Domain.DetectionMethod.Regex,
            source.Text,
            [
                new Domain.EvidenceReference(
                    pageNumber,
                    source.Bounds,
                    source.Text,
                    source.Source == Contracts.TextElementSource.Ocr
                        ? Domain.EvidenceType.RasterOcr
                        : Domain.EvidenceType.Text)
            ],
            false,
            method);
    }

}

/*
 * Turns one analysed document and a starting invoice into an enriched invoice by chaining four
 * steps: delivery-date resolution, field extraction, payment detection, then final enrichment.
 */
using InvoiceParsing;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.Extraction;

namespace DateParsing;

internal static class InvoicePipeline
{
    internal static Invoice Enrich(DocumentAnalysis document, Invoice current) =>
        InvoiceEnricher.Enrich(document, PaymentDetector.DetectPayment(document, InvoiceFieldExtractor.ExtractInvoice(document, RuleBasedInvoiceExtractor.ResolveDeliveryDate(document, current))));
}

internal sealed record PositionedText(int PageNumber, double Left, double Top, double Right, string Text);

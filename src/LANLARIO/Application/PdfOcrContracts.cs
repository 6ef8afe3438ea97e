/*
 * Contracts for the OCR and extraction stages: whole-document OCR from raw PDF bytes plus a
 * baseline analysis, per-page OCR on rendered page bytes, and extraction of an Invoice from a
 * DocumentAnalysis.
 */
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public interface IDocumentOcrEngine
{
    Task<DocumentAnalysis> RecognizeAsync(
        ReadOnlyMemory<byte> pdfBytes,
        DocumentAnalysis baseline,
        CancellationToken cancellationToken = default);
}

public interface IOcrEngine
{
    Task<DocumentPage> RecognizeAsync(
        int pageNumber,
        ReadOnlyMemory<byte> renderedPage,
        CancellationToken cancellationToken = default);
}

public interface IInvoiceExtractor
{
    Task<Invoice> ExtractAsync(
        DocumentAnalysis document,
        CancellationToken cancellationToken = default);
}

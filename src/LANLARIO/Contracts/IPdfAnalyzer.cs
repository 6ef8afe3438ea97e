/*
 * Asynchronous contract that turns a PDF stream into a document analysis.
 */
namespace LANLARIO.Contracts;

public interface IPdfAnalyzer
{
    Task<DocumentAnalysis> AnalyzeAsync(
        Stream pdfStream,
        CancellationToken cancellationToken = default);
}

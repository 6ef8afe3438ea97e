/*
 * Defines an async contract that maps an analyzed document to a mapping response.
 */
using LANLARIO.Contracts;

namespace LANLARIO.Extraction;

public interface IInvoiceMappingWorker
{
    Task<MappingResponse> MapAsync(DocumentAnalysis document, CancellationToken cancellationToken = default);
}

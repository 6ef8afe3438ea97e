using LANLARIO.Extraction;

namespace InvoiceParsing;

/// <summary>
/// The request sent to the mapping worker: the document's numbered text lines from
/// SemanticSourceBuilder.
/// </summary>
internal sealed record AnalysisEnvelope(IReadOnlyList<SemanticSource> Sources);

namespace LANLARIO.Domain;

/// <summary>
/// Describes where a value came from in the source document.
/// </summary>
public sealed record EvidenceReference(
    int PageNumber,
    NormalizedBoundingBox Bounds,
    string Text,
    EvidenceType Type);

/*
 * A record that ties one text item's page, index, text, bounds, confidence and source together.
 */
namespace LANLARIO.Extraction;

using LANLARIO.Contracts;
using LANLARIO.Domain;

public sealed record MappingSource(
    int Page,
    int Index,
    string Text,
    NormalizedBoundingBox Bounds,
    double Confidence,
    TextElementSource Source);

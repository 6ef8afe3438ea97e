namespace LANLARIO.Extraction;

/// <summary>
/// A mapping worker's answer: mapped values by key, the sources each value points at, and the
/// issues the worker raised.
/// </summary>
public sealed record MappingResponse(
    bool Ok,
    string? Version,
    IReadOnlyDictionary<string, string?> Fields,
    IReadOnlyDictionary<string, IReadOnlyList<MappingSource>> Sources,
    IReadOnlyList<MappingIssue> Issues);

/// <summary>
/// One issue the mapping worker raised; LineIndex is the zero-based row it concerns, if any.
/// </summary>
public sealed record MappingIssue(string Kind, string? Component, int? LineIndex);

using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Ontwikkelaar: bewaart de factuur na toepassing van een atypisch profiel zonder vertrouwen op een bekend factuurbestand te impliceren.
/// </summary>
public sealed record ProfileApplication(
    Invoice Invoice,
    Guid? ProfileId,
    IReadOnlyList<string> AppliedFields,
    IReadOnlyList<string> SuspendedFields,
    string Message)
{
    /// <summary>
    /// This is set only through init, outside the constructor. If left unset, it is an empty list
    /// rather than null.
    /// </summary>
    public IReadOnlyList<string> ConflictingFields { get; init; } = Array.Empty<string>();
}

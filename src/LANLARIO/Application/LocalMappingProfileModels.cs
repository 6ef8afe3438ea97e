namespace LANLARIO.Application;

/// <summary>
/// Ontwikkelaar: koppelt een naam-ankerinstantie en waarde-offset aan één velddefinitie.
/// </summary>
public sealed record MappingProfileRule(
    string FieldPath,
    ProfilePageRole PageRole,
    int PageNumber,
    LANLARIO.Domain.NormalizedBoundingBox Bounds,
    int AnchorIndex,
    ProfileValuePart Part,
    string Prefix,
    string Suffix);

/// <summary>
/// Ontwikkelaar: beschrijft atypische machine-read-lokale mapping samen met versie, toepassingsgrens en herstelbaar veilig gebruik.
/// </summary>
public sealed record LocalMappingProfile(
    Guid Id,
    string Name,
    int Version,
    bool Enabled,
    bool Verified,
    string TrainingDocumentHash,
    string TrainingIdentityHash,
    string SafetyContext,
    IReadOnlyList<ProfileAnchor> Anchors,
    IReadOnlyList<MappingProfileRule> Rules)
{
    /// <summary>
    /// Enabled is checked before Verified, so a disabled profile shows "disabled" whatever its
    /// verification. Enabled and verified, "Invoices" at version 3 shows as "Invoices - v3 -
    /// verified".
    /// </summary>
    public override string ToString()
        => $"{Name} - v{Version} - {(Enabled ? Verified ? "verified" : "unverified" : "disabled")}";
}

namespace LANLARIO.Domain;

/// <summary>
/// Seller or buyer information.
/// </summary>
public sealed record Party(
    DetectedField<string> Name,
    PostalAddress Address,
    DetectedField<string> VatId,
    DetectedField<string> TaxNumber,
    DetectedField<string> ElectronicAddress,
    DetectedField<string> ContactName,
    DetectedField<string> Email,
    DetectedField<string> Phone)
{
    /// <summary>
    /// Identifier of this party.
    /// </summary>
    public DetectedField<string> Identifier { get; init; } =
        Detected.Missing<string>(Warnings.PartyIdentifierMissing);

    /// <summary>
    /// Legal registration identifier of this party.
    /// </summary>
    public DetectedField<string> LegalRegistrationIdentifier { get; init; } =
        Detected.Missing<string>(Warnings.PartyLegalRegistrationMissing);

    /// <summary>
    /// Scheme of the electronic address, e.g. "GLN" or "EM".
    /// </summary>
    public DetectedField<string?> ElectronicAddressScheme { get; init; } =
        Detected.Missing<string?>(null);
}

namespace LANLARIO.Domain;

/// <summary>
/// A PostalAddress is not a primitive value. It is a domain fragment and it can contain
/// multiple internal fields, each detected independently.
/// </summary>
public sealed record PostalAddress(
    DetectedField<string> Street,
    DetectedField<string> PostalCode,
    DetectedField<string> City,
    DetectedField<string> CountryCode)
{
    /// <summary>
    /// Defaults to Missing, so omitting it yields no value rather than false.
    /// </summary>
    public DetectedField<bool> LargeCustomerAddress { get; init; } =
        Detected.Missing<bool>();
}

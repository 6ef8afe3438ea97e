namespace App.Serialization;

/// <summary>
/// Represents a postal address together with its contact details.
/// This record is immutable and uses value-based equality.
/// </summary>
/// <param name="Name">The name the address belongs to.</param>
/// <param name="Street">The street address.</param>
/// <param name="PostalCode">The postal code.</param>
/// <param name="City">The city.</param>
/// <param name="CountryCode">The country code.</param>
/// <param name="Region">The region.</param>
/// <param name="Phone">The phone number.</param>
/// <param name="Mobile">The mobile number.</param>
/// <param name="Fax">The fax number.</param>
/// <param name="Email">The e-mail address.</param>
/// <param name="Website">The website.</param>
/// <param name="Company">The company.</param>
/// <param name="VatNumber">The VAT number.</param>
/// <param name="Note">A free-text note.</param>
internal sealed record Address(
    string Name,
    string? Street,
    string? PostalCode,
    string? City,
    string? CountryCode,
    string? Region,
    string? Phone,
    string? Mobile,
    string? Fax,
    string? Email,
    string? Website,
    string? Company,
    string? VatNumber,
    string? Note
)
{
    /// <summary>
    /// Whether this is the default address.
    /// </summary>
    public bool IsDefault { get; init; }
}

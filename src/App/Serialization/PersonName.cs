namespace App.Serialization;

/// <summary>
/// Represents the parts of a person's name.
/// This record is immutable and uses value-based equality.
/// </summary>
/// <param name="GivenName">The given name.</param>
/// <param name="MiddleName">The middle name.</param>
/// <param name="FamilyName">The family name.</param>
/// <param name="Title">The title.</param>
/// <param name="Suffix">The suffix.</param>
/// <param name="Nickname">The nickname.</param>
/// <param name="Initials">The initials.</param>
internal sealed record PersonName(
    string? GivenName,
    string? MiddleName,
    string? FamilyName,
    string? Title,
    string? Suffix,
    string? Nickname,
    string? Initials
);

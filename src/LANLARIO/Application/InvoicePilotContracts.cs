/*
 * Enumerations for profile page roles, which part of a value to take, and issue severity.
 */
namespace LANLARIO.Application;

public enum ProfilePageRole
{
    First,
    Last,
    Number
}

public enum ProfileValuePart
{
    Whole,
    FirstDate,
    LastDate,
    FirstNumber,
    LastNumber,
    PostalCode,
    CityAfterPostalCode,
    Selection,
    SingleNumber
}

/// <summary>
/// Underlying values rise with severity (Information 0, Error 2), so numeric comparisons order
/// them.
/// </summary>
public enum ValidationSeverity
{
    Information,
    Warning,
    Error
}

/*
 * Models technical validation results as a list of coded issues with severity and optional field.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed record ValidationIssue(string Code, string Message, ValidationSeverity Severity, string? Field = null);

/// <summary>
/// IsValid is supplied by the caller rather than derived from Issues.
/// </summary>
public sealed record TechnicalValidationResult(bool IsValid, IReadOnlyList<ValidationIssue> Issues);

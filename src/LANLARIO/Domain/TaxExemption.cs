namespace LANLARIO.Domain;

/// <summary>
/// Document-level tax exemption.
/// </summary>
public sealed record TaxExemption(
    string Category,
    decimal Rate,
    DetectedField<string>? Reason,
    DetectedField<string>? ReasonCode);

namespace LANLARIO.Application;

/// <summary>
/// A user edit of one invoice adjustment.
/// </summary>
public sealed record AdjustmentEdit(
    bool IsCharge,
    decimal? Amount,
    string? Reason,
    string? ReasonCode,
    string? VatCategory,
    decimal? VatRate,
    decimal? BaseAmount = null,
    decimal? Percentage = null);

/*
 * Holds one VAT line of a receipt's allocations, with every amount, rate and code kept as a
 * string.
 */
namespace LANLARIO.Domain;

public sealed record PaymentStatementAllocation(string Id, string VatCategory, string VatRate, string NetAmount, string TaxAmount, string GrossAmount, string? ExemptionReason, string? ExemptionReasonCode);

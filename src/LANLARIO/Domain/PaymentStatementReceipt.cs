using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LANLARIO.Domain;

/// <summary>
/// Represents a receipt within a payment statement.
/// </summary>
public sealed record PaymentStatementReceipt(string Id, string InvoiceNumber, string InvoiceDate, string PaymentDate, string ReceiptReference, IReadOnlyList<PaymentStatementAllocation> Allocations)
{
    /// <summary>
    /// Omitted from serialized JSON while null; settable only by initializer, not the constructor.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? PaymentMonth { get; init; }
}

/*
 * Immutable records that carry edited values for a received payment and its list of VAT
 * allocations; their amounts, dates and received flag are nullable.
 */
using System;
using System.Collections.Generic;
using LANLARIO.Contracts;

namespace LANLARIO.Application;

public sealed record ReceivedPaymentAllocationEdit(string Id, string VatCategory, decimal? VatRate, decimal? NetAmount, decimal? TaxAmount, decimal? GrossAmount, string ExemptionReason = "", string ExemptionReasonCode = "");

public sealed record ReceivedPaymentEdit(string Id, bool? Received, string InvoiceNumber, DateOnly? InvoiceDate, DateOnly? PaymentDate, string ReceiptReference, IReadOnlyList<ReceivedPaymentAllocationEdit> Allocations)
{
    /// <summary>
    /// Not a constructor parameter, so it is set only through an object initializer.
    /// </summary>
    public string PaymentMonth { get; init; }
}

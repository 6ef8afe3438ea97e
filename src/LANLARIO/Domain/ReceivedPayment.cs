using System;
using System.Collections.Generic;

namespace LANLARIO.Domain;

/// <summary>
/// Represents the economic confirmation that a previously issued invoice has been paid.
/// 
/// This entity supports matching and reconciliation workflows within the domain.
/// 
/// Business semantics:
/// - InvoiceNumber:
///     Optional invoice identifier.
///     May be absent when a payment confirmation is collected up front and a matching invoice
///     will be received later (linked later by the user).
/// 
/// - PaymentDate:
///     Optional because some payment confirmations do not disclose when the payment was made.
/// 
/// - PaymentMonth:
///     The month bucket the payment falls into. Starts out missing and is set separately
///     from the constructor.
/// 
/// - Allocations:
///     A single logical payment may cover several VAT lines, each described by a
///     <see cref="ReceivedPaymentAllocation"/>.
/// </summary>
/// <param name="Id">Unique identifier of the payment entry.</param>
/// <param name="Received">Detected confirmation that the payment was received.</param>
/// <param name="InvoiceNumber">Detected identifier of the paid invoice, when disclosed on the receipt.</param>
/// <param name="InvoiceDate">Invoice issue date disclosed on the receipt, when present.</param>
/// <param name="PaymentDate">The detected date the payment was received, when disclosed.</param>
/// <param name="ReceiptReference">Optional receipt, reference number or proof of payment.</param>
/// <param name="Allocations">Optional per-line VAT breakdown of the payment for invoices that carry it.</param>
public sealed record ReceivedPayment(
    string Id,
    DetectedField<bool> Received,
    DetectedField<string> InvoiceNumber,
    DetectedField<DateOnly> InvoiceDate,
    DetectedField<DateOnly> PaymentDate,
    DetectedField<string> ReceiptReference,
    IReadOnlyList<ReceivedPaymentAllocation> Allocations)
{
    /// <summary>
    /// Month bucket of the payment. Missing until it is set.
    /// </summary>
    public DetectedField<string> PaymentMonth { get; init; } = Detected.Missing<string>();
};

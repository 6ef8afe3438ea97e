/*
 * Defines an immutable positional record that carries one invoice's header, parties, lines, totals
 * and attachments for serialization, with dates, rates and codes held as unparsed strings.
 */
namespace App.Serialization;

/// <summary>
/// Record equality compares the list members by reference, so separate but equal line lists make
/// two documents unequal.
/// </summary>
internal sealed record InvoiceDocument(
    string InvoiceNumber,
    string InvoiceDate,
    string OrderReference,
    string ContractReference,
    string Currency,
    string ExchangeRate,
    string TaxCurrency,
    string TaxExchangeRate,
    Address Seller,
    Address Buyer,
    PersonName Payment,
    IReadOnlyList<PaymentRecord> Lines,
    string Remarks,
    string Language,
    string PaymentTerms,
    string DeliveryTerms,
    string DeliveryDate,
    string DeliveryPlace,
    string ProjectReference,
    string CustomerReference,
    string ContractNumber,
    string DocumentCode,
    string Purpose,
    string Reason,
    IReadOnlyList<InvoiceHeader> PrecedingInvoices,
    MonetaryTotals Totals,
    IReadOnlyList<TaxSubtotal> Adjustments,
    IReadOnlyList<Attachment> SupportingDocuments);

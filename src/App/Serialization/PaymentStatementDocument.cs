/*
 * Serialisable pairing of identifiers and source file name with a payment statement.
 */
using LANLARIO.Domain;

namespace App.Serialization;

internal sealed record PaymentStatementDocument(
    string CustomizationId,
    string ProfileId,
    string SourceFileName,
    InvoicePaymentStatement Statement);

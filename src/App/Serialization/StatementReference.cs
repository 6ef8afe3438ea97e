/*
 * Pairs a domain InvoicePaymentStatement with a string reference in one immutable record.
 */
using LANLARIO.Domain;

namespace App.Serialization;

internal sealed record StatementReference(
    InvoicePaymentStatement Statement,
    string Reference);

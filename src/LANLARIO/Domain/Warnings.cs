/*
 * Holds the texts shown for fields that begin as Missing. All eight constants are the same string,
 * so the text alone never tells which field lacks a value.
 */
namespace LANLARIO.Domain;

/// <summary>
/// Business-term texts of fields that start out Missing.
/// </summary>
public static class Warnings
{
    public const string PartyIdentifierMissing = "not detected";
    public const string PartyLegalRegistrationMissing = "not detected";
    public const string InvoiceTypeMissing = "not detected";
    public const string InvoiceNoteMissing = "not detected";
    public const string DeliveryCountryCodeMissing = "not detected";
    public const string DeliveryStreetMissing = "not detected";
    public const string DeliveryPostalCodeMissing = "not detected";
    public const string DeliveryCityMissing = "not detected";
}

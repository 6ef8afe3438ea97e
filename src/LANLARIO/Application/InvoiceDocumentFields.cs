namespace LANLARIO.Application;

/// <summary>
/// Field paths of invoice-level values, in the Part.Property form of the tax and received-payment
/// validators.
/// </summary>
internal static class InvoiceDocumentFields
{
    public const string DeliveryDate = "Header.DeliveryDate";
    public const string ServicePeriodStart = "Header.ServicePeriodStart";
    public const string ServicePeriodEnd = "Header.ServicePeriodEnd";
    public const string PrepaidAmount = "Totals.PrepaidAmount";
}

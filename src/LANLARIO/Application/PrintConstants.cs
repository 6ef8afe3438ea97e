namespace LANLARIO.Application;

/// <summary>
/// Rule codes, messages and location of InvoiceDeliveryValidator. Codes and messages are not in the
/// project; each holds its own name.
/// </summary>
internal static class PrintConstants
{
    public const string RuleDeliveryCity = nameof(RuleDeliveryCity);
    public const string RuleDeliveryPostalCode = nameof(RuleDeliveryPostalCode);
    public const string RuleDeliveryCountryCode = nameof(RuleDeliveryCountryCode);
    public const string ValidationDeliveryCityRequired = nameof(ValidationDeliveryCityRequired);
    public const string ValidationDeliveryPostalCodeRequired = nameof(ValidationDeliveryPostalCodeRequired);
    public const string ValidationDeliveryCountryCodeRequired = nameof(ValidationDeliveryCountryCodeRequired);

    /// <summary>
    /// The delivery fields live on the invoice header.
    /// </summary>
    public const string SelfBilledInvoiceDeliveryInformation = "Header";
}

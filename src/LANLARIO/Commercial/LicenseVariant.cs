namespace LANLARIO.Commercial;

/// <summary>A provider-neutral description of a purchasable licence option.</summary>
public sealed record LicenseVariant(
    ProductEdition Edition,
    LicenseType Type,
    IReadOnlySet<ProductFeature> Features,
    BillingInterval BillingInterval = BillingInterval.Unspecified);

namespace LANLARIO.Commercial;

/// <summary>A binding between LANLARIO's installation and a provider licence.</summary>
public sealed record ProviderLicenseSnapshot(
    string ProviderLicenseId,
    string InstanceId,
    ProductEdition Edition,
    LicenseType Type,
    LicenseState State,
    DateTimeOffset? ExpiresAt,
    IReadOnlySet<ProductFeature> Features,
    BillingInterval BillingInterval = BillingInterval.Unspecified);

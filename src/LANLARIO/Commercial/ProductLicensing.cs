/*
 * Immutable records hold a locally stored license with its edition, type, state, activation,
 * verification, expiry and grace times and enabled features, a session pairing it with key and
 * instance id, and a feature entitlement outcome.
 */
using System.Diagnostics.CodeAnalysis;

namespace LANLARIO.Commercial;

/// <summary>
/// BillingInterval may be omitted and then defaults to Unspecified.
/// </summary>
public sealed record LocalLicense(
    string LicenseId,
    ProductEdition Edition,
    LicenseType Type,
    LicenseState State,
    DateTimeOffset ActivatedAt,
    DateTimeOffset? LastVerifiedAt,
    DateTimeOffset? ExpiresAt,
    DateTimeOffset? GraceUntil,
    IReadOnlySet<ProductFeature> Features,
    BillingInterval BillingInterval = BillingInterval.Unspecified);

public sealed record LicenseSession(string LicenseKey, string InstanceId, LocalLicense License);

public sealed record EntitlementResult(
    bool Allowed,
    ProductFeature Feature,
    ProductEdition Edition,
    EntitlementDenialReason DenialReason);

using System.Collections.Generic;

namespace LANLARIO.Commercial;

/// <summary>
/// Default built-in entitlement policy for supported product editions.
/// </summary>
public sealed class EntitlementService : IEntitlementService
{
    /// <summary>
    /// Every edition gets these features, as long as the license state itself allows access.
    /// </summary>
    private static readonly IReadOnlySet<ProductFeature> CommunityFeatures = new HashSet<ProductFeature>
    {
        ProductFeature.DigitalPdf,
        ProductFeature.Ocr,
        ProductFeature.Zugferd,
        ProductFeature.XRechnung,
        ProductFeature.Validation,
        ProductFeature.EvidenceReview
    };

    private readonly LocalLicense _license;

    /// <summary>
    /// Builds an entitlement policy from an authoritative local license view.
    /// </summary>
    /// <param name="license">The current local license state.</param>
    public EntitlementService(LocalLicense license) =>
        _license = license ?? throw new ArgumentNullException(nameof(license));

    /// <summary>
    /// Gets the current edition from the local license view.
    /// </summary>
    public ProductEdition CurrentEdition => _license.Edition;

    /// <summary>
    /// Gets the current local license state used for entitlement checks.
    /// </summary>
    public LicenseState CurrentLicenseState => _license.State;

    /// <summary>
    /// Evaluates whether the current license state permits access to a concrete capability.
    /// </summary>
    /// <param name="feature">Capability being requested.</param>
    /// <returns>Structured allow/deny result for caller guards and UI state.</returns>
    public EntitlementResult Check(ProductFeature feature)
    {
        // The license state is checked first, so a blocked state denies even community features
        // and reports the state, not the feature, as the reason.
        var stateDenial = MapLicenseStateToDenialReason(_license.State);
        if (stateDenial != EntitlementDenialReason.None)
        {
            return new EntitlementResult(false, feature, _license.Edition, stateDenial);
        }

        // A feature is granted by the edition or by the license's own feature list. Either one is
        // enough.
        var featureEligible = HasEditionEntitlement(feature) || _license.Features.Contains(feature);

        var reason = featureEligible
            ? EntitlementDenialReason.None
            : EntitlementDenialReason.FeatureUnavailable;

        return new EntitlementResult(featureEligible, feature, _license.Edition, reason);
    }

    private bool HasEditionEntitlement(ProductFeature feature)
    {
        if (CommunityFeatures.Contains(feature))
        {
            return true;
        }

        // Only the Public edition adds these three features. Other editions gain features beyond
        // the community set only through the license's feature list.
        return _license.Edition == ProductEdition.Public
               && feature is ProductFeature.FastCorrection or ProductFeature.Repair or ProductFeature.DifferentialReview;
    }

    private static EntitlementDenialReason MapLicenseStateToDenialReason(LicenseState state)
    {
        // Only Trial, Active and GracePeriod allow access. Any state not listed here is treated as
        // invalid.
        return state switch
        {
            LicenseState.Trial or LicenseState.Active or LicenseState.GracePeriod => EntitlementDenialReason.None,
            LicenseState.VerificationRequired => EntitlementDenialReason.LicenseVerificationRequired,
            LicenseState.Expired => EntitlementDenialReason.LicenseExpired,
            LicenseState.Disabled => EntitlementDenialReason.LicenseDisabled,
            LicenseState.Invalid => EntitlementDenialReason.LicenseInvalid,
            _ => EntitlementDenialReason.LicenseInvalid
        };
    }
}

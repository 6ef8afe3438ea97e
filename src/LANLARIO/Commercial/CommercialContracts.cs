namespace LANLARIO.Commercial;

// Numeric values are stored with each licence and sent in offline requests: never renumber them.
// Where the window names a member differently, the second name is an alias of the same value.

public enum ProductEdition
{
    Free = 0,
    Public = 1,
}

public enum LicenseType
{
    Free = 0,
    Subscription = 1,
    Perpetual = 2,
    /// <summary>An imported offline licence; online activation and deactivation don't apply to it.</summary>
    Coupon = 3,
    Managed = Coupon,
}

public enum LicenseState
{
    NotActivated = 0,
    Trial = 1,
    Active = 2,
    GracePeriod = 3,
    VerificationRequired = 4,
    Expired = 5,
    Disabled = 6,
    Invalid = 7,
    NotRequired = 8,
    RequiresActivation = NotActivated,
    TrialAvailable = Trial,
    Blocked = Disabled,
}

public enum ProductFeature
{
    DigitalPdf = 0,
    Ocr = 1,
    Zugferd = 2,
    XRechnung = 3,
    Validation = 4,
    EvidenceReview = 5,
    FastCorrection = 6,
    Repair = 7,
    DifferentialReview = 8,
    /// <summary>The XRechnung export.</summary>
    InvoiceExport = XRechnung,
    /// <summary>The ZUGFeRD export.</summary>
    ExportFormats = Zugferd,
}

public enum BillingInterval
{
    Unspecified = 0,
    None = 1,
    Monthly = 2,
    Yearly = 3,
}

public enum EntitlementDenialReason
{
    None = 0,
    LicenseVerificationRequired = 1,
    LicenseExpired = 2,
    LicenseDisabled = 3,
    LicenseInvalid = 4,
    TrialLimitReached = 5,
    FeatureUnavailable = 6,
    ClockUnsafe = 7,
    Expired = LicenseExpired,
    TrialExhausted = TrialLimitReached,
    FeatureNotIncluded = FeatureUnavailable,
}

public interface IEntitlementService
{
    ProductEdition CurrentEdition { get; }

    LicenseState CurrentLicenseState { get; }

    EntitlementResult Check(ProductFeature feature);
}

public interface ILicenseProvider
{
    Task<ProviderLicenseSnapshot> ActivateAsync(string licenseKey, string instanceName, CancellationToken cancellationToken = default);

    Task<ProviderLicenseSnapshot> ValidateAsync(string licenseKey, string instanceId, CancellationToken cancellationToken = default);

    Task DeactivateAsync(string licenseKey, string instanceId, CancellationToken cancellationToken = default);
}

public interface ILicenseStore
{
    Task<LicenseSession?> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(LicenseSession session, CancellationToken cancellationToken = default);

    Task ClearAsync(CancellationToken cancellationToken = default);
}

public interface ITrialUsageStore
{
    Task<int> LoadSuccessfulExportsAsync(CancellationToken cancellationToken = default);

    Task SaveSuccessfulExportsAsync(int count, CancellationToken cancellationToken = default);
}

/// <summary>The provider refused or answered in a way that can't be accepted.</summary>
public class LicenseProviderException : Exception
{
    public LicenseProviderException(string message) : base(message) { }

    public LicenseProviderException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// The provider could not be reached. Not a <see cref="LicenseProviderException"/>, so
/// LicenseManager keeps a verified licence through its offline grace.
/// </summary>
public sealed class LicenseProviderUnavailableException : Exception
{
    public LicenseProviderUnavailableException(string message) : base(message) { }

    public LicenseProviderUnavailableException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>Another licence is installed and must be deactivated first.</summary>
public sealed class LicenseChangeRequiresDeactivationException : Exception;

/// <summary>Licence and trial state as the window shows it.</summary>
public sealed record CommercialStatus(
    ProductEdition Edition,
    LicenseState LicenseState,
    bool IsTrial,
    int? TrialExportsRemaining,
    LicenseType Type,
    DateTimeOffset? ExpiresAt,
    DateTimeOffset? LastVerifiedAt,
    int? TrialExportLimit = null,
    bool IsUnlimitedPreview = false,
    BillingInterval BillingInterval = BillingInterval.Unspecified);

/// <summary>Names of the Windows device keys.</summary>
public static class WindowsDeviceStableIdentityProvider
{
    /// <summary>The CNG key that signs device requests.</summary>
    public const string DeviceRequestKeyName = "LANLARIO-DeviceRequest-v1";
}

/// <summary>An installation's request for an offline licence.</summary>
public sealed record OfflineLicenseRequest(
    string Version,
    string InstallationId,
    ProductEdition Edition,
    string AppVersion);

/// <summary>The signed content of an offline licence.</summary>
public sealed record OfflineLicensePayload(
    string Version,
    string LicenseId,
    string InstallationId,
    ProductEdition Edition,
    DateTimeOffset IssuedAt,
    DateTimeOffset? ExpiresAt,
    ProductFeature[] Features);

/// <summary>An offline licence file: the payload and its signature, both Base64.</summary>
public sealed record SignedOfflineLicenseEnvelope(
    string Version,
    string Payload,
    string Signature);

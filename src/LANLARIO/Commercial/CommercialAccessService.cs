/*
 * Decides whether an export may proceed by checking an imported offline license first, then a
 * cached online license session, then the trial service, and reports the outcome as a
 * CommercialStatus. The offline license and the online session are cached in fields, and the
 * offline license takes precedence in status and entitlement checks. Export saving, activation,
 * refresh, deactivation and worker requests wait on one semaphore so that trial counting and
 * session changes do not interleave. When a signed worker authority is configured, ZUGFeRD and
 * payment-statement exports go through it. Licensed requests carry the session's license key and
 * instance id, and unlicensed requests use a "start-" trial request.
 */
using System.Text.Json;

namespace LANLARIO.Commercial;

/// <summary>Coordinates the independent trial storage and online/offline activated licenses.</summary>
public sealed class CommercialAccessService
{
    /// <summary>
    /// Nullable: when null, online activation is refused and session loading is skipped on the
    /// checked paths, as OnlineActivationConfigured reports.
    /// </summary>
    private readonly LicenseManager? _licenseManager;
    private readonly ITrialService _trialService;
    private readonly InstallationIdentityStore _identityStore;
    /// <summary>
    /// When null, offline requests and imports throw and InitializeAsync loads no offline license.
    /// </summary>
    private readonly OfflineLicenseFileStore? _offlineLicenseStore;
    /// <summary>
    /// When null, SaveZugferdExportAsync falls back to the plain validated export and
    /// PaymentStatementPermit returns null.
    /// </summary>
    private readonly SignedLicenseAuthority? _workerAuthority;
    /// <summary>
    /// Binary semaphore. SemaphoreSlim is not reentrant, so code running while it is held must not
    /// call another member of this class that waits on it.
    /// </summary>
    private readonly SemaphoreSlim _mutationLock = new(1, 1);
    /// <summary>
    /// Cached online license session; null means no active online license. Each LoadAndRefreshAsync
    /// call overwrites it, including with null.
    /// </summary>
    private LicenseSession? _session;
    /// <summary>
    /// When non-null, it wins over _session in StatusAsync and CheckExportAsync. Its State is
    /// rewritten to Expired once ExpiresAt has passed.
    /// </summary>
    private LocalLicense? _offlineLicense;

    /// <summary>Initializes a new instance of the <see cref="CommercialAccessService"/> class.</summary>
    public CommercialAccessService(
        LicenseManager licenseManager,
        ITrialService trialService,
        InstallationIdentityStore installationIdentityStore,
        OfflineLicenseFileStore? offlineLicenseStore = null,
        SignedLicenseAuthority? workerAuthority = null)
    {
        // Accepted without a null check, unlike the trial service and identity store, so a null
        // argument simply leaves online activation unconfigured.
        _licenseManager = licenseManager;
        _trialService = trialService ?? throw new ArgumentNullException(nameof(trialService));
        _identityStore = installationIdentityStore ?? throw new ArgumentNullException(nameof(installationIdentityStore));
        _offlineLicenseStore = offlineLicenseStore;
        _workerAuthority = workerAuthority;
    }

    /// <summary>Gets whether the trial must be registered before exporting while no online license session is active.</summary>
    public bool TrialRegistrationRequired => _session is null && _trialService is ServerTrialService
    {
        // True only when no online session is cached and the trial is server-backed with
        // RequiresRegistration set; a loaded offline license does not change this value.
        RequiresRegistration: true
    };

    /// <summary>
    /// Both trial registration calls work only with a server-backed trial service and throw
    /// InvalidOperationException otherwise.
    /// </summary>
    public Task RequestTrialCodeAsync(string email, CancellationToken token = default) => _trialService is ServerTrialService s ? s.RequestCodeAsync(email, token) : throw new InvalidOperationException(ResourceStrings.TrialServerDisabled);
    public Task RegisterTrialAsync(string email, string code, CancellationToken token = default) => _trialService is ServerTrialService s ? s.RegisterAsync(email, code, token) : throw new InvalidOperationException(ResourceStrings.TrialServerDisabled);

    /// <summary>Gets whether the online activation endpoint is configured.</summary>
    public bool OnlineActivationConfigured => _licenseManager is not null;
    /// <summary>Gets whether offline license files can be created and imported.</summary>
    public bool OfflineActivationConfigured => _offlineLicenseStore is not null;

    /// <summary>Loads state without treating offline activation as an online worker session.</summary>
    public async Task<CommercialStatus> InitializeAsync(CancellationToken cancellationToken = default)
    {
        // An OfflineLicenseException while loading is treated as having no offline license instead
        // of failing initialization; other exceptions propagate.
        if (_offlineLicenseStore is not null) try { _offlineLicense = await _offlineLicenseStore.LoadAsync(cancellationToken).ConfigureAwait(false); } catch (OfflineLicenseException) { _offlineLicense = null; }
        // The online session is loaded only when no offline license was found. The false flag is
        // the one RefreshAsync replaces with true to force validation.
        if (_offlineLicense is null && _licenseManager is not null) _session = await _licenseManager.LoadAndRefreshAsync(cancellationToken, false).ConfigureAwait(false);
        return await StatusAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Gets combined licensing and independent trial status.</summary>
    public async Task<CommercialStatus> StatusAsync(CancellationToken cancellationToken = default)
    {
        // Expiry is re-evaluated on every status call and written back to the field. An ExpiresAt
        // equal to the current instant already counts as expired, and a license without ExpiresAt
        // is never marked expired here.
        if (_offlineLicense is { ExpiresAt: { } expiresAt } && expiresAt <= DateTimeOffset.UtcNow) _offlineLicense = _offlineLicense with { State = LicenseState.Expired };
        // Offline status reports the trial flag as false and no remaining count.
        if (_offlineLicense is not null) return new(_offlineLicense.Edition, _offlineLicense.State, false, null, _offlineLicense.Type, _offlineLicense.ExpiresAt, _offlineLicense.LastVerifiedAt);
        if (_session is not null) return new(_session.License.Edition, _session.License.State, false, null, _session.License.Type, _session.License.ExpiresAt, _session.License.LastVerifiedAt, null, false, _session.License.BillingInterval);
        return Static(await _trialService.GetStatusAsync(cancellationToken).ConfigureAwait(false));
    }

    /// <summary>Returns whether a feature may be exported with the current trial or activated license.</summary>
    public async Task<EntitlementResult> CheckExportAsync(ProductFeature feature, CancellationToken cancellationToken = default)
    {
        // Unlike StatusAsync, the expired copy stays local and the field is not updated.
        LocalLicense? license = _offlineLicense;
        if (license is not null && license.ExpiresAt is { } offlineExpiry && offlineExpiry <= DateTimeOffset.UtcNow) license = license with { State = LicenseState.Expired };
        if (license is not null) return new EntitlementService(license).Check(feature);
        // Each check reloads the online session, so a license that lapsed since the last call is
        // seen here. A null result also clears the cached session.
        if (_licenseManager is not null) { _session = await _licenseManager.LoadAndRefreshAsync(cancellationToken, false).ConfigureAwait(false); if (_session is not null) return new EntitlementService(_session.License).Check(feature); }
        // With no license, the feature is checked against a synthetic Free, NotActivated license
        // with an empty feature set. Anything that license denies is rejected before the trial is
        // consulted.
        var license2 = new LocalLicense("", ProductEdition.Free, LicenseType.Free, LicenseState.NotActivated, DateTimeOffset.MinValue, null, null, null, new HashSet<ProductFeature>(), BillingInterval.Unspecified);
        var feature2 = new EntitlementService(license2).Check(feature);
        if (!feature2.Allowed) return feature2;
        var trial = await _trialService.GetStatusAsync(cancellationToken).ConfigureAwait(false);
        // A feature the free license allows is still denied with TrialLimitReached when the trial
        // cannot export; the trial count is not changed by this check.
        if (!trial.CanExport) { var denied = feature2 with { Allowed = false, DenialReason = EntitlementDenialReason.TrialLimitReached }; return denied; }
        return feature2;
    }

    /// <summary>Invokes the caller-provided write routine after the entitlement check passes, counting the export against the trial when no license is active.</summary>
    public async Task<CommercialStatus> SaveValidatedExportAsync(ProductFeature feature, Func<CancellationToken, Task> save, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(save, nameof(save));
        ReleaseCallerGuard.Authorize();
        // The check, the save and the trial counting all run under the lock, so two concurrent
        // exports cannot both pass against the same remaining trial count.
        await _mutationLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!(await CheckExportAsync(feature, cancellationToken).ConfigureAwait(false)).Allowed) throw new InvalidOperationException(ResourceStrings.OperationNotAllowed);
            // With a license, the status is captured before save runs; if save throws, the
            // exception propagates and no status is returned.
            if (_offlineLicense is not null || _session is not null) { var status = await StatusAsync(cancellationToken).ConfigureAwait(false); await save(cancellationToken).ConfigureAwait(false); return status; }
            // Without a license, the trial service runs save itself and counts the export, and its
            // status is mapped through Static.
            var trial = await _trialService.SaveValidatedExportAsync(save, cancellationToken).ConfigureAwait(false);
            return Static(trial);
        }
        finally { _mutationLock.Release(); }
    }

    /// <summary>Runs a ZUGFeRD export, handing the save routine a worker permit issuer when a worker authority is configured.</summary>
    public async Task<CommercialStatus> SaveZugferdExportAsync(Func<WorkerPermitIssuer, CancellationToken, Task> save, CancellationToken token = default)
    {
        ArgumentNullException.ThrowIfNull(save, nameof(save));
        // This fallback returns before the lock is taken here, because SaveValidatedExportAsync
        // waits on the same non-reentrant semaphore.
        if (_workerAuthority is null) return await SaveValidatedExportAsync(ProductFeature.Zugferd, t => save(null!, t), token).ConfigureAwait(false);
        ReleaseCallerGuard.Authorize();
        await _mutationLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            int count;
            CommercialStatus? status;
            // Loads the online session even when an offline license is present, since the worker
            // path looks only at the session.
            if (_session is null && _licenseManager is not null) _session = await _licenseManager.LoadAndRefreshAsync(token, false).ConfigureAwait(false);
            // With no session and a server-backed trial, the trial service drives the permitted
            // save and supplies the returned status.
            if (_session is null && _trialService is ServerTrialService remote) return Static(await remote.SaveWithPermit(save, token).ConfigureAwait(false));
            status = null; count = 0;
            await save(new WorkerPermitIssuer(SendAsync), token).ConfigureAwait(false);
            // status is set only by a request sent through the issuer, so a save that never uses
            // the issuer ends in InvalidOperationException.
            return status ?? throw new InvalidOperationException(ResourceStrings.Save);

            async Task<JsonElement> SendAsync(string endpoint, string payload, CancellationToken t)
            {
                // Exchange stores 1 and returns the previous value. The first request sees 0 and
                // proceeds, and any second request during the same save throws.
                if (Interlocked.Exchange(ref count, 1) != 0) throw new InvalidOperationException(ResourceStrings.SaveOneOperation);
                var (response, state) = await SendValidatedRequestAsync("zugferd", endpoint, payload, t).ConfigureAwait(false); status = state; return response;
            }
        }
        finally { _mutationLock.Release(); }
    }

    /// <summary>Returns the payment-statement permit issuer only when the signed worker authority is configured.</summary>
    public WorkerPermitIssuer? PaymentStatementPermit => _workerAuthority is null ? null : new WorkerPermitIssuer(SendAsync);

    /// <summary>
    /// Backs PaymentStatementPermit. Unlike the ZUGFeRD issuer, it takes the lock for each request,
    /// allows repeated requests and discards the returned status.
    /// </summary>
    private async Task<JsonElement> SendAsync(string endpoint, string payload, CancellationToken token)
    {
        ReleaseCallerGuard.Authorize();
        await _mutationLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            return (await SendValidatedRequestAsync("payment-statement", endpoint, payload, token).ConfigureAwait(false)).Response;
        }
        finally { _mutationLock.Release(); }
    }

    private async Task<(JsonElement Response, CommercialStatus Status)> SendValidatedRequestAsync(string operation, string endpoint, string payload, CancellationToken token)
    {
        var authority = _workerAuthority ?? throw new InvalidOperationException(ResourceStrings.WorkerAuthorityNotConfigured);
        // Loads the session lazily when none is cached.
        if (_session is null) _session = await _licenseManager!.LoadAndRefreshAsync(token, false).ConfigureAwait(false);
        var session = _session;
        if (session is null)
        {
            var trialService = (ServerTrialService)_trialService;
            // Without a session, the operation is prefixed, for example "start-zugferd", and sent
            // with an empty key and instance id. The trial status is parsed from the worker's
            // reply rather than read from the local trial.
            var trialResponse = await authority.SendAsync("start-" + operation, "", "", token, "", "", endpoint, payload, null).ConfigureAwait(false);
            return (trialResponse.GetProperty("response"), Static(trialService.ParseStatus(trialResponse)));
        }
        // Both operations check ProductFeature.Zugferd, so a license without that feature is
        // rejected before a payment-statement request is sent as well.
        if (!new EntitlementService(session.License).Check(ProductFeature.Zugferd).Allowed) throw new LicenseRejectedException(ResourceStrings.LicenseInvalid);
        var response = await authority.SendAsync(operation, session.LicenseKey, session.InstanceId, token, "", "", endpoint, payload, null).ConfigureAwait(false);
        var result = response.GetProperty("response");
        // The worker's "response" property goes back to the caller, paired with the locally
        // computed license status.
        return (result, await StatusAsync(token).ConfigureAwait(false));
    }

    /// <summary>Records a successful validated export against the trial when no license is active.</summary>
    public async Task<CommercialStatus> RecordSuccessfulValidatedExportAsync(CancellationToken cancellationToken = default)
    {
        // Counts against the trial only when neither an offline license nor an online session is
        // active.
        if (_offlineLicense is null && _session is null) await _trialService.RecordSuccessfulValidatedExportAsync(cancellationToken).ConfigureAwait(false);
        return await StatusAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Activates an online license for this installation.</summary>
    public async Task<CommercialStatus> ActivateAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        if (_licenseManager is null) throw new InvalidOperationException(ResourceStrings.OnlineActivationEndpoint);
        // Online activation is refused while an offline license is loaded; both checks run before
        // the lock is taken.
        if (_offlineLicense is not null) throw new InvalidOperationException(ResourceStrings.OfflineLicenseActive);
        await _mutationLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Creates the installation identity on first activation and reuses it afterwards.
            var id = await _identityStore.GetOrCreateAsync(cancellationToken).ConfigureAwait(false);
            // The new session replaces any cached one. If activation throws, the previous session
            // stays in place.
            _session = await _licenseManager.ActivateAsync(licenseKey, id, cancellationToken).ConfigureAwait(false);
            return await StatusAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _mutationLock.Release();
        }
    }

    /// <summary>Creates an offline activation request.</summary>
    public async Task<byte[]> CreateOfflinePublicRequestAsync(string appVersion, CancellationToken cancellationToken = default)
    {
        if (_offlineLicenseStore is null) throw new InvalidOperationException(ResourceStrings.OfflineLicenseNotConfigured);
        return await _offlineLicenseStore.CreateRequestAsync(appVersion, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Imports and stores an offline license file.</summary>
    public async Task<CommercialStatus> ImportOfflinePublicLicenseAsync(ReadOnlyMemory<byte> content, CancellationToken cancellationToken = default)
    {
        if (_offlineLicenseStore is null) throw new InvalidOperationException(ResourceStrings.OfflineLicenseNotConfigured);
        // The imported license replaces any earlier offline license, and from then on it overrides
        // the online session in status and export checks.
        _offlineLicense = await _offlineLicenseStore.ImportAsync(content, cancellationToken).ConfigureAwait(false); return await StatusAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Forces a validation refresh.</summary>
    public async Task<CommercialStatus> RefreshAsync(CancellationToken cancellationToken = default)
    {
        await _mutationLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // An expired offline license is only re-marked, and an unexpired one is returned as
            // is. The forced online refresh runs only when no offline license is loaded.
            if (_offlineLicense is { ExpiresAt: { } offlineExpiry } && offlineExpiry <= DateTimeOffset.UtcNow) { _offlineLicense = _offlineLicense with { State = LicenseState.Expired }; }
            else if (_offlineLicense is null && _licenseManager is not null) _session = await _licenseManager.LoadAndRefreshAsync(cancellationToken, true).ConfigureAwait(false);
            return await StatusAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _mutationLock.Release();
        }
    }

    /// <summary>Deactivates the online license, leaving any offline license and the trial untouched.</summary>
    public async Task<CommercialStatus> DeactivateAsync(CancellationToken cancellationToken = default)
    {
        if (_licenseManager is null) return await StatusAsync(cancellationToken).ConfigureAwait(false);
        await _mutationLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // If deactivation throws, the cached session is kept.
            await _licenseManager.DeactivateAsync(cancellationToken).ConfigureAwait(false);
            _session = null; return await StatusAsync(cancellationToken).ConfigureAwait(false);
        }
        finally { _mutationLock.Release(); }
    }

    /// <summary>
    /// Maps trial status to a Free, NotActivated status with the trial flag set. For example,
    /// Remaining 3 and Limit 5 pass through as 3 and 5, while an unlimited preview reports both as
    /// null and sets the preview flag.
    /// </summary>
    private static CommercialStatus Static(TrialStatus s) => new(ProductEdition.Free, LicenseState.NotActivated, true, s.IsUnlimitedPreview ? null : s.Remaining, LicenseType.Free, null, null, s.IsUnlimitedPreview ? null : s.Limit, s.IsUnlimitedPreview, BillingInterval.Unspecified);
}

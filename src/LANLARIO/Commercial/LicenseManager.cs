/*
 * Runs license activation, load-and-refresh and deactivation one at a time behind a single
 * semaphore, moving sessions between the provider and the local store. Provider snapshots become
 * local licenses with grace deadlines. If revalidation fails offline, the cached license is
 * downgraded in memory, unless online verification is required. The last saved session is kept
 * together with a monotonic timestamp and a wall-clock reading. Together these give a "now" that
 * does not move backwards within this instance.
 */
using System.Threading;

namespace LANLARIO.Commercial;

/// <summary>Coordinates commercial license lifecycle and local state persistence.</summary>
public sealed class LicenseManager
{
    /// <summary>
    /// A count of one means every public operation waits for the previous one. SemaphoreSlim is not
    /// reentrant, so core methods must call each other directly, not through the public wrappers.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly ILicenseProvider _provider;
    private readonly bool _requireOnline;
    private readonly ILicenseStore _store;
    private readonly LicensePolicyOptions _options;
    private readonly TimeProvider _timeProvider;
    private LicenseSession? _currentSession;
    private long _currentSessionTimestamp;
    private DateTimeOffset _currentSessionUtcNow;

    /// <summary>
    /// Captures the monotonic timestamp and the wall clock together, so later elapsed time is
    /// measured from the same instant. It is called only after a session has been saved.
    /// </summary>
    private void RememberCurrentSession(LicenseSession? session)
    {
        _currentSession = session;
        _currentSessionTimestamp = _timeProvider.GetTimestamp();
        _currentSessionUtcNow = _timeProvider.GetUtcNow();
    }

    /// <summary>
    /// With no remembered session this returns the wall clock. Otherwise it returns the later of
    /// the wall clock and the anchored wall time plus monotonic elapsed time. Example: anchored at
    /// 10:00 with two hours elapsed and the system clock set back to 09:00, the result is 12:00.
    /// </summary>
    private DateTimeOffset GetCurrentSessionUtcNow()
    {
        var actual = _timeProvider.GetUtcNow();
        if (_currentSession is null)
        {
            return actual;
        }

        var elapsed = _timeProvider.GetElapsedTime(_currentSessionTimestamp);
        var stable = _currentSessionUtcNow + (elapsed > TimeSpan.Zero ? elapsed : TimeSpan.Zero);
        return actual > stable ? actual : stable;
    }

    /// <summary>Builds a license manager around provider and store seams.</summary>
    /// <param name="provider">Backend/provider client.</param>
    /// <param name="store">Local license session persistence.</param>
    /// <param name="options">Verification and offline grace policy.</param>
    /// <param name="timeProvider">Monotonic time provider for tests and host control.</param>
    /// <param name="requireOnline">Whether an offline cache may be used when revalidation is unavailable.</param>
    public LicenseManager(
        ILicenseProvider provider,
        ILicenseStore store,
        LicensePolicyOptions options,
        TimeProvider? timeProvider = null,
        bool requireOnline = false)
    {
        _requireOnline = requireOnline;
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // Invalid timing options fail here in the constructor rather than during a later refresh.
        _options.Validate();
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>Activates or revalidates the supplied license key for a local installation.</summary>
    /// <param name="licenseKey">Customer-entered license key.</param>
    /// <param name="installationId">Stable local installation identifier.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The active local license session.</returns>
    /// <exception cref="LicenseChangeRequiresDeactivationException">Another license is already installed.</exception>
    public Task<LicenseSession> ActivateAsync(
        string licenseKey,
        string installationId,
        CancellationToken cancellationToken = default) =>
        ExecuteSerialized(
            () => ActivateCoreAsync(licenseKey, installationId, cancellationToken),
            cancellationToken);

    /// <summary>Loads cached license state, optionally forcing an early provider revalidation.</summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="forceRefresh">Revalidate immediately instead of waiting for the normal interval.</param>
    /// <returns>Current local license session, or <see langword="null"/> when no session is installed.</returns>
    public Task<LicenseSession?> LoadAndRefreshAsync(
        CancellationToken cancellationToken = default,
        bool forceRefresh = false) =>
        ExecuteSerialized(
            () => LoadAndRefreshCoreAsync(cancellationToken, forceRefresh),
            cancellationToken);

    /// <summary>Deactivates and removes the currently installed license session.</summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task DeactivateAsync(CancellationToken cancellationToken = default) =>
        ExecuteSerialized(
            async () =>
            {
                // The true result only satisfies the generic signature of ExecuteSerialized.
                await DeactivateCoreAsync(cancellationToken).ConfigureAwait(false);
                return true;
            },
            cancellationToken);

    private async Task<T> ExecuteSerialized<T>(Func<Task<T>> action, CancellationToken cancellationToken)
    {
        // The wait sits outside the try, so a cancelled wait never releases a slot it did not
        // acquire.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await action().ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<LicenseSession> ActivateCoreAsync(
        string licenseKey,
        string installationId,
        CancellationToken cancellationToken)
    {
        var normalizedKey = NormalizeRequired(licenseKey, nameof(licenseKey));
        var normalizedInstallationId = NormalizeRequired(installationId, nameof(installationId));
        var existing = await _store.LoadAsync(cancellationToken).ConfigureAwait(false);
        // Keys are compared after trimming, case-sensitively. Installing a different key needs a
        // deactivation first.
        if (existing is not null && !string.Equals(existing.LicenseKey, normalizedKey, StringComparison.Ordinal))
        {
            throw new LicenseChangeRequiresDeactivationException();
        }

        if (existing is not null)
        {
            // Re-activating the stored key becomes a forced revalidation. This calls the core
            // method directly because the gate is already held.
            return await LoadAndRefreshCoreAsync(cancellationToken, forceRefresh: true).ConfigureAwait(false)
                ?? throw new LicenseProviderException("Stored license session disappeared during activation.");
        }

        // The same instant is used as both the activation and the verification time of a new
        // license.
        var now = _timeProvider.GetUtcNow();
        var snapshot = await _provider.ActivateAsync(
                normalizedKey,
                $"pdf-2-excel:{normalizedInstallationId}",
                cancellationToken)
            .ConfigureAwait(false);
        var license = CreateLocalLicense(snapshot, now, now);
        // The stored session keeps the instance id returned by the provider, not the installation
        // id that was passed in.
        var session = new LicenseSession(normalizedKey, snapshot.InstanceId, license);
        await _store.SaveAsync(session, cancellationToken).ConfigureAwait(false);
        RememberCurrentSession(session);
        return session;
    }

    private async Task<LicenseSession?> LoadAndRefreshCoreAsync(
        CancellationToken cancellationToken,
        bool forceRefresh)
    {
        var session = await _store.LoadAsync(cancellationToken).ConfigureAwait(false);
        if (session is null)
        {
            return null;
        }

        var now = GetCurrentSessionUtcNow();
        var lastVerified = session.License.LastVerifiedAt ?? session.License.ActivatedAt;
        // Example with a one-day interval: a license last verified at 10:00 is not refreshed at
        // 09:59 the next day, but is refreshed at 10:00.
        var refreshRequired = forceRefresh || now - lastVerified >= _options.RevalidationInterval;
        if (!refreshRequired)
        {
            return session;
        }

        try
        {
            var snapshot = await _provider.ValidateAsync(
                    session.LicenseKey,
                    session.InstanceId,
                    cancellationToken)
                .ConfigureAwait(false);
            var verificationAttemptAt = _timeProvider.GetUtcNow();
            var revalidatedLicense = CreateLocalLicense(snapshot, now, verificationAttemptAt);
            var revalidatedSession = new LicenseSession(
                session.LicenseKey,
                snapshot.InstanceId,
                revalidatedLicense);
            await _store.SaveAsync(revalidatedSession, cancellationToken).ConfigureAwait(false);
            RememberCurrentSession(revalidatedSession);
            return revalidatedSession;
        }
        catch (Exception ex) when (ex is not OperationCanceledException and not LicenseProviderException)
        {
            var message = $"Provider revalidation failed: {ex.Message}";
            var providerException = new LicenseProviderException(message, ex);

            if (_requireOnline)
            {
                throw providerException;
            }

            // The downgraded session is neither saved nor remembered. The store keeps the last
            // successful verification, and grace is evaluated again on each call.
            return new LicenseSession(
                session.LicenseKey,
                session.InstanceId,
                ApplyOfflineGrace(session.License, now));
        }
    }

    /// <summary>
    /// Only Active and GracePeriod licenses change. Expiry is checked first, then the revalidation
    /// window, then the grace deadline. Example with one day and six days, verified at day 0 10:00:
    /// Active at day 0 23:00, GracePeriod at day 3, VerificationRequired from day 7 10:00. An
    /// ExpiresAt before any of these yields Expired.
    /// </summary>
    private LocalLicense ApplyOfflineGrace(LocalLicense license, DateTimeOffset now)
    {
        if (license.State is not (LicenseState.Active or LicenseState.GracePeriod))
        {
            return license;
        }

        if (license.ExpiresAt is { } expiresAt && expiresAt <= now)
        {
            return license with { State = LicenseState.Expired };
        }

        var lastVerified = license.LastVerifiedAt ?? license.ActivatedAt;
        if (license.State == LicenseState.Active && now - lastVerified < _options.RevalidationInterval)
        {
            return license;
        }

        if (license.GraceUntil is not { } graceEndsAt || graceEndsAt <= now)
        {
            return license with { State = LicenseState.VerificationRequired };
        }

        return license with { State = LicenseState.GracePeriod };
    }

    /// <summary>
    /// The provider is told first. If that call throws, the store and remembered session stay
    /// intact.
    /// </summary>
    private async Task DeactivateCoreAsync(CancellationToken cancellationToken)
    {
        var session = await _store.LoadAsync(cancellationToken).ConfigureAwait(false);
        if (session is null)
        {
            return;
        }

        await _provider.DeactivateAsync(session.LicenseKey, session.InstanceId, cancellationToken)
            .ConfigureAwait(false);

        // Clearing the remembered session makes GetCurrentSessionUtcNow fall back to the raw wall
        // clock.
        _currentSession = null;
        await _store.ClearAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// An Active snapshot that expired at or before verifiedAt becomes Expired. Only Active
    /// licenses get a grace deadline, computed as verifiedAt plus the interval plus the grace
    /// period and capped at ExpiresAt. Example: verified at day 0 with one day and six days gives
    /// day 7. An expiry at day 4 moves the deadline to day 4.
    /// </summary>
    private LocalLicense CreateLocalLicense(
        ProviderLicenseSnapshot snapshot,
        DateTimeOffset installedAt,
        DateTimeOffset verifiedAt)
    {
        var state = snapshot.State == LicenseState.Active && snapshot.ExpiresAt is { } expiresAt && expiresAt <= verifiedAt
            ? LicenseState.Expired
            : snapshot.State;

        var graceEndsAt = state == LicenseState.Active
            ? verifiedAt + _options.RevalidationInterval + _options.GracePeriod
            : (DateTimeOffset?)null;

        if (graceEndsAt is { } effectiveGraceEndsAt && snapshot.ExpiresAt is { } snapshotExpiresAt && snapshotExpiresAt < effectiveGraceEndsAt)
        {
            graceEndsAt = snapshotExpiresAt;
        }

        return new LocalLicense(
            LicenseId: snapshot.ProviderLicenseId,
            Edition: snapshot.Edition,
            Type: snapshot.Type,
            State: state,
            ActivatedAt: installedAt,
            LastVerifiedAt: verifiedAt,
            ExpiresAt: snapshot.ExpiresAt,
            GraceUntil: graceEndsAt,
            Features: snapshot.Features,
            BillingInterval: snapshot.Type == LicenseType.Subscription
                ? snapshot.BillingInterval
                : BillingInterval.None);
    }

    /// <summary>
    /// Null, empty and whitespace-only values throw ArgumentException. Anything else is returned
    /// trimmed.
    /// </summary>
    private static string NormalizeRequired(string value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Value is required.", parameterName);
        }

        return value.Trim();
    }
}

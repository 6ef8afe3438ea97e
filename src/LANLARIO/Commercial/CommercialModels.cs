/*
 * Counts a trial user's validated exports against a policy limit and reports the result as a
 * TrialStatus. TrialService reads and writes the count through an ITrialUsageStore and takes the
 * limit and on/off switch from TrialPolicyOptions. When the limit is not enforced, all three
 * methods return an unlimited-preview status without touching the store. A single-permit semaphore
 * keeps each write call's load, compare and save steps together.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LANLARIO.Commercial;

/// <summary>
/// Remaining is the limit minus the exports used, floored at zero, and CanExport is true when
/// Remaining is above zero; in unlimited preview, CanExport is true while Remaining is zero.
/// </summary>
public sealed record TrialStatus(
    int SuccessfulValidatedExports,
    int Limit,
    int Remaining,
    bool CanExport,
    bool IsUnlimitedPreview = false);

public interface ITrialService
{
    Task<TrialStatus> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<TrialStatus> RecordSuccessfulValidatedExportAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The default body throws NotSupportedException, so only implementations that override it,
    /// such as TrialService, support atomic saving.
    /// </summary>
    Task<TrialStatus> SaveValidatedExportAsync(
        Func<CancellationToken, Task> save,
        CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException(
            "Atomic validated export saving is not supported by this trial service.");
    }
}

public sealed class TrialService : ITrialService
{
    private readonly ITrialUsageStore _store;
    private readonly TrialPolicyOptions _policy;
    /// <summary>
    /// With one permit, two concurrent calls on this instance cannot both read the same count
    /// before either saves.
    /// </summary>
    private readonly SemaphoreSlim _trialSemaphore = new(1, 1);

    public TrialService(ITrialUsageStore store, TrialPolicyOptions options)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _policy = options ?? throw new ArgumentNullException(nameof(options));
        _policy.Validate();
    }

    public async Task<TrialStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (!_policy.EnforceExportLimit)
        {
            return UnlimitedStatus();
        }

        var count = await _store
            .LoadSuccessfulExportsAsync(cancellationToken)
            .ConfigureAwait(false);

        // A negative stored count is treated as zero, so -2 with a limit of 5 reports 5 remaining.
        return StatusFor(Math.Max(0, count));
    }

    public async Task<TrialStatus> RecordSuccessfulValidatedExportAsync(
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (!_policy.EnforceExportLimit)
        {
            return UnlimitedStatus();
        }

        await _trialSemaphore
            .WaitAsync(cancellationToken)
            .ConfigureAwait(false);

        try
        {
            var current = Math.Max(
                0,
                await _store.LoadSuccessfulExportsAsync(cancellationToken)
                    .ConfigureAwait(false));

            // At or over the limit nothing is written, and the caller gets CanExport false instead
            // of an exception.
            if (current >= _policy.SuccessfulValidatedExportLimit)
            {
                return StatusFor(current);
            }

            unchecked
            {
                current++;
            }

            await _store.SaveSuccessfulExportsAsync(current, cancellationToken)
                .ConfigureAwait(false);

            return StatusFor(current);
        }
        finally
        {
            _trialSemaphore.Release();
        }
    }

    public async Task<TrialStatus> SaveValidatedExportAsync(
        Func<CancellationToken, Task> save,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(save, nameof(save));

        await _trialSemaphore
            .WaitAsync(cancellationToken)
            .ConfigureAwait(false);

        try
        {
            if (!_policy.EnforceExportLimit)
            {
                await save(cancellationToken).ConfigureAwait(false);
                return UnlimitedStatus();
            }

            var current = await _store.LoadSuccessfulExportsAsync(cancellationToken)
                .ConfigureAwait(false);

            // Unlike the other methods, this one rejects a negative stored count instead of
            // clamping it, and it throws at the limit instead of returning a status.
            if (current < 0 || current >= _policy.SuccessfulValidatedExportLimit)
            {
                throw new InvalidOperationException(
                    LANLARIOTrialMessages.TrialLimitReached);
            }

            // The new count is stored before the callback runs, so the export slot is used even if
            // the callback then throws.
            await _store.SaveSuccessfulExportsAsync(current + 1, cancellationToken)
                .ConfigureAwait(false);

            await save(cancellationToken).ConfigureAwait(false);
            return StatusFor(current + 1);
        }
        finally
        {
            _trialSemaphore.Release();
        }
    }

    /// <summary>
    /// Callers must check IsUnlimitedPreview here, because Remaining is 0 while CanExport is true.
    /// </summary>
    private TrialStatus UnlimitedStatus() =>
        new(
            SuccessfulValidatedExports: 0,
            Limit: _policy.SuccessfulValidatedExportLimit,
            Remaining: 0,
            CanExport: true,
            IsUnlimitedPreview: true);

    /// <summary>
    /// With a limit of 5, 3 exports give Remaining 2 and CanExport true, and 7 exports give -2,
    /// which is floored to 0, so CanExport is false.
    /// </summary>
    private TrialStatus StatusFor(int successfulValidatedExports)
    {
        var remaining = Math.Max(
            0,
            _policy.SuccessfulValidatedExportLimit - successfulValidatedExports);

        return new TrialStatus(
            successfulValidatedExports,
            _policy.SuccessfulValidatedExportLimit,
            remaining,
            remaining > 0,
            IsUnlimitedPreview: false);
    }
}

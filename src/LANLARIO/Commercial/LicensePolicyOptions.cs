namespace LANLARIO.Commercial;

/// <summary>Configures hosted verification cadence and offline grace behavior.</summary>
/// <param name="RevalidationInterval">How often the cached license must be revalidated.</param>
/// <param name="GracePeriod">How long an active license may continue after revalidation fails.</param>
public sealed record LicensePolicyOptions(
    TimeSpan RevalidationInterval,
    TimeSpan GracePeriod)
{
    private static readonly LicensePolicyOptions Defaults = new(
        RevalidationInterval: TimeSpan.FromDays(1),
        GracePeriod: TimeSpan.FromDays(6));

    /// <summary>Gets the default hosted-license policy.</summary>
    public static LicensePolicyOptions RecommendedDefaults => Defaults;

    /// <summary>Validates the timing policy.</summary>
    public void Validate()
    {
        // A zero interval would make every load revalidate, because the elapsed time is always at
        // least zero.
        if (RevalidationInterval <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(RevalidationInterval));
        }

        // A zero grace period is allowed. With it, grace ends exactly one revalidation interval
        // after the last verification.
        if (GracePeriod < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(GracePeriod));
        }
    }
}

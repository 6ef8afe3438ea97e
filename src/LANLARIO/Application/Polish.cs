namespace LANLARIO.Application;

/// <summary>
/// Messages of InvoiceServiceTimingValidator. The texts are not in the project; each holds its own
/// name.
/// </summary>
internal static class Polish
{
    public const string TimingFieldExpired = nameof(TimingFieldExpired);
    public const string TimingRangeInconsistent = nameof(TimingRangeInconsistent);
    public const string TimingMissing = nameof(TimingMissing);
    public const string TimingNotUserConfirmed = nameof(TimingNotUserConfirmed);
}

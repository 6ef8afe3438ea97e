using System;

namespace LANLARIO.Commercial;

/// <summary>
/// Controls the local trial policy. A count limit creates a cohort, not a
/// secure distributed limit. Recommended defaults: limit 3.
/// </summary>
public sealed record TrialPolicyOptions
{
    /// <summary>
    /// Gets the recommended trial defaults. Setting
    /// <c>EnforceExportLimit = false</c> suspends the local export counter.
    /// </summary>
    public static TrialPolicyOptions RecommendedDefaults { get; } = new(
        SuccessfulValidatedExportLimit: 3,EnforceExportLimit: true);

    /// <summary>
    /// Creates policy options.
    /// </summary>
    /// <param name="SuccessfulValidatedExportLimit">Number of outputs that count against the trial.</param>
    /// <param name="EnforceExportLimit">True enables the limit; false suspends the counter.</param>
    public TrialPolicyOptions(
        int SuccessfulValidatedExportLimit,bool EnforceExportLimit = true)
    {
        // The constructor stores values unchecked, and init accessors or a with expression can set
        // any value, so call Validate before using the options.
        this.SuccessfulValidatedExportLimit = SuccessfulValidatedExportLimit;
        this.EnforceExportLimit = EnforceExportLimit;
    }

    /// <summary>
    /// Gets the number of validated outputs that count against the trial.
    /// Minimum 1. <c>0</c> and <c>-1</c> are rejected; choose a positive
    /// per-cohort limit or disable enforcement.
    /// </summary>
    public int SuccessfulValidatedExportLimit { get; init; }

    /// <summary>
    /// Gets a value indicating whether the local counter participates in the
    /// decision.
    /// </summary>
    public bool EnforceExportLimit { get; init; }

    /// <summary>
    /// Validates the configured value.
    /// </summary>
    public void Validate()
    {
        // A limit below 1 throws even when enforcement is off, so zero and negative limits never
        // pass here.
        if (SuccessfulValidatedExportLimit < 1)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.bP());
        }
    }

    /// <summary>
    /// Deconstructs the options into their values.
    /// </summary>
    public void Deconstruct(out int SuccessfulValidatedExportLimit, out bool EnforceExportLimit)
    {
        // This enables positional deconstruction, for example var (limit, enforce) = options.
        SuccessfulValidatedExportLimit = this.SuccessfulValidatedExportLimit;
        EnforceExportLimit = this.EnforceExportLimit;
    }
}

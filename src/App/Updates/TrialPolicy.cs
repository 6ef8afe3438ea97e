/*
 * Exposes trial flags and returns a copy of the options with EnforceExportLimit set to the negated
 * export-limit flag.
 */
using LANLARIO.Commercial;

namespace App.Updates;

internal static class TrialPolicy
{
    internal static bool IsTrialActive { get; }

    internal static bool IsExportLimitEnabled { get; }

    internal static TrialPolicyOptions ApplyTrialPolicy(TrialPolicyOptions options)
    {
        return options with { EnforceExportLimit = !IsExportLimitEnabled };
    }
}

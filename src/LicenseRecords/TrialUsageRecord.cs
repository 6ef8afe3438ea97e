/*
 * Trial state payload; the store writes IsEnabled true, reads only ExportCount.
 */
namespace LicenseRecords;

internal sealed record TrialUsageRecord(int ExportCount, bool IsEnabled = false);

/*
 * Holds a LicenseSession in a flat, serializable shape and converts it in both directions.
 * FromSession copies the key, the instance id and the LocalLicense fields and sorts the features
 * into an array. ToSession rebuilds the LocalLicense with a set of features.
 */
using System;
using System.Text.Json.Serialization;
using LANLARIO.Commercial;

namespace LicenseRecords;

internal sealed record LicenseRecord(string LicenseKey, string InstanceId, string LicenseId, ProductEdition Edition, LicenseType Type, LicenseState State, DateTimeOffset ActivatedAt, DateTimeOffset? LastVerifiedAt, DateTimeOffset? ExpiresAt, DateTimeOffset? GraceUntil, ProductFeature[] Features, BillingInterval BillingInterval = BillingInterval.Unspecified)
{
    public static LicenseRecord FromSession(LicenseSession value)
    {
        // Sorting by enum value gives the same array for the same set, so {B, A} and {A, B} both
        // serialize as [A, B].
        return new LicenseRecord(value.LicenseKey, value.InstanceId, value.License.LicenseId, value.License.Edition, value.License.Type, value.License.State, value.License.ActivatedAt, value.License.LastVerifiedAt, value.License.ExpiresAt, value.License.GraceUntil, value.License.Features.OrderBy((ProductFeature feature) => feature).ToArray(), value.License.BillingInterval);
    }

    public LicenseSession ToSession()
    {
        // Building a HashSet collapses any duplicate features from the stored array.
        return new LicenseSession(LicenseKey, InstanceId, new LocalLicense(LicenseId, Edition, Type, State, ActivatedAt, LastVerifiedAt, ExpiresAt, GraceUntil, new HashSet<ProductFeature>(Features), BillingInterval));
    }
}

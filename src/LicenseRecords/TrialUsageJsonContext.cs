using System.Text.Json.Serialization;

namespace LicenseRecords;

[JsonSerializable(typeof(TrialUsageRecord), TypeInfoPropertyName = "RecordTypeInfo")]
internal sealed partial class TrialUsageJsonContext : JsonSerializerContext;

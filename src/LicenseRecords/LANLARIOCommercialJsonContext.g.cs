namespace LicenseRecords
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::LANLARIO.Commercial.OfflineLicensePayload), TypeInfoPropertyName = "PayloadTypeInfo")]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::LANLARIO.Commercial.OfflineLicenseRequest), TypeInfoPropertyName = "RequestTypeInfo")]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::LANLARIO.Commercial.SignedOfflineLicenseEnvelope), TypeInfoPropertyName = "EnvelopeTypeInfo")]
    internal sealed partial class LicenseJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        internal static LicenseJsonContext GetInstance() => Default;
    }
}

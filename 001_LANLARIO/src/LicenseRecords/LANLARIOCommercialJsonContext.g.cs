namespace LicenseRecords
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::LANLARIO.Commercial.OfflineLicensePayload))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::LANLARIO.Commercial.OfflineLicenseRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::LANLARIO.Commercial.SignedOfflineLicenseEnvelope))]
    internal sealed partial class LicenseJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}

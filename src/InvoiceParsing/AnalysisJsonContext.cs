using System.Text.Json.Serialization;

namespace InvoiceParsing
{
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    [JsonSerializable(typeof(AnalysisEnvelope))]
    [JsonSerializable(typeof(global::LANLARIO.Extraction.MappingResponse))]
    internal sealed partial class AnalysisJsonContext : JsonSerializerContext
    {
    }
}

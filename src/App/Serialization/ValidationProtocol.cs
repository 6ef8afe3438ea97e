/*
 * Defines the JSON messages exchanged with the validation worker: a request naming version, action
 * and input path, and a response carrying two flags and an optional report, plus a
 * source-generated serializer context for both.
 */
using System.Text.Json.Serialization;

namespace App.Serialization;

internal sealed record ValidatorRequest([property: JsonPropertyName("version")] string Version, [property: JsonPropertyName("action")] string Action, [property: JsonPropertyName("inputPath")] string InputPath);
internal sealed record ValidatorResponse([property: JsonPropertyName("ok")] bool Ok, [property: JsonPropertyName("valid")] bool Valid, [property: JsonPropertyName("report")] string? Report);

[JsonSerializable(typeof(ValidatorRequest))]
[JsonSerializable(typeof(ValidatorResponse))]
internal sealed partial class ProtocolJsonContext : JsonSerializerContext;

using System.Text.Json.Serialization;

namespace LANLARIO.Application;

[JsonSerializable(typeof(MappingProfileFile))]
internal sealed partial class MappingProfileContext : JsonSerializerContext;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace App.Serialization;

[JsonSerializable(typeof(EInvoiceDocument))]
[JsonSerializable(typeof(PaymentStatementDocument))]
[JsonSerializable(typeof(StatementBatch))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
internal sealed partial class PaymentStatementJsonContext : JsonSerializerContext
{
}

using System.Text.Json.Serialization;
using LANLARIO.Domain;

namespace App.Serialization;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(EInvoiceDocument))]
[JsonSerializable(typeof(PaymentStatementDocument))]
[JsonSerializable(typeof(StatementBatch))]
internal sealed partial class PaymentStatementJsonContext : JsonSerializerContext;

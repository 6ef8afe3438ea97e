using System.Text.Json;
using System.Text.Json.Serialization;

namespace App.Serialization;

[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(EInvoiceDocument))]
[JsonSerializable(typeof(PaymentStatementDocument))]
[JsonSerializable(typeof(StatementBatch))]
internal sealed partial class PaymentStatementJsonContext : JsonSerializerContext;

using System.Text.Json.Serialization;

namespace App.Serialization;

/// <summary>
/// Native AOT-compatible JSON source generation context.
/// Guida rapida: per aggiungere un nuovo tipo alla serializzazione/deserializzazione AOT,
/// inserire una riga
/// [JsonSerializable(typeof(TuoTipo))]
/// nell'elenco degli attributi di questa classe.
/// Questo consente a System.Text.Json di generare
/// codice specifico in fase di compilazione e di evitare l'uso di reflection a runtime.
/// </summary>
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(EInvoiceDocument))]
[JsonSerializable(typeof(PaymentStatementDocument))]
[JsonSerializable(typeof(StatementBatch))]
internal sealed partial class PaymentStatementJsonContext : JsonSerializerContext
{
}

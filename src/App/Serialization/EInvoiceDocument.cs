/*
 * Serialisable envelope for a mapped invoice: specification and process identifiers, source file
 * details and the InvoiceDocument body, plus optional rendering path and payment statement data
 * that are left out of the JSON when null.
 */
using System.Text.Json.Serialization;
using LANLARIO.Domain;

namespace App.Serialization;

internal sealed record EInvoiceDocument(
    string SpecificationId,
    string BusinessProcess,
    string SourceFileName,
    string? SourceFormat,
    InvoiceDocument Body)
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? RenderedPdfPath { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? RenderedXmlPath { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public StatementReference? PaymentStatementInfo { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public InvoicePaymentStatement? Statement { get; init; }
}

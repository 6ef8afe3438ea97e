/*
 * Immutable record holding one supporting document's edited text fields and bytes.
 */
namespace LANLARIO.Application;

public sealed record SupportingDocumentEdit(
    string Id,
    string Reference,
    string Description,
    string FileName,
    string MimeType,
    ReadOnlyMemory<byte> Content);

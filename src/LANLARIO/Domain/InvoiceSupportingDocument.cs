using System;

namespace LANLARIO.Domain;

/// <summary>
/// Contract, order or similar document attached to invoice evidence.
/// </summary>
/// <param name="Id">Unique identifier of the supporting document.</param>
/// <param name="Reference">Detected identifier (contract, order, purchase order, or similar).</param>
/// <param name="Description">Short human-readable description of the attachment.</param>
/// <param name="FileName">Original file name as declared by the submitter.</param>
/// <param name="MimeType">IANA media type (for example application/pdf or text/xml).</param>
/// <param name="Content">Raw attachment bytes.</param>
public sealed record InvoiceSupportingDocument(
    string Id,
    DetectedField<string> Reference,
    DetectedField<string> Description,
    DetectedField<string> FileName,
    DetectedField<string> MimeType,
    ReadOnlyMemory<byte> Content);

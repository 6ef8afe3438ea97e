using System;
using System.Collections.Generic;

namespace LANLARIO.Domain;

/// <summary>
/// References to other commercial/administrative documents found in the source
/// data.
/// </summary>
public sealed record InvoiceReferences(
    DetectedField<string?> BuyerReference,
    DetectedField<string?> LeitwegId,
    DetectedField<string?> PurchaseOrder,
    DetectedField<string?> Contract,
    DetectedField<string?> Project,
    DetectedField<string?> PreviousInvoice)
{
    /// <summary>Typed preceding-invoice references.</summary>
    public IReadOnlyList<PrecedingInvoiceReference> PrecedingInvoices { get; init; } = Array.Empty<PrecedingInvoiceReference>();

    /// <summary>Project name, kept apart from the project ID.</summary>
    public DetectedField<string?> ProjectName { get; init; } =
        Detected.Missing<string?>(null);
}

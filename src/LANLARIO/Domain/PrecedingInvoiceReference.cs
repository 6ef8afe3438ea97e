using System;

namespace LANLARIO.Domain;

/// <summary>
/// Reference to an earlier invoice that this one amends, corrects or cancels, extracted from phrases like
/// "In Korrektur der Rechnung 2026-0142 vom 23.06.2026" or a BT-25 cell in an already-filled InvoiceTemplate.
/// </summary>
public sealed record PrecedingInvoiceReference(DetectedField<string> Number, DetectedField<DateOnly> IssueDate);

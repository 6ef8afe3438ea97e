using System.Collections.Generic;

namespace LANLARIO.EInvoice;

/// <summary>
/// One labelled field of a parsed invoice. <see cref="Value"/> is the text shown for the field,
/// independent of the UBL or CII schema dialect.
/// </summary>
public sealed record InvoiceDisplayField(string Label, string Value);

/// <summary>
/// One titled group of fields in a formatted invoice.
/// </summary>
public sealed record InvoiceDisplaySection(string Title, IReadOnlyList<InvoiceDisplayField> Fields);

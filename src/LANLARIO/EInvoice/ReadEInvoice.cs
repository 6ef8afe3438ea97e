using System.Collections.Generic;
using System.Linq;

namespace LANLARIO.EInvoice;

/// <summary>
/// A parsed XML invoice (UBL invoice, UBL credit note or UN/CEFACT CII) rendered as label/value
/// sections, independent of the schema dialect, together with the raw <see cref="Xml"/>.
/// </summary>
public sealed record ReadEInvoice(
    string Syntax,
    string Profile,
    bool IsXRechnung,
    IReadOnlyList<InvoiceDisplaySection> Sections,
    IReadOnlyList<string> ReadingIssues,
    string Xml)
{
    /// <summary>
    /// The flat human-readable view: each section's title followed by its fields as "Label: Value"
    /// lines. A flattening of <see cref="Sections"/>.
    /// </summary>
    public string DisplayText => string.Join(
        "\n",
        Sections.Select(section => section.Title + "\n" + string.Join("\n", section.Fields.Select(entry => entry.Label + ": " + entry.Value))));
}

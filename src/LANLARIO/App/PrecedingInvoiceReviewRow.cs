/*
 * Holds a preceding invoice's number and issue date as editable text, plus an init-only source
 * hint.
 */
namespace LANLARIO.App;

public sealed class PrecedingInvoiceReviewRow
{
    public string Number { get; set; } = string.Empty;
    public string IssueDate { get; set; } = string.Empty;
    public string SourceHint { get; init; } = string.Empty;
}

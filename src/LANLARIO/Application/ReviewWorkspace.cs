/*
 * Groups an analysed document, its invoice, business issues, job state and an optional init-only
 * mapping profile.
 */
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed record ReviewWorkspace(
    DocumentAnalysis Document,
    Invoice Invoice,
    IReadOnlyList<ValidationIssue> BusinessIssues,
    InvoiceJobState State)
{
    public ProfileApplication? MappingProfile { get; init; }
}

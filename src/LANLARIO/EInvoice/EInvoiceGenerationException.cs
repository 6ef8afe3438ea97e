using LANLARIO.Application;

namespace LANLARIO.EInvoice;

/// <summary>
/// Thrown when an XRechnung/UBL document cannot be generated because mandatory
/// fields are missing.
/// </summary>
public sealed class EInvoiceGenerationException : Exception
{
    private readonly IReadOnlyList<ValidationIssue> _issues;

    /// <summary>
    /// Keeps the given list as it is. Issues returns that same list for callers to report.
    /// </summary>
    public EInvoiceGenerationException(IReadOnlyList<ValidationIssue> issues)
        : base("Cannot generate XRechnung UBL because mandatory fields are missing.")
    {
        _issues = issues;
    }

    public IReadOnlyList<ValidationIssue> Issues => _issues;
}

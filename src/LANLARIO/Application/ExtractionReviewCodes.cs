namespace LANLARIO.Application;

/// <summary>
/// Extraction note codes that ImportDiagnostics reports. The codes are not in the project; each
/// holds its own name.
/// </summary>
internal static class ExtractionReviewCodes
{
    public const string EncryptedPdf = nameof(EncryptedPdf);
    public const string PdfReadFailed = nameof(PdfReadFailed);
}

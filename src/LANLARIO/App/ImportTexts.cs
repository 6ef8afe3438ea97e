namespace LANLARIO.App;

/// <summary>Texts of imported supporting documents.</summary>
internal static class ImportTexts
{
    public const string PdfMimeType = "application/pdf";
    public static string KilobyteSuffix => nameof(KilobyteSuffix);
}

namespace LANLARIO.App;

/// <summary>A page PageRenderer rendered: the PNG and the document's page count.</summary>
internal sealed record DocumentAnalysisResult(byte[] PreviewPng, int PageCount)
{
    internal byte[] GetPreviewPng() => PreviewPng;
    internal int GetPageCount() => PageCount;
}

using LANLARIO.Domain;

namespace LANLARIO.Contracts;

public enum DocumentInputType
{
    DigitalPdf,
    ImagePdf,
    MixedPdf
}

public enum TextElementSource
{
    PdfText,
    Ocr
}

/// <summary>
/// Source is kept per element, so one page may mix PDF text with OCR text.
/// </summary>
public sealed record TextElement(
    string Text,
    NormalizedBoundingBox Bounds,
    double Confidence,
    TextElementSource Source);

public sealed record DocumentPage(
    int PageNumber,
    double WidthPoints,
    double HeightPoints,
    string Text,
    IReadOnlyList<TextElement> Elements,
    bool IsDigitalTextPage,
    bool OcrUsed);

public sealed record DocumentAnalysis(
    string Sha256,
    int PageCount,
    DocumentInputType InputType,
    IReadOnlyList<DocumentPage> Pages);

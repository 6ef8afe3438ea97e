/*
 * Records and enums describing an analyzed PDF: each page holds its text plus elements with
 * normalized bounds, confidence and source, and the document adds a Sha256 string, page count and
 * input type.
 */
using LANLARIO.Domain;

namespace LANLARIO.Contracts;

public enum DocumentInputType
{
    DigitalPdf,
    ImagePdf,
    MixedPdf,
    /// <summary>
    /// NativePdf shares DigitalPdf's underlying value, so the two compare equal and print as one
    /// name.
    /// </summary>
    NativePdf = DigitalPdf
}

public enum TextElementSource
{
    PdfText,
    Ocr,
    // Other spellings the parts use for the same sources.
    Native = PdfText,
    NativeText = PdfText,
    Selectable = PdfText,
    OcrWord = Ocr,
    OptionalOcr = Ocr,
    OcrAssisted = Ocr,
    Paddle = Ocr
}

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

namespace OcrWorkerMessages;

internal sealed record WorkerRequest(string Command, string Mode, string PdfPath);

/// <summary>
/// A null Pages list is treated as no OCR pages.
/// </summary>
internal sealed record WorkerResponse(
    bool Succeeded,
    string Command,
    IReadOnlyList<PageOcrResult>? Pages,
    string? RequestId,
    string? ErrorMessage);

/// <summary>
/// One page as the worker read it. Boxes are normalised to the page size with a top-left origin.
/// </summary>
internal sealed record PageOcrResult(
    int PageNumber,
    string? Text,
    IReadOnlyList<PageOcrElement> Elements);

internal sealed record PageOcrElement(
    string Text,
    double X,
    double Y,
    double Width,
    double Height,
    double Confidence);

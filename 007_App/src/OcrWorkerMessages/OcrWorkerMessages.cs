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

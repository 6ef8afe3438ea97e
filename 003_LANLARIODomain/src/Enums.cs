namespace LANLARIO.Domain;

public enum FieldStatus
{
    Unknown = 0,
    Detected = 1,
    Confirmed = 2,
    NeedsReview = 3,
    Missing = 4,
    Invalid = 5
}

/// <summary>
/// Zero is every enum's default, so an unset EvidenceType reads as PdfText.
/// </summary>
public enum EvidenceType
{
    PdfText = 0,
    OcrText = 1,
    Calculated = 2,
    UserInput = 3
}

public enum DetectionMethod
{
    Unknown = 0,
    PdfText = 1,
    PdfMetadata = 2,
    Regex = 3,
    Keyword = 4,
    GeometricLayout = 5,
    TableExtraction = 6,
    Template = 7,
    Ocr = 8,
    SemanticModel = 9,
    Calculated = 10,
    UserInput = 11
}

/// <summary>
/// An unset InvoiceType reads as Standard, not Unclear.
/// </summary>
public enum InvoiceType
{
    Standard = 0,

    Credit = 1,

    Partial = 2,

    Advance = 3,

    Final = 4,

    Correction = 5,

    SelfBilled = 6,

    Unclear = 7,

    GeneralFinalWithoutPrepayments = 8,

    GeneralFinalWithPrepayments = 9,

    GeneralPartialCompleted = 10,

    GeneralAdvanceUnpaid = 11,

    GeneralAdvanceReceived = 12
}

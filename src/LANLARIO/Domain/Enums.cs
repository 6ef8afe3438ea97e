/*
 * Defines four enums for extracted invoice data: a field's status, where its evidence came from,
 * how it was detected, and the invoice type. Each enum has a few numbered values, then alias names
 * that reuse those numbers. An alias therefore compares equal to its target, converts to the same
 * integer, and Enum.Parse of its name gives the same value. Because values repeat, a switch can
 * have only one case label per value, and turning a value back into text may give any name that
 * shares it.
 */
namespace LANLARIO.Domain;

/// <summary>
/// The zero value is Unknown, so default(FieldStatus) and an unset field read as Unknown.
/// </summary>
public enum FieldStatus
{
    Unknown = 0,
    Detected = 1,
    Confirmed = 2,
    NeedsReview = 3,
    Missing = 4,
    Invalid = 5,

    // Other spellings the parts use for the same states.
    NotFound = Missing,
    MissingRequired = Missing,
    Absent = Missing,
    NeedsManualInput = Missing,
    Ambiguous = NeedsReview,
    Uncertain = NeedsReview,
    LowConfidence = NeedsReview,
    RequiresReview = NeedsReview,
    MissingEvidence = NeedsReview,
    CandidateOnly = NeedsReview,
    Unresolved = NeedsReview,
    GeometryOnly = NeedsReview,
    Conflicting = Invalid,
    Conflict = Invalid,
    Conflicted = Invalid,
    Contradicted = Invalid,
    Expired = Invalid,
    Failed = Invalid,
    InvalidFormat = Invalid,
    Declined = Invalid,
    Rejected = Invalid,
    ManualConfirmed = Confirmed,
    ConfirmedByHuman = Confirmed,
    ExtractedWithHighConfidence = Confirmed,
    Verified = Confirmed,
    /// <summary>
    /// HumanCorrected equals Detected (1), not Confirmed (2).
    /// </summary>
    HumanCorrected = Detected,
    Extracted = Detected,
    Inferred = Detected,
    Found = Detected,
    Supported = Detected,
    Accepted = Detected,
    AutoFilled = Detected
}

/// <summary>
/// The zero value is PdfText, so default(EvidenceType) reads as PDF text.
/// </summary>
public enum EvidenceType
{
    PdfText = 0,
    OcrText = 1,
    Calculated = 2,
    UserInput = 3,

    // Other spellings the parts use for the same sources.
    Text = PdfText,
    NativeTextSpan = PdfText,
    Native = PdfText,
    NativeText = PdfText,
    DigitalText = PdfText,
    ExactText = PdfText,
    TextSpan = PdfText,
    /// <summary>
    /// Mixed is stored as 0, so once assigned it cannot be told apart from PdfText.
    /// </summary>
    Mixed = PdfText,
    Ocr = OcrText,
    OcrElement = OcrText,
    OcrBlock = OcrText,
    OcrEvidence = OcrText,
    RasterOcr = OcrText,
    Derived = Calculated
}

/// <summary>
/// The zero value is Unknown, so an unset method reads as Unknown.
/// </summary>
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
    UserInput = 11,

    // Other spellings the parts use for the same methods.
    RuleBased = Regex,
    Rule = Regex,
    TextRule = Regex,
    Pattern = Regex,
    RegexAndRuleBased = Regex,
    DeterministicRule = Regex,
    Heuristic = Keyword,
    LocalProfile = Template,
    ProfileHeuristic = Template,
    SelectableTextParser = PdfText,
    PdfTextOrder = PdfText,
    TableLayout = TableExtraction,
    TableMapping = TableExtraction,
    ItemLineRecognition = TableExtraction,
    LayoutSegmentation = GeometricLayout,
    GeometricInference = GeometricLayout,
    Structure = GeometricLayout,
    Inference = Calculated,
    Inferred = Calculated,
    AccountingEquation = Calculated,
    LineItemSum = Calculated,
    Derived = Calculated,
    /// <summary>
    /// Validated equals SemanticModel (9) and HumanAttestation equals UserInput (11).
    /// </summary>
    Validated = SemanticModel,
    HumanAttestation = UserInput
}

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

    /// <summary>
    /// Values 8 to 12 are separate members, not aliases of Final, Partial or Advance.
    /// </summary>
    GeneralFinalWithoutPrepayments = 8,

    GeneralFinalWithPrepayments = 9,

    GeneralPartialCompleted = 10,

    GeneralAdvanceUnpaid = 11,

    GeneralAdvanceReceived = 12,

    // Other spellings the parts use for the same types.
    GeneralInvoice = Standard,
    Vat = Standard,
    GeneralFinalInvoice = GeneralFinalWithoutPrepayments,
    ReceivedPaymentStatement = GeneralFinalWithPrepayments,
    AdvanceInvoice = GeneralAdvanceUnpaid,
    PartialInvoice = GeneralPartialCompleted,
    ReceivedAdvanceInvoice = GeneralAdvanceReceived,
    CorrectedInvoice = Correction,
    SelfBilledInvoice = SelfBilled,
    PartialConstructionInvoice = Partial,
    CreditNote = Credit,
    /// <summary>
    /// Unknown equals Unclear (7), but default(InvoiceType) is Standard (0), so an unset type reads
    /// as Standard.
    /// </summary>
    Unknown = Unclear,
    // The extractors' type labels: reverse charge and immediate invoices are standard invoices,
    // reverse-charge credits are credit notes, and Other is the undecided type.
    ReverseCharge = Standard,
    Immediate = Standard,
    ReverseChargeCredit = Credit,
    CreditReverseCharge = Credit,
    Other = Unclear
}

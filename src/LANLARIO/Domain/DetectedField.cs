/*
 * Holds one detected value together with its clamped confidence, review status, detection method,
 * source text and evidence, and can also represent a field with no value at all. Instances are
 * immutable: WithUserValue and Confirm return new copies with confidence 1 and Confirmed status.
 * The static Detected helpers build the common Invalid, Missing and PDF-text cases.
 */
namespace LANLARIO.Domain;

/// <summary>
/// A detected value with source evidence.
/// </summary>
public sealed record DetectedField<T>
{
    /// <summary>
    /// Stored as object so the valueless state can leave it null without needing default(T); the
    /// Value getter casts it back.
    /// </summary>
    private readonly object? _value;

    public DetectedField(
        T value,
        double confidence,
        FieldStatus status,
        DetectionMethod detectionMethod,
        string? originalText = null,
        IReadOnlyList<EvidenceReference>? evidence = null,
        bool userConfirmed = false,
        string? businessTermId = null)
    {
        _value = value;
        HasValue = true;
        // Out-of-range inputs are pinned, so 1.4 becomes 1.0 and -0.2 becomes 0.
        Confidence = Math.Clamp(confidence, 0d, 1d);
        Status = status;
        DetectionMethod = detectionMethod;
        OriginalText = originalText;
        // A null list becomes empty, so Evidence is never null.
        Evidence = evidence ?? [];
        UserConfirmed = userConfirmed;
        BusinessTermId = businessTermId;
    }

    /// <summary>
    /// Builds the valueless state and is reached only through WithoutValue.
    /// </summary>
    private DetectedField(
        double confidence,
        FieldStatus status,
        DetectionMethod detectionMethod,
        string? originalText,
        IReadOnlyList<EvidenceReference>? evidence,
        bool userConfirmed,
        string? businessTermId)
    {
        HasValue = false;
        Confidence = Math.Clamp(confidence, 0d, 1d);
        Status = status;
        DetectionMethod = detectionMethod;
        OriginalText = originalText;
        Evidence = evidence ?? [];
        UserConfirmed = userConfirmed;
        BusinessTermId = businessTermId;
    }

    public bool HasValue { get; }

    /// <summary>
    /// Throws when HasValue is false, so callers must check HasValue before reading.
    /// </summary>
    public T Value
    {
        get
        {
            if (!HasValue)
                throw new InvalidOperationException("Detected field has no value.");

            return (T)_value!;
        }
    }

    /// <summary>
    /// Replaces the record-generated member printer, which would read Value and throw for valueless
    /// fields; here Value is printed only when HasValue is true.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("HasValue = ").Append(HasValue);
        if (HasValue)
            builder.Append(", Value = ").Append(Value);
        builder.Append(", Confidence = ").Append(Confidence);
        builder.Append(", Status = ").Append(Status);
        builder.Append(", DetectionMethod = ").Append(DetectionMethod);
        builder.Append(", OriginalText = ").Append(OriginalText);
        builder.Append(", Evidence = ").Append(Evidence);
        builder.Append(", UserConfirmed = ").Append(UserConfirmed);
        builder.Append(", BusinessTermId = ").Append(BusinessTermId);
        return true;
    }

    public double Confidence { get; }
    public FieldStatus Status { get; }
    public DetectionMethod DetectionMethod { get; }
    public string? OriginalText { get; }
    public IReadOnlyList<EvidenceReference> Evidence { get; }
    public bool UserConfirmed { get; }
    public string? BusinessTermId { get; }

    /// <summary>
    /// Works whether or not this field had a value, and keeps the original text, evidence and
    /// business term while switching the method to UserInput.
    /// </summary>
    public DetectedField<T> WithUserValue(T value) => new(
        value,
        confidence: 1.0,
        status: FieldStatus.Confirmed,
        DetectionMethod.UserInput,
        originalText: OriginalText,
        evidence: Evidence,
        userConfirmed: true,
        businessTermId: BusinessTermId);

    /// <summary>
    /// Keeps the value and the detection method. A valueless field such as Missing is returned
    /// unchanged, because there is nothing to confirm.
    /// </summary>
    public DetectedField<T> Confirm() =>
        HasValue
            ? new(
                Value,
                confidence: 1.0,
                FieldStatus.Confirmed,
                DetectionMethod,
                originalText: OriginalText,
                evidence: Evidence,
                userConfirmed: true,
                businessTermId: BusinessTermId)
            : this;

    /// <summary>
    /// UserConfirmed is always false here.
    /// </summary>
    public static DetectedField<T> WithoutValue(
        FieldStatus status,
        DetectionMethod detectionMethod = DetectionMethod.Unknown,
        double confidence = 0,
        string? originalText = null,
        IReadOnlyList<EvidenceReference>? evidence = null,
        string? businessTermId = null) => new(
            confidence,
            status,
            detectionMethod,
            originalText,
            evidence,
            userConfirmed: false,
            businessTermId);
}

/// <summary>
/// Invalid keeps the unparsed source text with zero confidence, while Missing carries no text,
/// evidence or method.
/// </summary>
public static class Detected
{
    /// <summary>
    /// Invalid has to be explicit.
    /// </summary>
    public static DetectedField<T> Invalid<T>(string originalText, DetectionMethod detectionMethod = DetectionMethod.Unknown, string? businessTermId = null) =>
        DetectedField<T>.WithoutValue(
            FieldStatus.Invalid,
            detectionMethod,
            confidence: 0,
            originalText: originalText,
            businessTermId: businessTermId);

    /// <summary>
    /// Missing has to be explicit too.
    /// </summary>
    public static DetectedField<T> Missing<T>(string? businessTermId = null) =>
        DetectedField<T>.WithoutValue(FieldStatus.Missing, businessTermId: businessTermId);

    /// <summary>
    /// The status uses the raw confidence before it is clamped: 0.9 gives Detected, 0.85 gives
    /// NeedsReview, and 1.2 gives Detected and is stored as 1.0.
    /// </summary>
    public static DetectedField<T> PdfText<T>(
        T value,
        double confidence,
        string originalText,
        EvidenceReference evidence,
        string? businessTermId = null) =>
        new(
            value,
            confidence,
            confidence >= 0.9 ? FieldStatus.Detected : FieldStatus.NeedsReview,
            DetectionMethod.PdfText,
            originalText,
            [evidence],
            businessTermId: businessTermId);
}

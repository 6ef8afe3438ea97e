namespace LANLARIO.Application;

/// <summary>
/// Value patterns of local mapping profiles. The patterns are not in the project; each holds its own
/// name, which as a pattern matches only that literal text.
/// </summary>
internal static class RegexPatterns
{
    public const string InvoiceNumber = nameof(InvoiceNumber);
    public const string InvoiceDate = nameof(InvoiceDate);
    public const string ConversionRate = nameof(ConversionRate);
    public const string DueDateProse = nameof(DueDateProse);
}

/// <summary>
/// Generated literal table. Its contents are not in the project; each slot holds its own name.
/// </summary>
internal static class GeneratedSource
{
    public static readonly string[] Literals = Enumerable.Range(0, 21).Select(index => nameof(Literals) + index).ToArray();
}

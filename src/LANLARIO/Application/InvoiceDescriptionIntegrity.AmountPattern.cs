namespace LANLARIO.Application;

public static partial class InvoiceDescriptionIntegrity
{
    /// <summary>
    /// The amount pattern is not in the project; it holds its own name, which as a pattern matches
    /// only that literal text.
    /// </summary>
    private const string AmountPattern = nameof(AmountPattern);
}

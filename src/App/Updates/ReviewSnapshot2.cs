using LANLARIO.Contracts;

namespace App.Updates;

/// <summary>
/// The confirmed state of a review: the analysed document (compared by reference) and the form
/// values that were confirmed for it.
/// </summary>
internal sealed record ReviewSnapshot2(DocumentAnalysis Document, IReadOnlyDictionary<string, string> Values)
{
    public DocumentAnalysis GetDocument() => Document;
    public IReadOnlyDictionary<string, string> GetValues() => Values;
}

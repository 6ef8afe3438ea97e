/*
 * Holds one text line with an identifier, a page number and its position.
 */
namespace LANLARIO.Extraction;

public sealed record SemanticSource(string Id, int Page, double Left, double Top, double Right, string Text);

/*
 * Immutable record pairing a document identifier with two hash strings and a version string.
 */
namespace LANLARIO.Domain;

public sealed record PaymentStatementBinding(string DocumentId, string SourceHash, string ContentHash, string Version);

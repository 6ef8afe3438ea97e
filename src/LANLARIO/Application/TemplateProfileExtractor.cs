/*
 * Records a page-level text source carrying a confidence, which it turns into an evidence
 * reference, and a hashed text anchor tied to a page role.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed record ProfileSource(int PageNumber, NormalizedBoundingBox Bounds, string Text, EvidenceType Type, double Confidence)
{
    public EvidenceReference Evidence => new(PageNumber, Bounds, Text, Type);
    public override string ToString() => $"{PageNumber}:{Text}";
}

public sealed record ProfileAnchor(ProfilePageRole PageRole, int PageNumber, NormalizedBoundingBox Bounds, string TextHash, string Text);

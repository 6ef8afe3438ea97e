/*
 * Describes a page region as four fractions, and Clamp pins each one into [0, 1].
 */
namespace LANLARIO.Domain;

/// <summary>
/// Normalized bounds: Left/Top/Width/Height are in [0, 1].
/// </summary>
public readonly record struct NormalizedBoundingBox(
    double Left,
    double Top,
    double Width,
    double Height)
{
    /// <summary>
    /// Each component is clamped on its own, so Left 0.9 with Width 0.5 stays unchanged.
    /// </summary>
    public NormalizedBoundingBox Clamp() =>
        new(
            Left: Math.Clamp(Left, 0d, 1d),
            Top: Math.Clamp(Top, 0d, 1d),
            Width: Math.Clamp(Width, 0d, 1d),
            Height: Math.Clamp(Height, 0d, 1d));
}

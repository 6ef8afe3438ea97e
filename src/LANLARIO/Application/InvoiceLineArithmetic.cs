/*
 * Checks, with exact rational arithmetic, that quantity times price divided by the price basis is
 * within 0.02 of the original net amount minus charge plus discount.
 */
using System.Numerics;

namespace LANLARIO.Application;

public static class InvoiceLineArithmetic
{
    public static bool MatchesOriginal(decimal quantity, decimal price, decimal basis,
        decimal discount, decimal charge, decimal originalNet)
    {
        // A zero or negative basis fails outright, which also keeps the scale below positive.
        if (basis <= 0) return false;
        var quantityFraction = Decompose(quantity);
        var priceFraction = Decompose(price);
        var basisFraction = Decompose(basis);
        // This subtraction and addition use decimal arithmetic, which throws OverflowException
        // when the result is out of range.
        var adjustedNet = Decompose(originalNet - charge + discount);
        // Cross-multiplying gives difference/scale = |adjusted − q·p/b|. Example: quantity 3,
        // price 1.99, basis 1, net 5.98 leaves a gap of 0.01, so the check passes; net 6.00 leaves
        // 0.03, so it fails.
        var difference = BigInteger.Abs(
            adjustedNet.Numerator * basisFraction.Numerator * quantityFraction.Denominator * priceFraction.Denominator
            - quantityFraction.Numerator * priceFraction.Numerator * adjustedNet.Denominator * basisFraction.Denominator);
        var scale = adjustedNet.Denominator * basisFraction.Numerator * quantityFraction.Denominator * priceFraction.Denominator;
        return difference * 50 <= scale;
    }

    private static (BigInteger Numerator, BigInteger Denominator) Decompose(decimal value)
    {
        var bits = decimal.GetBits(value);
        // Rebuilds the 96-bit integer from the three low words; the sign is taken from bit 31 of
        // the flags word and the power-of-ten scale from bits 16 to 23. For example, 1.25 becomes
        // (125, 100).
        var numerator = (BigInteger)(uint)bits[0] | ((BigInteger)(uint)bits[1] << 32) | ((BigInteger)(uint)bits[2] << 64);
        if (bits[3] < 0) numerator = -numerator;
        return (numerator, BigInteger.Pow(10, (bits[3] >> 16) & 0xff));
    }
}

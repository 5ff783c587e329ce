/*
 * Fixed-point maths on CTooFloat, worked on its raw integer m_f, with a few Unity float helpers
 * beside them. The hard functions are built from one another: Pow goes through Exp(Ln(a) * b),
 * PreciseAcos through Atan2 and Sqrt, and GetPreciseCos through GetPreciseSin. Ln and Exp share
 * the m_Ln2 constant, and no method keeps any other state.
 */
using System;
using UnityEngine;

// The framework's maths on CTooFloat (deterministic: integer algorithms only) and a few float helpers.
internal static class CMath
{
    /// <summary>
    /// Radians to degrees, for the Quaternion.Euler calls of MatrixRotationX and MatrixRotationY.
    /// </summary>
    internal const float    es_ToDegFactor      = 180f / Mathf.PI;
    internal const float    es_FromDegFactor    = Mathf.PI / 180f;
    internal const float    ex_pi_div2          = Mathf.PI / 2f;

    private static readonly CTooFloat m_Ln2     = CTooFloat.Raw(2977044472L);    // ln(2) * 2^32

    // ---------------------------------------------------------------------------------------------
    internal static CTooFloat Abs(CTooFloat a)      { return a.m_f < 0 ? -a : a; }
    /// <summary>
    /// Zero counts as positive here, so Sign(0) is 1, not 0.
    /// </summary>
    internal static CTooFloat Sign(CTooFloat a)     { return a.m_f < 0 ? -CTooFloat.m_1 : CTooFloat.m_1; }
    internal static CTooFloat Min(CTooFloat a, CTooFloat b) { return a < b ? a : b; }
    internal static CTooFloat Max(CTooFloat a, CTooFloat b) { return a > b ? a : b; }

    /// <summary>
    /// Min is tested first, so if Min is greater than Max, a value below Min still returns Min.
    /// </summary>
    internal static T Clamp<T>(T Value, T Min, T Max) where T : IComparable<T>
    {
        if (Value.CompareTo(Min) < 0) return Min;
        if (Value.CompareTo(Max) > 0) return Max;
        return Value;
    }

    internal static CTooFloat Clamp(CTooFloat Value, CTooFloat Min, CTooFloat Max) { return Value < Min ? Min : (Value > Max ? Max : Value); }
    internal static CTooFloat Clamp01(CTooFloat Value) { return Clamp(Value, CTooFloat.m_0, CTooFloat.m_1); }
    /// <summary>
    /// The test is on the squared distance, so the vectors must lie within 1e-5 of each other.
    /// </summary>
    internal static bool    Approximately(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }

    internal static CTooFloat Squared(CTooFloat a)  { return a * a; }
    internal static float   Squared(float a)        { return a * a; }
    internal static int     SquaredI(int a)         { return a * a; }
    /// <summary>
    /// Zero is not negative, so SameSign(0, 5) is true and SameSign(0, -5) is false.
    /// </summary>
    internal static bool    SameSign(CTooFloat a, CTooFloat b) { return (a.m_f < 0) == (b.m_f < 0); }
    internal static bool    OppSign(CTooFloat a, CTooFloat b)  { return !SameSign(a, b); }

    // Lerp(a, b, t) = a + (b - a) * t
    internal static CTooFloat Lerp(CTooFloat a, CTooFloat b, CTooFloat t) { return a + (b - a) * t; }

    // t in [-1, 1]: towards Min when negative, towards Max when positive
    internal static CTooFloat DoubleLerp(CTooFloat Value, CTooFloat Min, CTooFloat Max, CTooFloat t)
    {
        // For example, t = -0.5 gives the point halfway from Value to Min.
        return t < 0 ? Lerp(Value, Min, -t) : Lerp(Value, Max, t);
    }

    internal static int     Ceil(CTooFloat a)
    {
        // The arithmetic shift floors towards minus infinity, and adding one when any fraction bit
        // is set gives the ceiling for negatives too: -1.5 floors to -2, has fraction bits set,
        // and gives -1.
        long i = a.m_f >> CTooFloat.es_Dec;
        return (int)((a.m_f & (CTooFloat.es_One - 1)) != 0 ? i + 1 : i);
    }

    // Always positive result, for a positive Divisor
    internal static int     Modulo(int Value, int Divisor)
    {
        // C#'s % keeps the dividend's sign: Modulo(-7, 3) gets -1 here and returns 2.
        int r = Value % Divisor;
        return r < 0 ? r + Divisor : r;
    }

    // Result in [-Divisor/2, Divisor/2[
    internal static float   SignedModulo(float Value, float Divisor)
    {
        // Shifting by half the Divisor before the modulo centres the range: SignedModulo(-190,
        // 360) gets -10, wraps it to 350, and returns 170.
        float r = (Value + Divisor / 2f) % Divisor;
        if (r < 0f) r += Divisor;
        return r - Divisor / 2f;
    }

    /// <summary>
    /// Floor of log2, found by counting shifts: 10 shifts to 5, 2 and 1, so the result is 3. Values
    /// of 1 or less, negatives included, give 0.
    /// </summary>
    internal static int     Log2Int(int Value)
    {
        int n = 0;
        while ((Value >>= 1) > 0) n++;
        return n;
    }

    // Moves Value towards Target by Step at most
    internal static void    StepTo(ref CTooFloat Value, CTooFloat Target, CTooFloat Step)
    {
        // When Value already equals Target, the else branch's Max returns Target unchanged.
        if (Value < Target) Value = Min(Value + Step, Target);
        else Value = Max(Value - Step, Target);
    }

    // Square root (exact integer root of the 64.64 square)
    internal static CTooFloat Sqrt(CTooFloat a)
    {
        // If execution carries on past the check, a negative value returns zero at the next line.
        CAssert.Check(a.m_f >= 0, "Sqrt of a negative number");
        if (a.m_f <= 0) return CTooFloat.m_0;
        // Shifting the raw value left by es_Dec more fraction bits makes the integer root of n the
        // raw result.
        UInt128 n = (UInt128)(ulong)a.m_f << CTooFloat.es_Dec;
        // Starts from a power of two at or above the root. Newton's steps from above only
        // decrease, so the first step that stops decreasing leaves the floor of the root.
        UInt128 x = (UInt128)1 << ((128 - (int)UInt128.LeadingZeroCount(n)) / 2 + 1);
        while (true)
        {
            UInt128 y = (x + n / x) >> 1;
            if (y >= x) break;
            x = y;
        }
        return CTooFloat.Raw((long)x);
    }

    // Natural logarithm, through log2 bit by bit
    internal static CTooFloat Ln(CTooFloat a)
    {
        CAssert.Check(a.m_f > 0, "Ln of a negative number");
        // Non-positive input returns a very large negative value in place of minus infinity.
        if (a.m_f <= 0) return CTooFloat.Raw(long.MinValue / 2);
        long x = a.m_f;
        long ip = 0;
        // Scales x into [1, 2) and counts the power of two in ip: for 8, three halvings give ip =
        // 3 and a fraction of 0.
        while (x >= 2 * CTooFloat.es_One) { x >>= 1; ip++; }
        while (x < CTooFloat.es_One) { x <<= 1; ip--; }
        long frac = 0;
        for (int b = CTooFloat.es_Dec - 1; b >= 0; b--)
        {
            // Squaring x in [1, 2) gives [1, 4). A result of 2 or more means this bit of log2 is
            // 1, and halving brings x back into range for the next bit.
            x = (long)(((Int128)x * x) >> CTooFloat.es_Dec);
            if (x >= 2 * CTooFloat.es_One) { x >>= 1; frac |= 1L << b; }
        }
        return CTooFloat.Raw((ip << CTooFloat.es_Dec) + frac) * m_Ln2;
    }

    // e^a, by range reduction to 2^k * e^r and a series
    internal static CTooFloat Exp(CTooFloat a)
    {
        // The shift floors, also for negative a, so r at the next line falls in [0, ln 2). For a =
        // 1, k = 1 and r is about 0.307.
        long k = (a / m_Ln2).m_f >> CTooFloat.es_Dec;
        CTooFloat r = a - m_Ln2 * (int)k;
        CTooFloat sum = CTooFloat.m_1, term = CTooFloat.m_1;
        // Taylor series of e^r, stopping after 19 terms or once a term rounds to zero. For r of
        // about 0.307 the sum is about 1.359, and shifting left by k = 1 gives about 2.718.
        for (int i = 1; i < 20 && term.m_f != 0; i++)
        {
            term = term * r / i;
            sum += term;
        }
        // Large k saturates. At k of -64 or below, zero is returned, because C# masks a long shift
        // count to its low six bits.
        if (k >= 31) return CTooFloat.Raw(long.MaxValue);
        if (k <= -64) return CTooFloat.m_0;
        return CTooFloat.Raw(k >= 0 ? sum.m_f << (int)k : sum.m_f >> (int)-k);
    }

    internal static CTooFloat Pow(CTooFloat a, CTooFloat b)
    {
        // Any base to the power zero is 1, including 0; a base of zero or below returns 0 for
        // every other exponent.
        if (b.m_f == 0) return CTooFloat.m_1;
        if (a.m_f <= 0) return CTooFloat.m_0;
        return Exp(Ln(a) * b);
    }

    /// <summary>
    /// Flooring the base at Min keeps Mathf.Pow from getting a negative base, which gives NaN for a
    /// fractional exponent.
    /// </summary>
    internal static float   PowMin(float a, float b, float Min) { return Mathf.Pow(Mathf.Max(a, Min), b); }

    // Angles below are in the game's units: 4096 = one turn
    internal static CTooFloat GetPreciseSin(CTooFloat Angle)
    {
        long turn = (long)CTooFloat.es_NbSin << CTooFloat.es_Dec;
        // Wraps the angle into one positive turn.
        long m = Angle.m_f % turn;
        if (m < 0) m += turn;
        bool neg = false;
        // sin(x + pi) = -sin(x): the second half-turn reuses the first with the sign flipped.
        if (m >= turn / 2) { m -= turn / 2; neg = true; }
        // sin(pi - x) = sin(x): reflecting about the quarter turn leaves m in [0, quarter turn],
        // where the series converges fastest.
        if (m > turn / 4) m = turn / 2 - m;
        // Converts turn units to radians in [0, pi/2]. For Angle 3072, m becomes 1024 with neg
        // set, x is pi/2, and the result is -1.
        CTooFloat x = CTooFloat.Raw(m) * CTooFloat.m_Pi / (CTooFloat.es_NbSin / 2);
        CTooFloat x2 = x * x, term = x, sum = x;
        // Each term is the previous one times -x^2/((2i)(2i+1)), which gives the odd powers of the
        // sine series.
        for (int i = 1; i < 12; i++)
        {
            term = -term * x2 / ((2 * i) * (2 * i + 1));
            sum += term;
        }
        return neg ? -sum : sum;
    }

    /// <summary>
    /// cos(a) = sin(a + a quarter turn).
    /// </summary>
    internal static CTooFloat GetPreciseCos(CTooFloat Angle) { return GetPreciseSin(Angle + CTooFloat.es_NbSin / 4); }

    // Atan2 in radians
    internal static CTooFloat Atan2(CTooFloat y, CTooFloat x)
    {
        // Atan2(0, 0) is defined as 0 here rather than dividing by zero.
        if (x.m_f == 0 && y.m_f == 0) return CTooFloat.m_0;
        CTooFloat ax = Abs(x), ay = Abs(y);
        // With |y| > |x| the ratio is inverted and atan(t) = pi/2 - atan(1/t) is used at the swap
        // step, so t never exceeds 1.
        bool swap = ay > ax;
        CTooFloat t = swap ? ax / ay : ay / ax;         // in [0, 1]
        // atan(t) = 2 * atan(t / (1 + sqrt(1 + t^2))) brings t under tan(pi/8), then a series
        CTooFloat u = t / (1 + Sqrt(1 + t * t));
        CTooFloat u2 = u * u, term = u, sum = u;
        // Series of atan(u): term carries the alternating sign and the odd power of u, and is
        // divided by 2i + 1 as it is added.
        for (int i = 1; i < 16; i++)
        {
            term = -term * u2;
            sum += term / (2 * i + 1);
        }
        CTooFloat r = sum * 2;
        if (swap) r = CTooFloat.m_Pi / 2 - r;
        // Quadrants: x < 0 mirrors the angle to pi - r and y < 0 negates it. (-1, -1) gives pi/4,
        // then 3pi/4, then -3pi/4; y = 0 with x < 0 gives pi.
        if (x.m_f < 0) r = CTooFloat.m_Pi - r;
        return y.m_f < 0 ? -r : r;
    }

    // Acos, in the game's angle units (4096 = one turn)
    internal static CTooFloat PreciseAcos(CTooFloat a)
    {
        // Clamping keeps 1 - a*a from going negative in Sqrt.
        a = Clamp(a, -CTooFloat.m_1, CTooFloat.m_1);
        CTooFloat Rad = Atan2(Sqrt(1 - a * a), a);
        // Radians in [0, pi] to turn units, where pi is half a turn: a = 0 gives pi/2, a quarter
        // turn.
        return Rad * (CTooFloat.es_NbSin / 2) / CTooFloat.m_Pi;
    }

    internal static Matrix4x4 MatrixRotationX(float Angle)
    {
        return Matrix4x4.Rotate(Quaternion.Euler(Angle * es_ToDegFactor, 0f, 0f));
    }

    internal static Matrix4x4 MatrixRotationY(float Angle)
    {
        return Matrix4x4.Rotate(Quaternion.Euler(0f, Angle * es_ToDegFactor, 0f));
    }

    /// <summary>
    /// Unity's result is in degrees, unlike this class's other angle helpers.
    /// </summary>
    internal static float SignedAngle(Vector3 From, Vector3 To, Vector3 Axis) { return Vector3.SignedAngle(From, To, Axis); }

    // Clamps to [-Max, Max], easing off the values beyond Damping*Max
    internal static float SignedDampedClamp(float Value, float Max, float Damping)
    {
        float a = Mathf.Abs(Value), Knee = Max * Damping;
        // Values past the knee approach Max exponentially and never exceed it: with Max 10 and
        // Damping 0.5, the knee is 5 and 10 maps to about 8.16. The 1e-6 floor avoids division by
        // zero when Damping is 1.
        if (a > Knee) a = Knee + (Max - Knee) * (1f - Mathf.Exp(-(a - Knee) / Mathf.Max(Max - Knee, 1e-6f)));
        return Mathf.Sign(Value) * a;
    }

    internal static bool    ParseFloat(string Text, ref float Value)
    {
        float f;
        // The invariant culture reads "1.5" the same under any locale; on failure Value is left
        // untouched.
        if (!float.TryParse(Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) return false;
        Value = f;
        return true;
    }

    internal static float   ParseFloat(string Text)
    {
        float f = 0;
        ParseFloat(Text, ref f);
        // Returns 0 when the text does not parse.
        return f;
    }

    // 33.Pc(): 33 percent; 36.Pm(): 36 per mille; 60.Pmo(): 60 per ten thousand
    internal static CTooFloat Pc(this int Percent) { return CTooFloat.Pc(Percent); }
    internal static CTooFloat Pm(this int PerMille) { return CTooFloat.Pm(PerMille); }
    /// <summary>
    /// Shifting before dividing keeps the fraction bits, and the long cast keeps the shift from
    /// overflowing an int: 60 gives 0.006.
    /// </summary>
    internal static CTooFloat Pmo(this int PerTenThousand) { return CTooFloat.Raw(((long)PerTenThousand << CTooFloat.es_Dec) / 10000); }
}

/*
 * Stores m_f as the value times 2^32, so 1.5 is held as 6442450944. Values come in through Fi, Pc
 * and Pm (exact integer fractions), Parse (decimal text) and FromDouble (floats and doubles,
 * range-checked), and go out through GetInt, GetDouble or GetFloatChecked. Sin and Cos read a
 * table that only LoadSin fills, so LoadSin has to run before either is used. Products and
 * quotients are widened to Int128 so the intermediate value can't overflow before it is shifted
 * back.
 */
using System;
using UnityEngine;

// The framework's deterministic number: a 32.32 fixed point held in a long, so that demos and online
// play compute the same results on every machine. Units are the game's (centimetres, seconds...).
internal struct CTooFloat : IComparable<CTooFloat>
{
    internal const int      es_Dec          = 32;
    /// <summary>
    /// 1.0 in raw form, 2^32 = 4294967296.
    /// </summary>
    internal const long     es_One          = 1L << es_Dec;
    /// <summary>
    /// Sin and Cos wrap angles by masking with es_NbSin - 1, which works only because this is a
    /// power of two.
    /// </summary>
    internal const int      es_NbSin        = 4096;         // angles: 4096 = one turn

    internal long           m_f;

    internal static readonly CTooFloat  m_0         = Fi(0);
    internal static readonly CTooFloat  m_1         = Fi(1);
    internal static readonly CTooFloat  m_2         = Fi(2);
    internal static readonly CTooFloat  m_Half      = Raw(es_One / 2);
    internal static readonly CTooFloat  m_Quarter   = Raw(es_One / 4);
    /// <summary>
    /// Pc truncates, so 1% is (1 &lt;&lt; 32) / 100 = 42949672 raw, slightly under 0.01.
    /// </summary>
    internal static readonly CTooFloat  m_1percent  = Pc(1);
    /// <summary>
    /// The smallest step there is: 2^-32.
    /// </summary>
    internal static readonly CTooFloat  m_Epsilon   = Raw(1);
    internal static readonly CTooFloat  m_Pi        = Raw(13493037705L);   // pi * 2^32

    private static long[]   m_SinTable;

    // ---------------------------------------------------------------------------------------------
    internal CTooFloat(int Value)       { m_f = (long)Value << es_Dec; }
    internal CTooFloat(long Raw)        { m_f = Raw; }      // the raw value, as a demo stores it
    internal CTooFloat(string Text)     { m_f = Parse(Text).m_f; }

    internal static CTooFloat Raw(long f)       { CTooFloat r; r.m_f = f; return r; }
    internal static CTooFloat Fi(int Value)     { return Raw((long)Value << es_Dec); }
    /// <summary>
    /// Pc(50) gives (50 &lt;&lt; 32) / 100 = 2147483648, which is exactly 0.5. Integer division
    /// truncates toward zero for negative percents too.
    /// </summary>
    internal static CTooFloat Pc(int Percent)   { return Raw(((long)Percent << es_Dec) / 100); }
    internal static CTooFloat Pc(CTooFloat Percent) { return Percent / 100; }
    internal static CTooFloat Pm(int PerMille)  { return Raw(((long)PerMille << es_Dec) / 1000); }
    internal static CTooFloat Percent(int Hundredths) { return Raw(((long)Hundredths << es_Dec) / 100); }
    internal static CTooFloat NewChecked(float Value) { return FromDouble(Value); }

    private static CTooFloat FromDouble(double Value)
    {
        // Keeping |Value| below 2^31 keeps Value * 2^32 inside a long. Math.Round rounds halves to
        // even by default.
        CAssert.Check(!double.IsNaN(Value) && Math.Abs(Value) < 2147483648.0, "CTooFloat out of range");
        return Raw((long)Math.Round(Value * es_One));
    }

    // Parses "12", "-3.25" or "1.5e2" exactly (decimal digits, no float rounding)
    internal static CTooFloat Parse(string Text)
    {
        decimal d;
        // A decimal keeps text like "0.1" exact until the multiply by 2^32, so only the last step
        // rounds. Text that doesn't parse gives a warning and zero.
        if (!decimal.TryParse(Text.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
        {
            Debug.LogWarningFormat("Warning: '{0}' is not a number\n", Text);
            return m_0;
        }
        return Raw((long)Math.Round(d * es_One));
    }

    // ---------------------------------------------------------------------------------------------
    internal float  GetFloatChecked()   { return (float)((double)m_f / es_One); }
    internal static float GetFloatChecked(CTooFloat Value) { return Value.GetFloatChecked(); }
    internal double GetDouble()         { return (double)m_f / es_One; }
    /// <summary>
    /// Truncates toward zero: for -1.5 the raw value is negated, shifted to 1, then negated to -1,
    /// where a plain &gt;&gt; would floor to -2.
    /// </summary>
    internal int    GetInt()            { return (int)(m_f >= 0 ? m_f >> es_Dec : -(-m_f >> es_Dec)); }
    /// <summary>
    /// Rounds halves away from zero (2.5 gives 3, -2.5 gives -3). The result is a whole number even
    /// though its type is double.
    /// </summary>
    internal double GetIntRounded()     { return (int)(m_f >= 0 ? (m_f + es_One / 2) >> es_Dec : -((-m_f + es_One / 2) >> es_Dec)); }
    internal CTooFloat Abs()            { return m_f < 0 ? Raw(-m_f) : this; }
    internal CTooFloat Squared()        { return this * this; }
    public int CompareTo(CTooFloat Other) { return m_f.CompareTo(Other.m_f); }
    /// <summary>
    /// On a tie Min and Max return a.
    /// </summary>
    internal static CTooFloat Min(CTooFloat a, CTooFloat b) { return a.m_f <= b.m_f ? a : b; }
    internal static CTooFloat Max(CTooFloat a, CTooFloat b) { return a.m_f >= b.m_f ? a : b; }

    /// <summary>
    /// Goes through double, so the text shows the double nearest to the exact 32.32 value.
    /// </summary>
    public override string ToString()  { return GetDouble().ToString(System.Globalization.CultureInfo.InvariantCulture); }
    public override bool Equals(object obj) { return obj is CTooFloat && ((CTooFloat)obj).m_f == m_f; }
    public override int GetHashCode()   { return m_f.GetHashCode(); }

    // Sine table --------------------------------------------------------------------------------
    // Data/Sin.Tab: es_NbSin little-endian longs, sin(2*pi*i/es_NbSin) in 32.32
    internal static void LoadSin(string FileName)
    {
        CTooFile File = CTooFile.Open(FileName, System.IO.FileAccess.Read, false);
        // The file must hold exactly 4096 longs, i.e. 32768 bytes. If it can't be opened, the
        // method returns with the table left as it was.
        CAssert.Check(File != null && File.GetSize() == es_NbSin * 8, "bad sine table");
        if (File == null) return;
        m_SinTable = new long[es_NbSin];
        for (int i = 0; i < es_NbSin; i++) m_SinTable[i] = File.ReadLong();
        File.Close();
    }

    /// <summary>
    /// The mask wraps any angle, negatives included: -1 reads entry 4095.
    /// </summary>
    internal static CTooFloat Sin(int Angle)    { return Raw(m_SinTable[Angle & (es_NbSin - 1)]); }
    /// <summary>
    /// Cosine is sine a quarter turn ahead: Cos(0) reads entry 1024, sin(pi/2).
    /// </summary>
    internal static CTooFloat Cos(int Angle)    { return Raw(m_SinTable[(Angle + es_NbSin / 4) & (es_NbSin - 1)]); }

    // Conversions with the vector types ---------------------------------------------------------
    internal static Vector3 GetVec3(ref SPointTF p) { return new Vector3(p.x.GetFloatChecked(), p.y.GetFloatChecked(), p.z.GetFloatChecked()); }
    internal static Vector3 GetVec3(SPointTF p)     { return GetVec3(ref p); }
    internal static SPointTF GetPosTF(ref Vector3 v) { return new SPointTF(NewChecked(v.x), NewChecked(v.y), NewChecked(v.z)); }
    internal static CPositionF GetPosF(ref SPointTF p) { return new CPositionF(p.x.GetFloatChecked(), p.y.GetFloatChecked(), p.z.GetFloatChecked()); }

    // Operators -----------------------------------------------------------------------------------
    public static implicit operator CTooFloat(int v)      { return Fi(v); }
    public static implicit operator CTooFloat(float v)    { return FromDouble(v); }
    public static implicit operator CTooFloat(double v)   { return FromDouble(v); }
    /// <summary>
    /// The side's m_Side becomes a whole number.
    /// </summary>
    public static explicit operator CTooFloat(CSide s)    { return Fi(s.m_Side); }
    public static explicit operator int(CTooFloat v)      { return v.GetInt(); }
    /// <summary>
    /// Non-zero is true, so if (x) tests x != 0.
    /// </summary>
    public static implicit operator bool(CTooFloat v)     { return v.m_f != 0; }

    public static CTooFloat operator +(CTooFloat a, CTooFloat b) { return Raw(a.m_f + b.m_f); }
    public static CTooFloat operator -(CTooFloat a, CTooFloat b) { return Raw(a.m_f - b.m_f); }
    public static CTooFloat operator -(CTooFloat a)              { return Raw(-a.m_f); }
    public static CTooFloat operator +(CTooFloat a)              { return a; }
    /// <summary>
    /// Adds one whole unit, not m_Epsilon.
    /// </summary>
    public static CTooFloat operator ++(CTooFloat a)             { return Raw(a.m_f + es_One); }
    public static CTooFloat operator --(CTooFloat a)             { return Raw(a.m_f - es_One); }
    public static bool operator !(CTooFloat a)                   { return a.m_f == 0; }
    /// <summary>
    /// For 1.5 * 2: 6442450944 * 8589934592 &gt;&gt; 32 = 12884901888, which is 3.0. The arithmetic
    /// shift floors, so negative products round down by at most one epsilon.
    /// </summary>
    public static CTooFloat operator *(CTooFloat a, CTooFloat b) { return Raw((long)(((Int128)a.m_f * b.m_f) >> es_Dec)); }
    /// <summary>
    /// An int factor has no fraction bits, so the raw value is multiplied directly with no shift.
    /// </summary>
    public static CTooFloat operator *(CTooFloat a, int b)       { return Raw(a.m_f * b); }
    public static CTooFloat operator *(int a, CTooFloat b)       { return Raw(a * b.m_f); }
    /// <summary>
    /// Shifting the dividend up by 32 bits keeps 32 fraction bits in the quotient, which is
    /// truncated toward zero. A zero divisor throws DivideByZeroException.
    /// </summary>
    public static CTooFloat operator /(CTooFloat a, CTooFloat b) { return Raw((long)(((Int128)a.m_f << es_Dec) / b.m_f)); }
    public static CTooFloat operator /(CTooFloat a, int b)       { return Raw(a.m_f / b); }
    // on the raw bits: (a ^ b) < 0 when the signs differ
    public static CTooFloat operator ^(CTooFloat a, CTooFloat b) { return Raw(a.m_f ^ b.m_f); }
    /// <summary>
    /// Shifting right by n divides by 2^n, flooring: Fi(3) &gt;&gt; 1 is 1.5.
    /// </summary>
    public static CTooFloat operator >>(CTooFloat a, int n)      { return Raw(a.m_f >> n); }
    public static CTooFloat operator <<(CTooFloat a, int n)      { return Raw(a.m_f << n); }

    public static bool operator ==(CTooFloat a, CTooFloat b) { return a.m_f == b.m_f; }
    public static bool operator !=(CTooFloat a, CTooFloat b) { return a.m_f != b.m_f; }
    public static bool operator <(CTooFloat a, CTooFloat b)  { return a.m_f < b.m_f; }
    public static bool operator >(CTooFloat a, CTooFloat b)  { return a.m_f > b.m_f; }
    public static bool operator <=(CTooFloat a, CTooFloat b) { return a.m_f <= b.m_f; }
    public static bool operator >=(CTooFloat a, CTooFloat b) { return a.m_f >= b.m_f; }
}

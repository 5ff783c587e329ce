// The framework's deterministic 3D point / vector (centimetres), on CTooFloat.
internal struct SPointTF
{
    internal CTooFloat x, y, z;

    internal SPointTF(CTooFloat x, CTooFloat y, CTooFloat z) { this.x = x; this.y = y; this.z = z; }

    /// <summary>
    /// 3 × sizeof(long) = 24 bytes, one long per coordinate.
    /// </summary>
    internal static int GetSize()   { return 3 * sizeof(long); }

    internal CTooFloat this[int i]
    {
        // 0 is x, 1 is y, and any other index, even a negative one, is z. The setter maps the same
        // way.
        get { return i == 0 ? x : (i == 1 ? y : z); }
        set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
    }

    internal void Save(CTooFile Fp) { Fp.WriteTF(x); Fp.WriteTF(y); Fp.WriteTF(z); }
    /// <summary>
    /// Reads in the same order Save writes: x, y, z.
    /// </summary>
    internal void Load(CTooFile Fp) { x = Fp.ReadTF(); y = Fp.ReadTF(); z = Fp.ReadTF(); }

    internal CTooFloat SquaredNorm() { return x * x + y * y + z * z; }
    internal CTooFloat Norme()       { return CMath.Sqrt(SquaredNorm()); }

    // Makes the vector unit long; returns its previous length
    internal CTooFloat Normalize()
    {
        CTooFloat n = Norme();
        // A zero vector is left unchanged and 0 is returned, which avoids a division by zero. (3,
        // 0, 4) becomes (0.6, 0, 0.8) and returns 5.
        if (n.m_f != 0)
        {
            x /= n; y /= n; z /= n;
        }
        return n;
    }

    public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }

    /// <summary>
    /// Works component by component and returns a new point. The operands are struct copies, so
    /// neither is changed.
    /// </summary>
    public static SPointTF operator +(SPointTF a, SPointTF b)   { return new SPointTF(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static SPointTF operator -(SPointTF a, SPointTF b)   { return new SPointTF(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static SPointTF operator -(SPointTF a)               { return new SPointTF(-a.x, -a.y, -a.z); }
    public static SPointTF operator *(SPointTF a, CTooFloat f)  { return new SPointTF(a.x * f, a.y * f, a.z * f); }
    /// <summary>
    /// Overload of the scaling above for a whole-number factor.
    /// </summary>
    public static SPointTF operator *(SPointTF a, int f)        { return new SPointTF(a.x * f, a.y * f, a.z * f); }
    public static SPointTF operator /(SPointTF a, CTooFloat f)  { return new SPointTF(a.x / f, a.y / f, a.z / f); }
    // dot product
    public static CTooFloat operator *(SPointTF a, SPointTF b)  { return a.x * b.x + a.y * b.y + a.z * b.z; }
    // cross product
    public static SPointTF operator ^(SPointTF a, SPointTF b)
    {
        // Example: (1, 0, 0) ^ (0, 1, 0) gives (0, 0, 1).
        return new SPointTF(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }
    /// <summary>
    /// Compares all three components exactly, with no tolerance.
    /// </summary>
    public static bool operator ==(SPointTF a, SPointTF b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
    public static bool operator !=(SPointTF a, SPointTF b) { return !(a == b); }
    public override bool Equals(object obj) { return obj is SPointTF && (SPointTF)obj == this; }
    /// <summary>
    /// Equal points have equal components and therefore equal hashes, which keeps this consistent
    /// with ==.
    /// </summary>
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 31) ^ (z.GetHashCode() * 17); }
}

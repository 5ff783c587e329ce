// The framework's float rectangle: left, right, down and up bounds.
internal class CRectangle
{
    /// <summary>
    /// The bounds are xl (left), yd (down), xr (right) and yu (up). In and And expect xl &lt;= xr
    /// and yd &lt;= yu.
    /// </summary>
    internal float xl, yd, xr, yu;

    internal CRectangle() { }
    internal CRectangle(float xl, float yd, float xr, float yu) { this.xl = xl; this.yd = yd; this.xr = xr; this.yu = yu; }

    /// <summary>
    /// Inclusive on every edge: a point lying on a bound counts as inside.
    /// </summary>
    internal bool In(float x, float y) { return x >= xl && x <= xr && y >= yd && y <= yu; }
    internal void CopyFrom(CRectangle Other) { xl = Other.xl; yd = Other.yd; xr = Other.xr; yu = Other.yu; }
    /// <summary>
    /// Intersects in place: (0,0,10,10) with (5,5,20,20) gives (5,5,10,10). Disjoint rectangles
    /// leave xl &gt; xr or yd &gt; yu, and In is then false everywhere.
    /// </summary>
    internal void And(CRectangle Other) { xl = System.Math.Max(xl, Other.xl); yd = System.Math.Max(yd, Other.yd); xr = System.Math.Min(xr, Other.xr); yu = System.Math.Min(yu, Other.yu); }
}

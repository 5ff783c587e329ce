// The framework's float rectangle: left, right, down and up bounds.
internal class CRectangle
{
    internal float xl, yd, xr, yu;

    internal CRectangle() { }
    internal CRectangle(float xl, float yd, float xr, float yu) { this.xl = xl; this.yd = yd; this.xr = xr; this.yu = yu; }

    internal bool In(float x, float y) { return x >= xl && x <= xr && y >= yd && y <= yu; }
}

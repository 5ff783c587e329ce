// The framework's deterministic rectangle, on CTooFloat.
internal class CRectangleTF
{
    internal CTooFloat xl, yd, xr, yu;

    internal void CopyFrom(CRectangleTF Other)
    {
        xl = Other.xl; yd = Other.yd; xr = Other.xr; yu = Other.yu;
    }
}

// The framework's deterministic 3x3 rotation matrix, on CTooFloat.
internal class CMatTF
{
    internal CTooFloat[] m = new CTooFloat[9];

    internal CMatTF() { m[0] = m[4] = m[8] = CTooFloat.m_1; }

    // Rotation around the unit vector Axis, given the sine and cosine of the angle
    internal void RotationAxis(SPointTF Axis, CTooFloat Sin, CTooFloat Cos)
    {
        CTooFloat t = 1 - Cos;
        CTooFloat x = Axis.x, y = Axis.y, z = Axis.z;
        m[0] = t * x * x + Cos;      m[1] = t * x * y - Sin * z;  m[2] = t * x * z + Sin * y;
        m[3] = t * x * y + Sin * z;  m[4] = t * y * y + Cos;      m[5] = t * y * z - Sin * x;
        m[6] = t * x * z - Sin * y;  m[7] = t * y * z + Sin * x;  m[8] = t * z * z + Cos;
    }

    public static SPointTF operator *(CMatTF M, SPointTF p)
    {
        CTooFloat[] m = M.m;
        return new SPointTF(m[0] * p.x + m[1] * p.y + m[2] * p.z,
                            m[3] * p.x + m[4] * p.y + m[5] * p.z,
                            m[6] * p.x + m[7] * p.y + m[8] * p.z);
    }
}

// The framework's float 3D position, as stored in replays.
internal class CPositionF
{
    internal float x, y, z;

    internal CPositionF() { }
    internal CPositionF(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    internal static int GetSize() { return 3 * sizeof(float); }
}

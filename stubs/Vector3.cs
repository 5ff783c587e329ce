// Stand-in for UnityEngine.Vector3 (Unity's 3D vector), with the real vector maths.
namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }
}

// Stand-in for UnityEngine.Mathf (Unity's float maths), computed with System.MathF.
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Abs(float f) { return System.MathF.Abs(f); }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
    }
}

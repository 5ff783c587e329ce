// Stand-in for UnityEngine.GL: the low-level graphics calls. The stand-in draws nothing, so a clear has nothing to clear.
namespace UnityEngine
{
    public static class GL
    {
        /// <summary>
        /// Unity clears the current render target here, but this stub ignores all three arguments.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}

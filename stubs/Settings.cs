// Stand-in for Unity's graphics settings: QualitySettings, RenderSettings, Graphics (with UnityEngine.Rendering's
// GraphicsTier). The stand-in has no GPU: it is of the lowest tier and runs the lowest quality level. Graphics.CopyTexture
// copies the pixels of the full-size level (the only one the stand-in keeps).
namespace UnityEngine.Rendering
{
    public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }
}

namespace UnityEngine
{
    public static class QualitySettings
    {
        private static readonly int s_Level = 0;

        public static float shadowDistance { get; set; } = 150f;

        public static int GetQualityLevel() { return s_Level; }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;
    }

    public static class Graphics
    {
        public static Rendering.GraphicsTier activeTier { get; set; } = Rendering.GraphicsTier.Tier1;

        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            if (src.width != dst.width || src.height != dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes");
                return;
            }
            CopyTexture(src, srcElement, srcMip, 0, 0, src.width, src.height, dst, dstElement, dstMip, 0, 0);
        }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
                                       Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (srcMip == 0 && dstMip == 0 && src is Texture2D s && dst is Texture2D d) d.CopyFrom(s, srcX, srcY, srcWidth, srcHeight, dstX, dstY);
        }
    }
}

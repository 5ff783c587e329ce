/*
 * Scales a texture on the CPU into a new RGBA32 texture. Scale maps each target pixel's centre
 * back into the source and samples it with Bilinear. When Sharpen exceeds 1, an unsharp pass then
 * runs over the scaled pixels before they are uploaded.
 */
using UnityEngine;

// Image work done on the CPU: scaling with bilinear filtering, and an optional sharpening of the result.
internal static class CSystemImage
{
    /// <summary>
    /// Blends the four texels around (x, y), clamped to the texture so that samples past an edge
    /// repeat the border pixel.
    /// </summary>
    static Color Bilinear(Texture2D Source, float x, float y)
    {
        int x0 = Mathf.Clamp(Mathf.FloorToInt(x), 0, Source.width - 1), y0 = Mathf.Clamp(Mathf.FloorToInt(y), 0, Source.height - 1);
        int x1 = Mathf.Min(x0 + 1, Source.width - 1), y1 = Mathf.Min(y0 + 1, Source.height - 1);
        float fx = Mathf.Clamp01(x - x0), fy = Mathf.Clamp01(y - y0);
        Color Top = Source.GetPixel(x0, y0) * (1 - fx) + Source.GetPixel(x1, y0) * fx;
        Color Bottom = Source.GetPixel(x0, y1) * (1 - fx) + Source.GetPixel(x1, y1) * fx;
        return Top * (1 - fy) + Bottom * fy;
    }

    internal static Texture2D Scale(Texture2D Source, float Scale, bool Mipmap, float Sharpen)
    {
        int w = Mathf.Max(1, Mathf.RoundToInt(Source.width * Scale)), h = Mathf.Max(1, Mathf.RoundToInt(Source.height * Scale));
        Color[] Pixel = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                Pixel[y * w + x] = Bilinear(Source, (x + 0.5f) / Scale - 0.5f, (y + 0.5f) / Scale - 0.5f);

        // unsharp mask: push each pixel away from the mean of its 4 neighbours
        if (Sharpen > 1f)
        {
            Color[] Sharp = new Color[Pixel.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color c = Pixel[y * w + x];
                    Color Mean = (Pixel[y * w + Mathf.Max(0, x - 1)] + Pixel[y * w + Mathf.Min(w - 1, x + 1)]
                                + Pixel[Mathf.Max(0, y - 1) * w + x] + Pixel[Mathf.Min(h - 1, y + 1) * w + x]) * 0.25f;
                    // With Sharpen 1.5 this is 1.5c - 0.5Mean, so a pixel brighter than its
                    // neighbours' mean is pushed further up.
                    Sharp[y * w + x] = c * Sharpen + Mean * (1f - Sharpen);
                }
            Pixel = Sharp;
        }

        Texture2D Scaled = new Texture2D(w, h, TextureFormat.RGBA32, Mipmap);
        Scaled.SetPixels(Pixel);
        Scaled.Apply();
        return Scaled;
    }
}

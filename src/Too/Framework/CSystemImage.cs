using UnityEngine;

// Image work done on the CPU: scaling with bilinear filtering, and an optional sharpening of the result.
internal static class CSystemImage
{
    internal static Texture2D Scale(Texture2D Source, float Scale, bool Mipmap, float Sharpen)
    {
        int w = Mathf.Max(1, Mathf.RoundToInt(Source.width * Scale)), h = Mathf.Max(1, Mathf.RoundToInt(Source.height * Scale));
        Color[] Pixel = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                Pixel[y * w + x] = Source.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h);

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

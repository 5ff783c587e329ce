// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (with TextureFormat and RenderTextureFormat): a
// Texture2D keeps its pixels (rows from the bottom, as in Unity) and encodes them to real PNG and JPG files; a
// RenderTexture keeps only the colour its camera last cleared it to, since nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
    }

    public class Texture2D : Texture
    {
        private static Texture2D s_White;
        private Color32[] m_Pixels;
        private int m_Width, m_Height;
        private bool m_MipChain, m_Readable = true;

        // A blank placeholder (missing art): 4x4 transparent pixels
        internal Texture2D() : this(4, 4, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_MipChain = mipChain;
            m_Pixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    s_White.Fill(Color.white);
                }
                return s_White;
            }
        }

        public override int width { get { return m_Width; } }
        public override int height { get { return m_Height; } }
        public TextureFormat format { get; private set; }
        public int mipmapCount { get { return m_MipChain ? (int)Math.Floor(Math.Log(Math.Max(m_Width, m_Height), 2)) + 1 : 1; } }

        public Color32[] GetPixels32() { return (Color32[])Readable().Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = Stored(colors[i]);
        }

        public void SetPixels(Color[] colors) { SetPixels32(Array.ConvertAll(colors, c => (Color32)c)); }

        // Out of the texture, the coordinates repeat, as with Unity's default wrap mode
        public Color GetPixel(int x, int y) { return Readable()[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)]; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = Stored(color);
        }

        // Nothing to upload (no GPU); a texture made no longer readable refuses to give its pixels back, as in Unity
        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { m_Readable &= !makeNoLongerReadable; }

        // Block compression, as Unity does it: DXT1 without alpha, DXT5 with
        public void Compress(bool highQuality) { format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5; }

        // A new size: the old pixels are dropped, as in Unity
        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
            return true;
        }

        // Copies from the active RenderTexture, or from the screen, what the cameras left there: their clear colour
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            Color32 c = RenderTexture.active != null ? RenderTexture.active.m_Fill : Camera.m_ScreenColor;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, c);
        }

        public byte[] EncodeToPNG() { return ImageEncoding.EncodePng(m_Pixels, m_Width, m_Height, format != TextureFormat.RGB24 && format != TextureFormat.DXT1); }
        public byte[] EncodeToJPG(int quality) { return ImageEncoding.EncodeJpg(m_Pixels, m_Width, m_Height, quality); }

        internal void Fill(Color c)
        {
            Color32 s = Stored(c);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = s;
        }

        internal void CopyFrom(Texture2D src, int srcX, int srcY, int w, int h, int dstX, int dstY)
        {
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (srcX + x < src.m_Width && srcY + y < src.m_Height && dstX + x < m_Width && dstY + y < m_Height)
                        m_Pixels[(dstY + y) * m_Width + dstX + x] = Stored(src.m_Pixels[(srcY + y) * src.m_Width + srcX + x]);
        }

        private Color32[] Readable()
        {
            if (!m_Readable) throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
            return m_Pixels;
        }

        private Color32 Stored(Color32 c)
        {
            if (format == TextureFormat.RGB24 || format == TextureFormat.DXT1) c.a = 255;
            return c;
        }

        private static int Wrap(int v, int n) { return ((v % n) + n) % n; }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }
    }

    // Stand-in for UnityEngine.ImageConversion.LoadImage: PNG files are decoded for real (see ImageEncoding)
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            Color32[] pixels = ImageEncoding.DecodePng(data, out int w, out int h);
            if (pixels == null) return false;
            tex.Resize(w, h);
            tex.SetPixels32(pixels);
            tex.Apply(false, markNonReadable);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        private readonly int m_Width, m_Height;
        internal Color m_Fill = Color.clear;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
        }

        public static RenderTexture active { get; set; }
        public override int width { get { return m_Width; } }
        public override int height { get { return m_Height; } }
    }
}

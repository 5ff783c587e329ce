// Stand-in for Unity's image encoders behind Texture2D.EncodeToPNG and EncodeToJPG: a real PNG (zlib through
// System.IO.Compression) and a real baseline JPEG (YCbCr 4:4:4, the standard tables). Also the CRC-32 they and
// Animator.StringToHash use.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageEncoding
    {
        private static readonly uint[] s_Crc = new uint[256];

        static ImageEncoding()
        {
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                s_Crc[n] = c;
            }
        }

        internal static uint Crc32(byte[] data, int start, int count)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++) c = s_Crc[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }

        // ------------------------------------------------------------------------------------------------------
        // PNG: 8 bits a channel, RGB or RGBA, no filtering
        internal static byte[] EncodePng(Color32[] pixels, int w, int h, bool alpha)
        {
            int bpp = alpha ? 4 : 3;
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + w * bpp];
                for (int y = h - 1; y >= 0; y--)
                {
                    int i = 1;
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = pixels[y * w + x];
                        row[i++] = c.r; row[i++] = c.g; row[i++] = c.b;
                        if (alpha) row[i++] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w);
            BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8;
            ihdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            BigEndian(buf, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            Array.Copy(data, 0, buf, 8, data.Length);
            BigEndian(buf, 8 + data.Length, Crc32(buf, 4, 4 + data.Length));
            s.Write(buf, 0, buf.Length);
        }

        // PNG decoding: 8 bits a channel, grey, grey+alpha, RGB or RGBA, not interlaced; null for anything else
        internal static Color32[] DecodePng(byte[] png, out int w, out int h)
        {
            w = h = 0;
            if (png.Length < 33 || png[0] != 137 || png[1] != 80 || png[2] != 78 || png[3] != 71) return null;
            var idat = new MemoryStream();
            int type = 0, depth = 0, interlace = 0;
            for (int at = 8; at + 8 <= png.Length; )
            {
                int len = (int)ReadBigEndian(png, at);
                string id = System.Text.Encoding.ASCII.GetString(png, at + 4, 4);
                if (id == "IHDR")
                {
                    w = (int)ReadBigEndian(png, at + 8); h = (int)ReadBigEndian(png, at + 12);
                    depth = png[at + 16]; type = png[at + 17]; interlace = png[at + 20];
                }
                else if (id == "IDAT") idat.Write(png, at + 8, len);
                else if (id == "IEND") break;
                at += 12 + len;
            }
            int bpp = type == 0 ? 1 : type == 4 ? 2 : type == 2 ? 3 : type == 6 ? 4 : 0;
            // Only 8-bit, non-interlaced grey, grey with alpha, RGB and RGBA images decode here,
            // so a palette image (colour type 3), a 16-bit one or an interlaced one gives null,
            // whereas Unity's own PNG loading decodes those as well.
            if (depth != 8 || bpp == 0 || interlace != 0 || w <= 0 || h <= 0) return null;
            idat.Position = 0;
            byte[] raw = new byte[h * (1 + w * bpp)];
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.ReadExactly(raw, 0, raw.Length);
            int stride = w * bpp;
            byte[] prev = new byte[stride], cur = new byte[stride];
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int pred = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    cur[i] = (byte)(cur[i] + pred);
                }
                for (int x = 0; x < w; x++)
                {
                    int i = x * bpp;
                    byte r = cur[i], g = bpp >= 3 ? cur[i + 1] : r, bl = bpp >= 3 ? cur[i + 2] : r;
                    byte al = bpp == 4 ? cur[i + 3] : bpp == 2 ? cur[i + 1] : (byte)255;
                    pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);      // Unity's rows go upwards
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return pixels;
        }

        private static uint ReadBigEndian(byte[] b, int at) { return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]); }

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        // ------------------------------------------------------------------------------------------------------
        // JPEG, baseline
        private static readonly byte[] s_ZigZag = { 0, 1, 5, 6, 14, 15, 27, 28, 2, 4, 7, 13, 16, 26, 29, 42, 3, 8, 12, 17, 25, 30, 41, 43, 9, 11, 18, 24, 31, 40, 44, 53,
            10, 19, 23, 32, 39, 45, 52, 54, 20, 22, 33, 38, 46, 51, 55, 60, 21, 34, 37, 47, 50, 56, 59, 61, 35, 36, 48, 49, 57, 58, 62, 63 };
        private static readonly byte[] s_QuantY = { 16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
        private static readonly byte[] s_QuantUV = { 17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99 };
        private static readonly byte[] s_DcCounts = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] s_DcUVCounts = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] s_DcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] s_AcCounts = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] s_AcValues = {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };
        private static readonly byte[] s_AcUVCounts = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        private static readonly byte[] s_AcUVValues = {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };
        private static readonly float[] s_Aasf = { 1f, 1.387039845f, 1.306562965f, 1.175875602f, 1f, 0.785694958f, 0.541196100f, 0.275899379f };

        private sealed class BitWriter
        {
            internal readonly MemoryStream m_Out = new MemoryStream();
            private int m_Buf, m_Count;

            internal void Write(int code, int length)
            {
                m_Count += length;
                m_Buf |= code << (24 - m_Count);
                while (m_Count >= 8)
                {
                    byte c = (byte)(m_Buf >> 16);
                    m_Out.WriteByte(c);
                    if (c == 255) m_Out.WriteByte(0);
                    m_Buf <<= 8;
                    m_Count -= 8;
                }
            }
        }

        // Canonical Huffman codes from the counts of codes of each length: value -> (code, length)
        private static int[,] Huffman(byte[] counts, byte[] values)
        {
            var t = new int[256, 2];
            int code = 0, k = 0;
            for (int len = 1; len <= 16; len++, code <<= 1)
                for (int i = 0; i < counts[len - 1]; i++, code++, k++) { t[values[k], 0] = code; t[values[k], 1] = len; }
            return t;
        }

        internal static byte[] EncodeJpg(Color32[] pixels, int w, int h, int quality)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            quality = quality < 50 ? 5000 / quality : 200 - quality * 2;
            byte[] qy = new byte[64], quv = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                qy[s_ZigZag[i]] = (byte)Mathf.Clamp((s_QuantY[i] * quality + 50) / 100, 1, 255);
                quv[s_ZigZag[i]] = (byte)Mathf.Clamp(((i < 32 ? s_QuantUV[i] : 99) * quality + 50) / 100, 1, 255);
            }
            float[] fy = new float[64], fuv = new float[64];
            for (int r = 0, k = 0; r < 8; r++)
                for (int c = 0; c < 8; c++, k++)
                {
                    float s = s_Aasf[r] * s_Aasf[c] * 8f;
                    fy[k] = 1f / (qy[s_ZigZag[k]] * s);
                    fuv[k] = 1f / (quv[s_ZigZag[k]] * s);
                }

            var bw = new BitWriter();
            Stream o = bw.m_Out;
            o.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xDB, 0, 0x84, 0 }, 0, 25);
            o.Write(qy, 0, 64);
            o.WriteByte(1);
            o.Write(quv, 0, 64);
            o.Write(new byte[] { 0xFF, 0xC0, 0, 0x11, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1, 0xFF, 0xC4, 0x01, 0xA2 }, 0, 23);
            WriteTable(o, 0x00, s_DcCounts, s_DcValues);
            WriteTable(o, 0x10, s_AcCounts, s_AcValues);
            WriteTable(o, 0x01, s_DcUVCounts, s_DcValues);
            WriteTable(o, 0x11, s_AcUVCounts, s_AcUVValues);
            o.Write(new byte[] { 0xFF, 0xDA, 0, 0xC, 3, 1, 0, 2, 0x11, 3, 0x11, 0, 0x3F, 0 }, 0, 14);

            int[,] ydc = Huffman(s_DcCounts, s_DcValues), yac = Huffman(s_AcCounts, s_AcValues);
            int[,] uvdc = Huffman(s_DcUVCounts, s_DcValues), uvac = Huffman(s_AcUVCounts, s_AcUVValues);
            float[] Y = new float[64], U = new float[64], V = new float[64];
            int dcY = 0, dcU = 0, dcV = 0;
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                {
                    for (int r = 0, p = 0; r < 8; r++)
                        for (int c = 0; c < 8; c++, p++)
                        {
                            // JPEG rows go top down; Unity's go bottom up
                            Color32 px = pixels[(h - 1 - Mathf.Min(by + r, h - 1)) * w + Mathf.Min(bx + c, w - 1)];
                            Y[p] = 0.299f * px.r + 0.587f * px.g + 0.114f * px.b - 128f;
                            U[p] = -0.16874f * px.r - 0.33126f * px.g + 0.5f * px.b;
                            V[p] = 0.5f * px.r - 0.41869f * px.g - 0.08131f * px.b;
                        }
                    dcY = Block(bw, Y, fy, dcY, ydc, yac);
                    dcU = Block(bw, U, fuv, dcU, uvdc, uvac);
                    dcV = Block(bw, V, fuv, dcV, uvdc, uvac);
                }
            bw.Write(0x7F, 7);
            o.WriteByte(0xFF);
            o.WriteByte(0xD9);
            return bw.m_Out.ToArray();
        }

        private static void WriteTable(Stream o, byte id, byte[] counts, byte[] values)
        {
            o.WriteByte(id);
            o.Write(counts, 0, 16);
            o.Write(values, 0, values.Length);
        }

        private static int Block(BitWriter bw, float[] d, float[] fdtbl, int dc, int[,] htdc, int[,] htac)
        {
            for (int i = 0; i < 64; i += 8) Dct(d, i, 1);
            for (int i = 0; i < 8; i++) Dct(d, i, 8);
            int[] du = new int[64];
            for (int i = 0; i < 64; i++) du[s_ZigZag[i]] = (int)MathF.Round(d[i] * fdtbl[i], MidpointRounding.AwayFromZero);

            int diff = du[0] - dc;
            if (diff == 0) bw.Write(htdc[0, 0], htdc[0, 1]);
            else
            {
                Bits(diff, out int code, out int len);
                bw.Write(htdc[len, 0], htdc[len, 1]);
                bw.Write(code, len);
            }
            int end = 63;
            while (end > 0 && du[end] == 0) end--;
            for (int i = 1; i <= end; i++)
            {
                int start = i;
                while (du[i] == 0 && i <= end) i++;
                int zeroes = i - start;
                for (; zeroes >= 16; zeroes -= 16) bw.Write(htac[0xF0, 0], htac[0xF0, 1]);
                Bits(du[i], out int code, out int len);
                bw.Write(htac[(zeroes << 4) + len, 0], htac[(zeroes << 4) + len, 1]);
                bw.Write(code, len);
            }
            if (end != 63) bw.Write(htac[0, 0], htac[0, 1]);
            return du[0];
        }

        private static void Bits(int v, out int code, out int len)
        {
            int a = v < 0 ? -v : v;
            len = 1;
            while ((a >>= 1) != 0) len++;
            code = (v < 0 ? v - 1 : v) & ((1 << len) - 1);
        }

        // AAN forward DCT of 8 values, step apart
        private static void Dct(float[] d, int at, int step)
        {
            int i0 = at, i1 = at + step, i2 = at + 2 * step, i3 = at + 3 * step, i4 = at + 4 * step, i5 = at + 5 * step, i6 = at + 6 * step, i7 = at + 7 * step;
            float t0 = d[i0] + d[i7], t7 = d[i0] - d[i7], t1 = d[i1] + d[i6], t6 = d[i1] - d[i6];
            float t2 = d[i2] + d[i5], t5 = d[i2] - d[i5], t3 = d[i3] + d[i4], t4 = d[i3] - d[i4];
            float t10 = t0 + t3, t13 = t0 - t3, t11 = t1 + t2, t12 = t1 - t2;
            d[i0] = t10 + t11;
            d[i4] = t10 - t11;
            float z1 = (t12 + t13) * 0.707106781f;
            d[i2] = t13 + z1;
            d[i6] = t13 - z1;
            t10 = t4 + t5; t11 = t5 + t6; t12 = t6 + t7;
            float z5 = (t10 - t12) * 0.382683433f, z2 = t10 * 0.541196100f + z5, z4 = t12 * 1.306562965f + z5, z3 = t11 * 0.707106781f;
            float z11 = t7 + z3, z13 = t7 - z3;
            d[i5] = z13 + z2;
            d[i3] = z13 - z2;
            d[i1] = z11 + z4;
            d[i7] = z11 - z4;
        }
    }
}

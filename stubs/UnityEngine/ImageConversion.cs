// Plain stand-in for the engine's image loading: a real PNG decoder (non-interlaced; grey,
// grey+alpha, RGB, RGBA at 8 or 16 bits, palette and grey at 1/2/4/8 bits, tRNS).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>Decodes PNG data into the texture, resizing it. False when the data is not a
        /// PNG it can read (the texture is left as it was).</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null) return false;
            Color32[] px; int w, h;
            try { if (!Decode(data, out w, out h, out px)) return false; }
            catch (Exception e) { Debug.LogError("LoadImage: " + e.Message); return false; }
            tex.Resize(w, h);
            tex.pixels = px;
            return true;
        }

        static int BE(byte[] d, int p) => (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3];

        static bool Decode(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (d.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (d[i] != sig[i]) return false;
            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= d.Length)
            {
                int len = BE(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int start = pos + 8;
                if (len < 0 || start + len > d.Length) return false;
                switch (type)
                {
                    case "IHDR":
                        w = BE(d, start); h = BE(d, start + 4);
                        bitDepth = d[start + 8]; colorType = d[start + 9]; interlace = d[start + 12];
                        break;
                    case "PLTE": palette = new byte[len]; Array.Copy(d, start, palette, 0, len); break;
                    case "tRNS": trns = new byte[len]; Array.Copy(d, start, trns, 0, len); break;
                    case "IDAT": idat.Write(d, start, len); break;
                }
                pos = start + len + 4;
                if (type == "IEND") break;
            }
            if (w <= 0 || h <= 0 || interlace != 0) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (colorType == 3 && palette == null)) return false;
            int bitsPP = channels * bitDepth;
            int stride = (w * bitsPP + 7) / 8, bpp = Math.Max(1, bitsPP / 8);

            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var o = new MemoryStream()) { z.CopyTo(o); raw = o.ToArray(); }
            if (raw.Length < h * (stride + 1)) return false;

            var prev = new byte[stride];
            var cur = new byte[stride];
            px = new Color32[w * h];
            int max = (1 << bitDepth) - 1;
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add = f switch { 0 => 0, 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => -1 };
                    if (add < 0) return false;
                    cur[i] = (byte)(cur[i] + add);
                }
                int row = (h - 1 - y) * w; // PNG rows run top-down; the engine's run bottom-up
                for (int x = 0; x < w; x++)
                {
                    int S(int ch) => Sample(cur, x * channels + ch, bitDepth);
                    byte To8(int v) => (byte)(bitDepth == 16 ? v >> 8 : bitDepth == 8 ? v : v * 255 / max);
                    Color32 p;
                    switch (colorType)
                    {
                        case 0:
                            {
                                int g = S(0); byte g8 = To8(g);
                                bool key = trns != null && trns.Length >= 2 && g == ((trns[0] << 8) | trns[1]);
                                p = new Color32(g8, g8, g8, key ? (byte)0 : (byte)255); break;
                            }
                        case 2:
                            {
                                int r = S(0), g = S(1), b = S(2);
                                bool key = trns != null && trns.Length >= 6 && r == ((trns[0] << 8) | trns[1]) && g == ((trns[2] << 8) | trns[3]) && b == ((trns[4] << 8) | trns[5]);
                                p = new Color32(To8(r), To8(g), To8(b), key ? (byte)0 : (byte)255); break;
                            }
                        case 3:
                            {
                                int i = S(0);
                                if (i * 3 + 2 >= palette.Length) return false;
                                p = new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], trns != null && i < trns.Length ? trns[i] : (byte)255); break;
                            }
                        case 4: { byte g8 = To8(S(0)); p = new Color32(g8, g8, g8, To8(S(1))); break; }
                        default: p = new Color32(To8(S(0)), To8(S(1)), To8(S(2)), To8(S(3))); break;
                    }
                    px[row + x] = p;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        // The index-th sample of a row at the given bit depth.
        static int Sample(byte[] row, int index, int bitDepth)
        {
            switch (bitDepth)
            {
                case 8: return row[index];
                case 16: return (row[index * 2] << 8) | row[index * 2 + 1];
                default:
                    int bit = index * bitDepth, by = bit >> 3, shift = 8 - bitDepth - (bit & 7);
                    return (row[by] >> shift) & ((1 << bitDepth) - 1);
            }
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}

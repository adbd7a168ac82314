// Plain stand-in for the engine's image loading: decoding is handed on to SkiaSharp.
using SkiaSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>Decodes image data into the texture, resizing it. False when SkiaSharp can't
        /// read the data (the texture is left as it was).</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null) return false;
            using (SKData encoded = SKData.CreateCopy(data))
            using (SKCodec codec = SKCodec.Create(encoded))
            {
                if (codec == null) return false;
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                using (SKBitmap bmp = SKBitmap.Decode(codec, info))
                {
                    if (bmp == null) return false;
                    int w = bmp.Width, h = bmp.Height, stride = bmp.RowBytes;
                    byte[] b = bmp.Bytes;
                    var px = new Color32[w * h];
                    for (int y = 0; y < h; y++)
                    {
                        int row = (h - 1 - y) * w; // Skia's rows run top-down; the engine's run bottom-up
                        for (int x = 0; x < w; x++)
                        {
                            int i = y * stride + x * 4;
                            px[row + x] = new Color32(b[i], b[i + 1], b[i + 2], b[i + 3]);
                        }
                    }
                    tex.Resize(w, h);
                    tex.pixels = px;
                    return true;
                }
            }
        }
    }
}

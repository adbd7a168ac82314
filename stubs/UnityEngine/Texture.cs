// Plain stand-in for the engine's textures: Texture2D and RenderTexture hold real pixels
// (Color32, row 0 at the bottom as in the engine).
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        internal int w, h;
        internal Color32[] pixels = new Color32[0];
        public virtual int width => w;
        public virtual int height => h;

        internal void Resize(int width, int height)
        {
            w = Math.Max(0, width); h = Math.Max(0, height);
            pixels = new Color32[w * h];
        }

        protected internal override Object CloneObject()
        {
            var t = (Texture)base.CloneObject();
            t.pixels = (Color32[])pixels.Clone();
            return t;
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments are ignored: the texture always holds one level of
        /// Color32 pixels, whereas Unity allocates the requested format and mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels32: array size " + (colors?.Length ?? 0) + " does not match " + w + "x" + h);
            Array.Copy(colors, pixels, pixels.Length);
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }

        // Uploading to a GPU is not modelled; the pixels stay readable.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored, so the pixels stay readable here; in Unity the texture
        /// can no longer be read on the CPU after this call.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Copies a rectangle of RenderTexture.active into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            // With no active RenderTexture, this stub logs an error and copies nothing; Unity
            // reads from the screen instead.
            if (src == null) { Debug.LogError("ReadPixels: no active RenderTexture (the screen is not modelled)"); return; }
            int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                {
                    int rx = sx + x, ry = sy + y, dx = destX + x, dy = destY + y;
                    if (rx < 0 || ry < 0 || rx >= src.w || ry >= src.h || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    pixels[dy * w + dx] = src.pixels[ry * src.w + rx];
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth)
        {
            Resize(width, height);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.ARGB32) =>
            new RenderTexture(width, height, depthBuffer) { name = "TempBuffer" };

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) Object.DestroyImmediate(temp);
        }
    }
}

// Plain stand-in for the engine's Camera: an orthographic view that, on Render(), clears its
// target texture and draws the sprite pixels of the renderers it sees (nearest pixel,
// alpha-blended, tinted by SpriteRenderer.color). Nothing else is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Skybox and SolidColor exist here, unlike Unity's CameraClearFlags, which also has Depth
    /// and Nothing. Render gathers the live, enabled SpriteRenderers that pass the culling mask,
    /// sorts them, and blends their texels one after another into a buffer that is then copied to
    /// the target texture.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture;
        float? aspectSet;

        // Width over height of the target, or 16:9 for the (unmodelled) screen, unless set.
        public float aspect
        {
            get => aspectSet ?? (targetTexture != null && targetTexture.height > 0 ? (float)targetTexture.width / targetTexture.height : 16f / 9f);
            set => aspectSet = value;
        }

        public void Render()
        {
            var rt = targetTexture;
            if (rt == null || rt.w == 0 || rt.h == 0) return; // the screen is not modelled
            int W = rt.w, H = rt.h;
            var buf = new Color[W * H];
            // Skybox fills the buffer with backgroundColor, just as SolidColor does, unlike Unity,
            // which draws the skybox material.
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox)
                for (int i = 0; i < buf.Length; i++) buf[i] = backgroundColor;
            else
                for (int i = 0; i < buf.Length; i++) buf[i] = rt.pixels[i];

            var list = new List<SpriteRenderer>();
            foreach (var o in Object.registry)
                if (o is SpriteRenderer r && !r.destroyed && r.enabled && r.go != null && r.go.activeInHierarchy
                    && r.sprite != null && r.sprite.texture != null && r.sprite.pixelsPerUnit > 0
                    && (cullingMask & (1 << (r.go.layer & 31))) != 0)
                    list.Add(r);
            // Stable: sortingOrder, then creation order.
            var sorted = new List<KeyValuePair<int, SpriteRenderer>>();
            for (int i = 0; i < list.Count; i++) sorted.Add(new KeyValuePair<int, SpriteRenderer>(i, list[i]));
            // The order uses sortingOrder and then registry index only, unlike Unity, which also
            // sorts by sorting layer and by distance from the camera.
            sorted.Sort((a, b) => a.Value.sortingOrder != b.Value.sortingOrder ? a.Value.sortingOrder.CompareTo(b.Value.sortingOrder) : a.Key.CompareTo(b.Key));

            // The view is always orthographic because the orthographic field is never read, unlike
            // Unity, which renders a perspective view when that field is false.
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            var cam = transform.position;
            var camRot = transform.rotation;
            foreach (var kv in sorted) Draw(kv.Value, buf, W, H, cam, camRot, halfW, halfH);

            for (int i = 0; i < buf.Length; i++) rt.pixels[i] = buf[i];
        }

        static void Draw(SpriteRenderer r, Color[] buf, int W, int H, Vector3 cam, Quaternion camRot, float halfW, float halfH)
        {
            var s = r.sprite; var tex = s.texture; var rect = s.rect; float ppu = s.pixelsPerUnit;
            // Only the pixels under the sprite's world bounds (exact when the camera is not rotated).
            int x0 = 0, x1 = W - 1, y0 = 0, y1 = H - 1;
            if (camRot.z == 0f)
            {
                var b = r.bounds;
                x0 = Math.Max(0, (int)Math.Floor((b.min.x - cam.x + halfW) / (2 * halfW) * W) - 1);
                x1 = Math.Min(W - 1, (int)Math.Ceiling((b.max.x - cam.x + halfW) / (2 * halfW) * W) + 1);
                y0 = Math.Max(0, (int)Math.Floor((b.min.y - cam.y + halfH) / (2 * halfH) * H) - 1);
                y1 = Math.Min(H - 1, (int)Math.Ceiling((b.max.y - cam.y + halfH) / (2 * halfH) * H) + 1);
            }
            var tint = r.color;
            for (int py = y0; py <= y1; py++)
                for (int px = x0; px <= x1; px++)
                {
                    var off = new Vector3(((px + 0.5f) / W * 2f - 1f) * halfW, ((py + 0.5f) / H * 2f - 1f) * halfH, 0f);
                    var world = cam + camRot * off;
                    world.z = r.transform.position.z;
                    var local = r.transform.InverseTransformPoint(world);
                    if (r.flipX) local.x = -local.x;
                    if (r.flipY) local.y = -local.y;
                    float u = local.x * ppu + s.pivot.x, v = local.y * ppu + s.pivot.y;
                    if (u < 0f || v < 0f || u >= rect.width || v >= rect.height) continue;
                    int tx = (int)rect.x + (int)Math.Floor(u), ty = (int)rect.y + (int)Math.Floor(v);
                    if (tx < 0 || ty < 0 || tx >= tex.w || ty >= tex.h) continue;
                    Color src = tex.pixels[ty * tex.w + tx];
                    src = src * tint;
                    if (src.a <= 0f) continue;
                    ref var dst = ref buf[py * W + px];
                    float ia = 1f - src.a;
                    dst = new Color(src.r * src.a + dst.r * ia, src.g * src.a + dst.g * ia, src.b * src.a + dst.b * ia, src.a + dst.a * ia);
                }
        }
    }
}

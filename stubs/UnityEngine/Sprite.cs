// Plain stand-in for the engine's Sprite: a rectangle of a texture with a pivot (in pixels)
// and a pixels-per-unit scale.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Texture2D tex;
        Rect r;
        Vector2 piv;
        float ppu;

        Sprite() { }

        public Texture2D texture => tex;
        public Rect rect => r;
        public Rect textureRect => r;
        public Vector2 pivot => piv;
        public float pixelsPerUnit => ppu;
        // Local bounds in world units: the rect about the pivot.
        public Bounds bounds => new Bounds((Vector3)((r.size / 2f - piv) / ppu), new Vector3(r.width / ppu, r.height / ppu, 0f));

        /// <param name="pivot">Pivot as a fraction of the rect (0..1).</param>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { tex = texture, r = rect, piv = new Vector2(pivot.x * rect.width, pivot.y * rect.height), ppu = pixelsPerUnit };
    }
}

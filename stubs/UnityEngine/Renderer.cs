// Plain stand-in for the engine's renderers: Renderer and SpriteRenderer hold what Camera.Render
// draws.
namespace UnityEngine
{
    public class Renderer : Component
    {
        bool enabledValue = true;
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;

        // The world AABB of the sprite's corners.
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var lb = sprite.bounds;
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 4; i++)
                {
                    var c = new Vector3(lb.center.x + ((i & 1) == 0 ? -1 : 1) * lb.extents.x, lb.center.y + ((i & 2) == 0 ? -1 : 1) * lb.extents.y, 0f);
                    if (flipX) c.x = -c.x;
                    if (flipY) c.y = -c.y;
                    b.Encapsulate(transform.TransformPoint(c));
                }
                return b;
            }
        }
    }
}

/*
 * Spawns a throwaway object that plays a sprite sheet once and is destroyed by its animator when
 * the sheet ends.
 */
using UnityEngine;

namespace CupheadArsenal
{
    // One-shot effect: plays a sheet once at a point and removes itself.
    public static class FX
    {
        public static SpriteRenderer Play(string sheet, Vector3 pos, float rotation = 0f, float scale = 1f,
                                          bool ignorePause = false, int orderOffset = 1)
        {
            // Returns null for an unknown sheet, so callers get no renderer.
            if (!Art.Has(sheet)) return null;

            GameObject go = new GameObject("fx_" + sheet);
            go.transform.position = pos;
            go.transform.eulerAngles = new Vector3(0, 0, rotation);
            go.transform.localScale = new Vector3(scale, scale, 1);

            SpriteRenderer r = go.AddComponent<SpriteRenderer>();
            r.sortingLayerName = ModWeapon.SortingLayer;
            // Sorted relative to the shared weapon order; the default offset of 1 draws just above
            // it.
            r.sortingOrder = ModWeapon.SortingOrder + orderOffset;

            SpriteAnim anim = SpriteAnim.On(go, sheet, false);
            anim.destroyOnEnd = true;
            anim.ignorePause = ignorePause;
            return r;
        }
    }
}

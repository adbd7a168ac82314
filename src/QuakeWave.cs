/*
 * Moves one half of the quake crack outward, flipped left or right by dir, and destroys it after
 * life seconds.
 */
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>One side of the split: runs outward, slowing as it goes, and plays its crumble once over its life.</summary>
    public class QuakeWave : MonoBehaviour
    {
        public float dir = 1f;
        public float speed = 1500f;
        public float life = 0.55f;
        float t;
        SpriteRenderer sr;
        SpriteAnim a;

        void Start()
        {
            sr = gameObject.AddComponent<SpriteRenderer>();
            sr.sortingLayerName = ModWeapon.SortingLayer;
            sr.sortingOrder = ModWeapon.SortingOrder + 5;
            a = SpriteAnim.On(gameObject, "quake_wave", false);
            // Stretches the sheet to last exactly life seconds: twelve frames at 24 fps take 0.5
            // s, giving a speed of about 0.91 for 0.55 s.
            a.speed = a.sheet != null ? a.sheet.frames.Length / a.sheet.Fps / life : 1f;
            transform.localScale = new Vector3(dir, 1f, 1f);
        }

        void Update()
        {
            float dt = CupheadTime.Delta;
            t += dt;
            // Speed falls off linearly to half by the end, so the wave covers about 0.75 × 1500 ×
            // 0.55 ≈ 619 units.
            transform.position += Vector3.right * dir * speed * dt * (1f - 0.5f * t / life);
            if (t >= life) Destroy(gameObject);
        }
    }
}

/*
 * Draws a stationary beam from a fixed origin at a fixed angle, tiled from animated segments, with
 * an optional flare at the origin. Fire builds the object and a dealer for the owner that counts
 * toward the EX meter. FixedUpdate then damages enemies along the line every tick until life runs
 * out, and scales the beam's thickness to fade it in and out. The object destroys itself once life
 * has elapsed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CupheadArsenal
{
    // A fixed-length beam along one direction that lives for a set time and
    // damages every enemy along it once per tick.
    public class TimedBeam : MonoBehaviour
    {
        private const float SegLen = 96f;

        private readonly List<Transform> segs = new List<Transform>();
        private Vector2 origin;
        private Vector2 dir;
        private float life;
        private float tick;
        private float radius;
        private float t;
        private float tickTimer;
        private DamageDealer dealer;
        private AbstractPlayerController owner;
        private string splat;
        private float thickness = 1f;
        private float length;

        public static TimedBeam Fire(AbstractPlayerController owner, string tile, string flare, string splat,
                                     Vector2 origin, float angleDeg, float life, float tick,
                                     float damage, float radius, float thickness = 1f, float length = 2400f)
        {
            GameObject go = new GameObject("beam_" + tile);
            TimedBeam b = go.AddComponent<TimedBeam>();
            b.owner = owner;
            b.origin = origin;
            b.dir = new Vector2(Mathf.Cos(angleDeg * Mathf.Deg2Rad), Mathf.Sin(angleDeg * Mathf.Deg2Rad));
            b.life = life;
            b.tick = tick;
            b.radius = radius;
            b.splat = splat;
            b.thickness = thickness;
            b.length = length;

            go.transform.position = origin;
            go.transform.eulerAngles = new Vector3(0, 0, angleDeg);

            // Enough segments to cover the length, e.g. 2400 / 96 = 25; with 2000 the 21 segments
            // reach 2016.
            int count = Mathf.CeilToInt(length / SegLen);
            for (int i = 0; i < count; i++)
            {
                GameObject seg = new GameObject("seg" + i);
                seg.transform.SetParent(go.transform, false);
                seg.transform.localPosition = new Vector3(i * SegLen + SegLen * 0.5f, 0, 0);
                SpriteRenderer r = seg.AddComponent<SpriteRenderer>();
                r.sortingLayerName = ModWeapon.SortingLayer;
                r.sortingOrder = ModWeapon.SortingOrder + 1;
                SpriteAnim.On(seg, tile).time = i * 0.037f;  // staggered so the segments don't animate in step
                b.segs.Add(seg.transform);
            }

            if (flare != null)
            {
                // The flare has no offset, so it sits at the beam origin.
                GameObject f = new GameObject("flare");
                f.transform.SetParent(go.transform, false);
                SpriteRenderer fr = f.AddComponent<SpriteRenderer>();
                fr.sortingLayerName = ModWeapon.SortingLayer;
                fr.sortingOrder = ModWeapon.SortingOrder + 2;
                SpriteAnim.On(f, flare);
            }

            // The owner must be non-null here, since its id is read directly.
            b.dealer = new DamageDealer(damage, tick * 0.9f, DamageDealer.DamageSource.Ex, false, true, true);
            b.dealer.PlayerId = owner.id;
            new MeterScoreTracker(MeterScoreTracker.Type.Ex).Add(b.dealer);

            // Starts thin; the first FixedUpdate replaces this with the fade-in scale.
            b.Scale(0.2f);
            return b;
        }

        private void Scale(float k)
        {
            // Only local y is scaled, so the thickness argument widens the beam without changing
            // its length.
            for (int i = 0; i < segs.Count; i++)
                segs[i].localScale = new Vector3(1, k * thickness, 1);
        }

        private void FixedUpdate()
        {
            float dt = CupheadTime.FixedDelta;
            t += dt;
            dealer.FixedUpdate();

            tickTimer -= dt;
            // tickTimer starts at zero, so the first damage tick comes on the first physics step.
            // Ticks then repeat every tick seconds while t <= life.
            if (tickTimer <= 0f && t <= life)
            {
                tickTimer = tick;
                // Refreshed each tick, so a charm change applies while the beam is still live.
                dealer.DamageMultiplier = ModWeapon.PlayerDamageMultiplier(owner);
                foreach (InkRayWeapon.BeamHit h in InkRayWeapon.EnemiesAlong(origin, dir, radius))
                {
                    // Hits come nearest first; none past the beam's end.
                    if (h.distance > length) break;
                    if (dealer.DealDamage(h.go) > 0f && splat != null)
                        FX.Play(splat, h.point, UnityEngine.Random.Range(0f, 360f), 1f, false, 1);
                }
            }

            // Thickness rises from 0 to 1 over 0.06 s and falls to 0 over the last 0.12 s; with a
            // life of 1 s, it is 0.5 at t = 0.94.
            float k = t < 0.06f ? t / 0.06f : (t > life - 0.12f ? Mathf.Max(0f, (life - t) / 0.12f) : 1f);
            Scale(k);

            if (t >= life) Destroy(gameObject);
        }
    }
}

using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// The storm cloud: drifts toward the nearest target and rains shapes down for a few seconds.
    /// </summary>
    public class InkStormCloud : MonoBehaviour
    {
        const float CloudSpeed = 360f;
        public LevelPlayerController owner;
        public StormDrop drop;
        public float duration = 4f;
        /// <summary>How wide the rain spreads, in screen pixels.</summary>
        public float width = 300f;
        float t;
        float next;
        SpriteRenderer sr;

        void Start()
        {
            sr = gameObject.AddComponent<SpriteRenderer>();
            sr.sortingLayerName = ModWeapon.SortingLayer;
            sr.sortingOrder = ModWeapon.SortingOrder + 7;
            SpriteAnim.On(gameObject, "storm_cloud", true);
            // Starts at 0.2 scale to match the first frame of the swell-in.
            transform.localScale = Vector3.one * 0.2f;
        }

        void Update()
        {
            float dt = CupheadTime.Delta;
            // A paused game gives zero delta, which stops the cloud, its timers and its rain.
            if (dt <= 0f) return;
            t += dt;
            // swells in, hangs, then thins out as the rain stops
            float fade = t < 0.25f ? Mathf.Lerp(0.2f, 1f, t / 0.25f)
                : t > duration - 0.3f ? Mathf.Lerp(1f, 0f, (t - (duration - 0.3f)) / 0.3f) : 1f;
            transform.localScale = Vector3.one * fade;
            // drifts toward what it came out to find, never further than this per second
            var near = BasicShot.Nearest(transform.position);
            if (near != null)
            {
                float diff = near.Value.x - transform.position.x;
                // The move is capped at CloudSpeed * dt, so the cloud never overshoots the
                // target's x.
                transform.position += Vector3.right * Mathf.Clamp(diff, -CloudSpeed * dt, CloudSpeed * dt);
            }

            // Rain falls only between 0.3 s and duration minus 0.3 s; over 4 s with a 0.12 s
            // interval that is about 29 rounds.
            if (t > 0.3f && t < duration - 0.3f)
            {
                next -= dt;
                while (next <= 0f)
                {
                    // The loop catches up on every interval missed during a long frame, so the
                    // rate does not depend on frame time.
                    next += drop.interval;
                    Rain();
                }
            }
            if (t >= duration) Destroy(gameObject);
        }

        void Rain()
        {
            // Rain stops if the owner is gone.
            if (owner == null) return;
            // The whole cloud is in play, not just its middle.
            var at = new Vector2(transform.position.x + UnityEngine.Random.Range(-width / 2f, width / 2f),
                transform.position.y - 50f);
            for (int i = 0; i < drop.count; i++)
            {
                // Drops are centred around -90: with count 3 and fan 14 the angles are -104, -90
                // and -76, each with ±4 jitter.
                float dir = -90f + (i - (drop.count - 1) / 2f) * drop.fan
                    + UnityEngine.Random.Range(-4f, 4f);
                var b = ModProjectile.Spawn<BasicShot>(drop.sheet, at, dir,
                    Vector3.one * drop.scale, drop.radius * drop.scale / 0.7f);
                b.Setup(owner, drop.damage, 0.3f);
                b.speed = drop.speed;
                b.homing = drop.homing;
                b.homingDelay = 0.25f;
                b.gravity = drop.gravity;
                b.groundBounces = drop.bounces;
                b.faceVelocity = drop.face;
                b.spin = drop.spin;
                b.life = 2.2f;
                b.KillOffscreen = false;
                b.DamageSource = DamageDealer.DamageSource.Super;
                b.DeathSheet = drop.death;
                if (b.Sprite != null) b.Sprite.color = drop.tint;
                if (drop.explode)
                {
                    // A lob that stops where it lands, and that is when it pops.
                    var who = owner;
                    b.onDie = (bb, _) =>
                    {
                        FX.Play("altex_bomb_blast", bb.transform.position, 0f, 0.35f, false, 1);
                        Blast.At(who, bb.transform.position, 80f, 8.4f, DamageDealer.DamageSource.Super);
                    };
                }
                new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(b);
            }
        }
    }
}

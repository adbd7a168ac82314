/*
 * Keeps one EX turret at a time: Launch explodes any existing one, spawns a new object and stores
 * it in Current. Each physics step the turret eases out along the fire direction and then hovers
 * in a small loop. Every second it picks up to four nearest enemy receivers, draws a SunRay to
 * each and damages it through its own dealer. Near the end of its life it stops shooting, and
 * Explode ends it with an area Blast; Current is cleared there and in OnDestroy. SunRay stretches
 * segments from the turret to a collider and follows it while the collider exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CupheadArsenal
{
    // Only one deployed by EX at a time: firing a second one explodes the first
    // where it stands. It shoots out, bobs, and every second picks the nearest
    // four enemies and fires a ray at each.
    //
    // After 8.8s it swaps to the angry set and stops firing; at 10s it explodes.
    public class SunTurret : MonoBehaviour
    {
        public static SunTurret Current;

        private const float Life = 10f;
        private const float Overheat = 1.2f;
        private const float LaunchDistance = 300f;
        private const float LaunchTime = 0.45f;
        private const float FirstShot = 0.6f;
        private const float Cooldown = 1f;
        private const float RayDamage = 7f;
        private const float Reach = 1500f;
        private const int MaxTargets = 4;

        private const float BlastDamage = 25f;
        private const float BlastRadius = 260f;

        private LevelPlayerController owner;
        private Vector2 start;
        private Vector2 dir;
        private Vector2 hoverAt;
        private float t;
        private float shotTimer = FirstShot;
        private SpriteAnim anim;
        private DamageDealer dealer;
        private bool overheated;
        private bool exploding;

        public static void Launch(LevelPlayerController owner, Vector2 at, float rotation)
        {
            // Exploding the old turret clears Current before the new one takes its place.
            if (Current != null) Current.Explode();

            GameObject go = new GameObject("sun_turret");
            go.transform.position = at;
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sortingLayerName = ModWeapon.SortingLayer;
            sr.sortingOrder = ModWeapon.SortingOrder + 3;   // above the rays

            SunTurret s = go.AddComponent<SunTurret>();
            s.owner = owner;
            s.start = at;
            float rad = rotation * Mathf.Deg2Rad;
            s.dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            s.anim = SpriteAnim.On(go, "sun_idle");

            // One dealer per turret, credited to the owner and counted toward the EX meter; its
            // multiplier is refreshed before each volley.
            s.dealer = new DamageDealer(RayDamage, 0.05f, DamageDealer.DamageSource.Ex, false, true, true);
            s.dealer.PlayerId = owner.id;
            new MeterScoreTracker(MeterScoreTracker.Type.Ex).Add(s.dealer);

            go.transform.localScale = Vector3.one * 0.3f;
            Current = s;
            AudioManager.Play("player_weapon_charge_full_impact");
        }

        private void FixedUpdate()
        {
            if (exploding) return;
            // Losing the owner or the level ending detonates the turret.
            if (owner == null || Level.Current == null || Level.Current.Ending) { Explode(); return; }

            float dt = CupheadTime.FixedDelta;
            t += dt;
            dealer.FixedUpdate();

            if (t < LaunchTime)
            {
                // Sine easing covers LaunchDistance by LaunchTime, fast at first: at t = 0.225 s,
                // k = sin(45°) ≈ 0.707, about 212 units out.
                float k = Mathf.Sin(t / LaunchTime * Mathf.PI * 0.5f);
                transform.position = start + dir * LaunchDistance * k;
                // Scale overshoots from 0.3 to 1.15 by 0.27 s, then settles to 1 by the end of the
                // launch.
                float sz = t < 0.27f ? Mathf.Lerp(0.3f, 1.15f, t / 0.27f)
                                     : Mathf.Lerp(1.15f, 1f, (t - 0.27f) / (LaunchTime - 0.27f));
                transform.localScale = Vector3.one * sz;
                hoverAt = transform.position;
            }
            else
            {
                float th = (t - LaunchTime) * 1.6f;
                // The quarter-turn phase makes both offsets zero at th = 0, so hovering starts
                // exactly at hoverAt. x swings ±14 and y ±8 at twice the rate.
                Vector2 at = hoverAt + new Vector2(Mathf.Cos(th + Mathf.PI * 0.5f) * 14f, Mathf.Sin(th * 2f) * 8f);
                if (overheated) at += UnityEngine.Random.insideUnitCircle * 3.5f;
                transform.position = at;
                transform.localScale = Vector3.one;
            }

            // Overheat starts at Life − Overheat = 8.8 s; from then on no shots are fired and the
            // hover jitters.
            if (!overheated && t >= Life - Overheat)
            {
                overheated = true;
                anim.Play("sun_angry", true);
            }
            if (t >= Life) { Explode(); return; }

            shotTimer -= dt;
            // A volley resets the timer to the full cooldown, and an empty scan retries after 0.2
            // s. The first volley waits FirstShot, 0.6 s, after launch.
            if (!overheated && shotTimer <= 0f)
                shotTimer = Shoot() ? Cooldown : 0.2f;
        }

        private bool Shoot()
        {
            List<Collider2D> targets = Targets(transform.position, Reach, MaxTargets);
            if (targets.Count == 0) return false;

            anim.Play("sun_shoot", false);
            // Goes back to the idle loop after the shot animation unless the turret has since
            // overheated or started exploding.
            anim.onEnd = () => { if (!overheated && !exploding) anim.Play("sun_idle", true); };
            dealer.DamageMultiplier = ModWeapon.PlayerDamageMultiplier(owner);

            foreach (Collider2D col in targets)
            {
                SunRay.Fire(transform.position, col);
                // The ray is drawn even when no damage lands; only the hit effect depends on it.
                if (dealer.DealDamage(col.gameObject) > 0f)
                    FX.Play("sun_ray_hit", col.bounds.center, UnityEngine.Random.Range(0f, 360f));
            }
            AudioManager.Play("player_weapon_peashot_miss");
            return true;
        }

        /// <summary>At most one collider per receiver, taking its nearest.</summary>
        internal static List<Collider2D> Targets(Vector2 from, float reach = 1500f, int maxTargets = 4)
        {
            // Keyed by receiver, so an enemy with several colliders counts once, through its
            // nearest collider by bounds center; on a tie the first one found stays.
            Dictionary<DamageReceiver, Collider2D> best = new Dictionary<DamageReceiver, Collider2D>();
            foreach (Collider2D c in Physics2D.OverlapCircleAll(from, reach))
            {
                if (c == null || !c.CompareTag("Enemy")) continue;
                DamageReceiver r = c.GetComponent<DamageReceiver>() ?? c.GetComponent<DamageReceiverChild>()?.Receiver;
                if (r == null || !r.enabled) continue;
                Collider2D prev;
                if (best.TryGetValue(r, out prev) &&
                    ((Vector2)c.bounds.center - from).sqrMagnitude >= ((Vector2)prev.bounds.center - from).sqrMagnitude)
                    continue;
                best[r] = c;
            }
            List<Collider2D> list = new List<Collider2D>(best.Values);
            list.Sort((a, b) => ((Vector2)a.bounds.center - from).sqrMagnitude.CompareTo(((Vector2)b.bounds.center - from).sqrMagnitude));
            // After sorting by squared distance the list is cut to maxTargets, e.g. six receivers
            // in reach leave the four nearest. Shorter lists are returned as they are.
            if (list.Count > maxTargets) list.RemoveRange(maxTargets, list.Count - maxTargets);
            return list;
        }

        public void Explode()
        {
            // The guard makes the body run once, whether it is reached by timeout, a new Launch or
            // the level ending.
            if (exploding) return;
            exploding = true;
            if (Current == this) Current = null;
            transform.localScale = Vector3.one;

            // Clearing the shot callback stops it from restarting the idle loop over the
            // explosion; destroyOnEnd then removes the object when the sheet finishes.
            anim.onEnd = null;
            anim.Play("sun_explode", false);
            anim.destroyOnEnd = true;

            if (owner != null)
                Blast.At(owner, transform.position, BlastRadius, BlastDamage,
                         DamageDealer.DamageSource.Ex);
            AudioManager.Play("player_weapon_arc_ex_explosion");
            if (CupheadLevelCamera.Current != null) CupheadLevelCamera.Current.Shake(12f, 0.5f, false);
        }

        private void OnDestroy()
        {
            // Covers destruction that skips Explode, so Current does not keep pointing at this
            // turret.
            if (Current == this) Current = null;
        }
    }

    public class SunRay : MonoBehaviour
    {
        private const float SegLen = 96f;
        private const float Life = 0.32f;

        private readonly List<Transform> segs = new List<Transform>();
        private Vector2 from;
        private Collider2D target;
        private Vector2 lastTo;
        private float t;

        public static void Fire(Vector2 from, Collider2D target)
        {
            GameObject go = new GameObject("sun_ray");
            SunRay s = go.AddComponent<SunRay>();
            s.from = from;
            s.target = target;
            s.lastTo = target.bounds.center;

            const int count = 20;   // enough segments to cover the turret's reach
            for (int i = 0; i < count; i++)
            {
                GameObject seg = new GameObject("seg" + i);
                seg.transform.SetParent(go.transform, false);
                seg.transform.localPosition = new Vector3(i * SegLen + SegLen * 0.5f, 0, 0);
                SpriteRenderer r = seg.AddComponent<SpriteRenderer>();
                r.sortingLayerName = ModWeapon.SortingLayer;
                r.sortingOrder = ModWeapon.SortingOrder + 2;
                SpriteAnim.On(seg, "sun_ray").time = i * 0.04f;
                s.segs.Add(seg.transform);
            }
            s.Place();
        }

        private void Place()
        {
            if (target != null && target.enabled) lastTo = target.bounds.center;  // keep the last point once it's gone
            Vector2 d = lastTo - from;
            float len = d.magnitude;
            transform.position = from;
            // The whole ray rotates to face the target point, so segments only need local x
            // offsets.
            transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);

            // Segments past the target are hidden; the last one is cut short.
            float k = t < 0.06f ? t / 0.06f : (t > Life - 0.12f ? Mathf.Max(0f, (Life - t) / 0.12f) : 1f);
            // k fades thickness in over the first 0.06 s and out over the last 0.12 s of the 0.32
            // s life. For a length of 250, segments 0 and 1 are full. Segment 2 starts at 192 with
            // frac ≈ 0.60 and is centered at about 221, and segments 3 onward are hidden.
            for (int i = 0; i < segs.Count; i++)
            {
                float start = i * SegLen;
                bool on = start < len;
                segs[i].gameObject.SetActive(on);
                if (!on) continue;
                float frac = Mathf.Min(1f, (len - start) / SegLen);
                segs[i].localPosition = new Vector3(start + SegLen * frac * 0.5f, 0, 0);
                segs[i].localScale = new Vector3(frac, k, 1);
            }
        }

        private void Update()
        {
            // Uses frame time rather than the fixed step, and destroys the ray at Life before it
            // would be placed again.
            t += CupheadTime.Delta;
            if (t >= Life) { Destroy(gameObject); return; }
            Place();
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Ink Ray, sheets "ink_beam" / "ink_flood":
    ///   Basic: a hitscan beam that damages every enemy along it every 0.1 s.
    ///   Damage falls off for enemies further down the line (100/95/90/80%),
    ///   with a 0.08 s per-receiver cooldown.
    ///   EX: an ink flood that rushes forward along the aim line up to the
    ///   full beam length, damaging everything it reaches, then breaks apart.
    /// </summary>
    public class InkRayWeapon : ModWeapon
    {
        public const float Tick = 0.1f;
        public const float TickDamage = 3.5f;
        public const float Length = 2400f;

        // damage multiplier per enemy along the beam, nearest first
        public static readonly float[] Falloff = { 1f, 0.95f, 0.9f, 0.8f };

        protected override bool rapidFire { get { return true; } }
        protected override float rapidFireRate { get { return Tick; } }

        public struct BeamHit
        {
            public GameObject go;
            public Vector2 point;
            public float distance;
        }

        /// <summary>
        /// Enabled enemy receivers under a circle cast of the given radius
        /// along the beam, nearest first, each receiver once.
        /// </summary>
        public static List<BeamHit> EnemiesAlong(Vector2 origin, Vector2 dir, float radius)
        {
            // Casts always run the full beam length; the EX trims hits by reach itself.
            var casts = Physics2D.CircleCastAll(origin, radius, dir, Length);
            var seen = new HashSet<DamageReceiver>();
            var hits = new List<BeamHit>();
            foreach (var c in casts.OrderBy(x => x.distance))
            {
                if (c.collider == null || !c.collider.CompareTag("Enemy")) continue;
                var go = c.collider.gameObject;
                var receiver = go.GetComponent<DamageReceiver>();
                // Colliders on child parts resolve to their parent receiver through
                // DamageReceiverChild.
                if (receiver == null) { var child = go.GetComponent<DamageReceiverChild>(); receiver = child != null ? child.Receiver : null; }
                if (receiver == null || !receiver.enabled) continue;
                // one enemy can have several colliders; count its receiver once
                if (!seen.Add(receiver)) continue;
                hits.Add(new BeamHit { go = go, point = c.point, distance = c.distance });
            }
            return hits;
        }

        private DamageDealer dealer;
        private InkBeam beam;

        private void FixedUpdate()
        {
            // The weapon drives its own dealer's cooldown timers, as it is not a projectile.
            dealer?.FixedUpdate();
        }

        public override void BeginBasic()
        {
            BasicSoundLoop("player_weapon_spread_loop", "player_weapon_spread_loop_p2");
            base.BeginBasic();
        }

        public override void EndBasic()
        {
            base.EndBasic();
            StopLoopSound("player_weapon_spread_loop", "player_weapon_spread_loop_p2");
            if (beam != null) beam.Stop();
            beam = null;
        }

        protected override AbstractProjectile FireBasic()
        {
            // The beam is recreated after it was stopped if firing resumes, restarting the loop
            // sound.
            if (beam == null) { BasicSoundLoop("player_weapon_spread_loop", "player_weapon_spread_loop_p2"); beam = InkBeam.Create(this, false); }
            if (dealer == null)
            {
                dealer = new DamageDealer(TickDamage, 0.080f);                        // 0.08 s cooldown
                dealer.PlayerId = player.id;
                dealer.OnDealDamage += OnDealDamage;
            }
            Vector2 origin = BulletPos;
            float angle = BulletRot * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            int d = 0;
            foreach (var h in EnemiesAlong(origin, dir, 18f))
            {
                // Enemies past the fourth all take 80%: d is clamped to the last entry.
                float mult = Falloff[Mathf.Min(d, Falloff.Length - 1)]; // first damagable enemy on Falloff[0]
                dealer.SetDamage(TickDamage * mult);
                dealer.DamageMultiplier = PlayerDamageMultiplier(player);
                if (dealer.DealDamage(h.go) > 0f && Random.value < 0.45f)
                    FX.Play("ink_splat",
                        h.point, Random.Range(0f, 360f), 0.7f + 0.15f * Random.value);
                // d counts every enemy along the line, including ones still on cooldown, so the
                // falloff steps by position.
                d++;
            }
            return null; // the beam is a hitscan, no travelling projectile
        }

        protected override AbstractProjectile FireEx()
        {
            AudioManager.Play("player_weapon_charge_full_impact");
            InkBeam.Create(this, true);
            return null;
        }
    }

    /// <summary>
    /// The ink stream, drawn as a row of animated segments.
    /// Basic: follows the muzzle and fades out once firing stops.
    /// EX: a flood that rushes out from the EX position, damages what it
    /// reaches, drips ink, then breaks apart segment by segment.
    /// </summary>
    public class InkBeam : MonoBehaviour
    {
        private const float SegLen = 96f;

        private float life = 0.75f;
        private float fade = 1f;

        private InkRayWeapon weapon;
        private bool ex;
        private readonly List<SpriteRenderer> segs = new List<SpriteRenderer>();
        private SpriteRenderer flare; private SpriteRenderer head;
        private int broken = -1;
        private float t;
        private DamageDealer dealer;
        private float tickTimer;
        private Vector2 exOrigin;
        private Vector2 exDir;
        private bool stopping;

        /// <summary>
        /// 14000 units/s reaches the 2400 length in about 0.17 s; 25 segments break 0.012 s apart
        /// over 0.3 s, plus 0.45 s for the break animation.
        /// </summary>
        private const float Rush = 14000f; const float BreakStagger = 0.012f; const float BreakTime = 0.45f;
        private float reach; private float dripTimer;
        private const float FloodHalfThick = 62f;

        public static InkBeam Create(InkRayWeapon weapon, bool ex)
        {
            var go = new GameObject(ex ? "ink_flood" : "ink_beam");
            var me = go.AddComponent<InkBeam>();
            me.weapon = weapon;
            me.ex = ex;

            string sheet = ex ? "ink_flood" : "ink_beam";
            // 25 segments of 96 units cover 2400, the full beam length.
            int count = Mathf.CeilToInt(InkRayWeapon.Length / SegLen); // enough segments for a full-length beam
            for (int i = 0; i < count; i++)
            {
                var seg = new GameObject("seg" + i);
                seg.transform.SetParent(go.transform, false);
                seg.transform.localPosition = new Vector3(i * SegLen + SegLen * 0.5f, 0f, 0f);
                var r = seg.AddComponent<SpriteRenderer>();
                r.sortingLayerName = ModWeapon.SortingLayer;
                r.sortingOrder = ModWeapon.SortingOrder + 1;
                var anim = SpriteAnim.On(seg, sheet, loop: true);
                // phase each segment differently or the whole stream shimmers
                // as one block
                anim.time = i * 0.037f;
                // Basic segments show at once; EX segments wait for Flow to reveal them.
                r.enabled = !ex; // hidden until the flood reaches it
                me.segs.Add(r);
            }

            // the flare at the source end
            var fl = new GameObject("flare");
            fl.transform.SetParent(go.transform, false);
            me.flare = fl.AddComponent<SpriteRenderer>();
            me.flare.sortingLayerName = ModWeapon.SortingLayer;
            me.flare.sortingOrder = ModWeapon.SortingOrder + 2;
            SpriteAnim.On(fl, ex ? "ink_flood_start" : "ink_beam_start");
            if (ex)
            {
                // the head riding the front of the flood
                var hd = new GameObject("head");
                hd.transform.SetParent(go.transform, false);
                me.head = hd.AddComponent<SpriteRenderer>();
                me.head.sortingLayerName = ModWeapon.SortingLayer;
                me.head.sortingOrder = ModWeapon.SortingOrder + 2;
                SpriteAnim.On(hd, "ink_flood_head");
                fl.transform.localScale = Vector3.zero; // the flare grows in while the flood starts

                // The EX direction and origin are fixed at fire time; the flood does not follow
                // later aiming.
                me.exOrigin = weapon.Manager.ExPosition;
                float ang = weapon.Manager.GetBulletRotation() * Mathf.Deg2Rad;
                me.exDir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                // Damage 4 every 0.1 s as super damage; its hits are counted toward the super
                // meter.
                me.dealer = new DamageDealer(4f, 0.1f, DamageDealer.DamageSource.Super, false, true, true);
                me.dealer.PlayerId = weapon.Player.id;
                new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(me.dealer);
                CupheadLevelCamera.Current.Shake(8f, 0.6f);
            }
            me.Place();
            return me;
        }

        /// <summary>
        /// Called when the basic fire ends: the beam stops following the
        /// muzzle and fades out.
        /// </summary>
        public void Stop() { stopping = true; }

        // basic: at the muzzle; EX: where it was fired, along the aim direction
        private void Place()
        {
            Vector2 pos = ex ? exOrigin : weapon.Manager.GetBulletPosition();
            float rot = ex ? Mathf.Atan2(exDir.y, exDir.x) * Mathf.Rad2Deg
                           : weapon.Manager.GetBulletRotation();
            transform.position = pos;
            transform.eulerAngles = new Vector3(0f, 0f, rot);
        }

        private void LateUpdate()
        {
            if (weapon == null || weapon.Player == null) { Destroy(gameObject); return; }
            // the EX ends on its own; the basic one ends with the fire
            if (ex) return;
            if (stopping || weapon.Manager.CurrentWeapon != weapon || !weapon.Manager.IsShooting)
            {
                // Fades over about 1/12 s, driven by unscaled-independent frame time.
                fade -= Time.deltaTime * 12f;
                if (fade <= 0f) { Destroy(gameObject); return; }
            }
            // After Stop the beam stays where it was while fading.
            if (!stopping) Place();
            foreach (var seg in segs)
                seg.transform.localScale = new Vector3(1f, fade, 1f);
            flare.transform.localScale = Vector3.one * fade;
        }

        private void FixedUpdate()
        {
            if (!ex) return;
            float dt = CupheadTime.FixedDelta;
            t += dt;
            dealer.FixedUpdate();

            if (t < life)
            {
                Flow(dt);
            }
            else if (broken < 0)
            {
                // the flood is spent: hide the head, play the end flare and
                // a few drips
                head.enabled = false;
                flare.transform.localScale = Vector3.one;
                SpriteAnim.On(flare.gameObject, "ink_flood_end", loop: false);
                for (int i = 0; i < 4; i++) Drip(Random.Range(0, VisibleSegs()));
            }
            // Breaks any segments whose staggered time has passed, several per step if the frame
            // was long.
            while (broken + 1 < segs.Count && t >= life + (broken + 1) * BreakStagger)
            {
                var seg = segs[++broken];
                seg.transform.localScale = Vector3.one;
                if (seg.enabled) SpriteAnim.On(seg.gameObject, "ink_flood_break", loop: false);
            }
            // Destroyed after life, every segment's stagger and the break animation: 0.75 + 0.3 +
            // 0.45 = 1.5 s.
            if (t >= life + segs.Count * BreakStagger + BreakTime) Destroy(gameObject);
        }

        private void Flow(float dt)
        {
            reach = Mathf.Min(InkRayWeapon.Length, t * Rush);
            for (int i = 0; i < segs.Count; i++)
            {
                // show the segments the flood has reached
                segs[i].enabled = i * SegLen < reach - SegLen * 0.3f;
                // a slight wobble in thickness along the flood
                segs[i].transform.localScale = new Vector3(1f,
                    1f + 0.05f * Mathf.Sin(t * 38f + i * 0.7f), 1f);
            }
            // the head rides the front until the full length is reached
            head.enabled = reach < InkRayWeapon.Length;
            head.transform.localPosition = new Vector3(reach - 12f, 0f, 0f);
            // the flare pops up to 1.2 in the first 0.08 s, then settles at 1
            float flareS = t < 0.08f ? t / 0.08f * 1.2f
                : t < 0.14f ? 1.2f - (t - 0.08f) / 0.06f * 0.2f : 1f;
            flare.transform.localScale = Vector3.one * flareS;

            // damage everything within reach once per tick
            tickTimer -= dt;
            if (tickTimer <= 0f)
            {
                tickTimer = InkRayWeapon.Tick;
                dealer.DamageMultiplier = ModWeapon.PlayerDamageMultiplier(weapon.Player);
                foreach (var h in InkRayWeapon.EnemiesAlong(exOrigin, exDir, 70f))
                    if (h.distance <= reach && dealer.DealDamage(h.go) > 0f
                        && Random.value < 0.6f)
                        FX.Play("ink_splat", h.point + Random.insideUnitCircle * 30f,
                            Random.Range(0f, 360f), 1.2f);
            }

            dripTimer -= dt;
            if (dripTimer <= 0f)
            {
                dripTimer = 0.05f;
                Drip(Random.Range(0, VisibleSegs()));
            }
        }

        /// <summary>
        /// Drips only come from the first 1500 units, and there is always at least one candidate
        /// segment.
        /// </summary>
        private int VisibleSegs() { return Mathf.Clamp(Mathf.FloorToInt(Mathf.Min(reach, 1500f) / SegLen), 1, segs.Count); }

        private void Drip(int seg)
        {
            // drips fall from the lower side of the flood; none when it runs too steep
            Vector2 side = new Vector2(-exDir.y, exDir.x);
            // Choose the perpendicular pointing downward.
            if (side.y > 0f) side = -side;
            // No drips when the flood is near vertical, where the downward side barely points
            // down.
            if (side.y > -0.35f) return;
            Vector2 pos = exOrigin + exDir * (seg * SegLen + Random.Range(0f, SegLen))
                          + side * 54f;
            FX.Play("ink_drip", pos, 0f, Random.Range(0.75f, 1.1f), false, 0);
        }
    }
}

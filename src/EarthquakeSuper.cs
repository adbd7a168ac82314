using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// EX earthquake. Jump up, drop to the ground, then a split in the ground runs both ways and crumbles as it goes, rocks fall at random all over, and the ground throws out tremors that cross the screen.
    /// </summary>
    public class EarthquakeSuper : ModSuper
    {
        /// <summary>Damage to everything standing on the ground.</summary>
        public const float QuakeDamage = 50f;
        public const float RockDamage = 4f;
        public const int Rocks = 7;
        /// <summary>This close to the floor already means landed.</summary>
        public const float GroundTolerance = 110f;

        protected override IEnumerator Run()
        {
            AudioManager.Play("player_super_beam_start");
            Vector3 start = player.transform.position;
            // Floor is looked up at most 900 below the start; when nothing is found or it is more
            // than 700 down, the stomp lands back at the start height.
            float floor = GroundBelow(start, 900f);

            BeginPose("Jump", "Jump_Ball");
            // lift off
            yield return Move(start + Vector3.up * 190f, 0.32f, t => 1f - (1f - t) * (1f - t));
            // stomp down
            Play("Ex.Down_Air", "Super_Power_Up");
            yield return Wait(0.16f);
            float y = float.IsInfinity(floor) || start.y - floor > 700f ? start.y : floor;
            // Ease in, so the fall speeds up into the impact.
            yield return Move(new Vector3(start.x, y, 0f), 0.11f, t => t * t);
            // The player is unfrozen right at impact; Release follows 0.55 s later.
            Unfreeze();
            Impact(new Vector2(start.x, y));
            yield return Wait(0.55f);
            Release();
            yield return Wait(2.5f);
            // Waits 2.5 s so the falling rocks, which run on this object, finish before it is
            // destroyed.
            Destroy(gameObject);
        }

        void Impact(Vector2 at)
        {
            AudioManager.Play("player_plane_bomb_explosion");
            AudioManager.Play("player_weapon_bouncer_ex_explosion");
            CupheadLevelCamera.Current.Shake(34f, 1.1f, false);
            // one quake in the middle, a split crevice on the ground
            FX.Play("quake_impact", at + Vector2.up * 40f, 0f, 1f, false, 6);
            FX.Play("quake_crack", at, 0f, 1f, false, -40);
            // a wall runs along each side of the crevice and crumbles there
            foreach (float side in new[] { -1f, 1f })
            {
                var wave = new GameObject("quake_wave").AddComponent<QuakeWave>();
                wave.transform.position = at;
                wave.dir = side;
            }
            // shockwave from the middle, everything on the ground goes down
            Blast.At(player, at, 5000f, QuakeDamage, DamageDealer.DamageSource.Super,
                r => OnGround(r));
            StartCoroutine(RocksFall());
        }

        public static bool OnGround(DamageReceiver r)
        {
            var hitbox = r.GetComponentInChildren<Collider2D>();
            if (hitbox == null) return false;
            Bounds b = hitbox.bounds;
            // Probes from 10 above the hitbox bottom so the probe does not start below the floor.
            float ground = GroundBelow(new Vector2(b.center.x, b.min.y + 10f), 1500f);
            return b.min.y - ground < GroundTolerance;
        }

        IEnumerator RocksFall()
        {
            var cam = CupheadLevelCamera.Current;
            for (int i = 0; i < Rocks; i++)
            {
                yield return CupheadTime.WaitForSeconds(this, UnityEngine.Random.Range(0.08f, 0.2f));
                Vector3 p = cam != null ? cam.transform.position : Vector3.zero;
                // Rocks start 420 above the camera centre and anywhere within 560 to each side of
                // it.
                var at = new Vector2(p.x + UnityEngine.Random.Range(-560f, 560f), p.y + 420f);
                var r = ModProjectile.Spawn<BasicShot>("quake_rock", at, -90f,
                    Vector3.one * UnityEngine.Random.Range(0.8f, 1.2f), 22f);
                r.Setup(player, RockDamage, 1f);
                r.velocity = new Vector2(UnityEngine.Random.Range(-60f, 60f), -200f);
                r.gravity = 2600f;
                r.faceVelocity = false;
                r.spin = UnityEngine.Random.Range(-400f, 400f);
                r.life = 2.5f;
                r.KillOffscreen = false;
                r.DamageSource = DamageDealer.DamageSource.Super;
                r.DeathSheet = "quake_rock_pop";
                r.onDie = (b, hit) => AudioManager.Play("player_weapon_peashot_miss");
                new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(r);
            }
        }
    }
}

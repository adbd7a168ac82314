using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Cork Gun, sheet "cork_projectile":
    ///   Basic: a single fast cork that bounces off walls, floor, ceiling and
    ///   enemies up to 4 times, 0.3 s between shots.
    ///   EX: one fast cork that bursts into 4 smaller bouncing corks on its
    ///   first contact.
    /// </summary>
    public class CorkWeapon : ModWeapon
    {
        public const float FireRate = 0.3f;
        public const float Damage = 6.5f;
        public const float Speed = 1150f;

        protected override bool rapidFire { get { return true; } }
        protected override float rapidFireRate { get { return FireRate; } }

        private static int shotsLogged;

        protected override AbstractProjectile FireBasic()
        {
            if (Plugin.TestCommands && shotsLogged++ < 3)
                Plugin.Log.LogInfo("[cork] fire at " + BulletPos + " rot " + BulletRot);
            AudioManager.Play("player_weapon_crackshot_shoot");
            var cork = ModProjectile.Spawn<CorkProjectile>("cork_fly", BulletPos, BulletRot, BulletScale,
                radius: 16);
            // Damage rate 0.25 s lets one cork hit the same enemy again after bouncing back into
            // it.
            cork.Setup(player, Damage, 0.25f);
            cork.speed = Speed;
            // Four bounces means up to five contacts: the fifth contact kills it in Bounce.
            cork.bouncesLeft = 4;
            cork.DeathSheet = "cork_pop";
            Hook(cork);
            FX.Play("cork_muzzle", BulletPos, BulletRot);
            return cork;
        }

        protected override AbstractProjectile FireEx()
        {
            AudioManager.Play("player_weapon_peashot_ex");
            var cork = ModProjectile.Spawn<CorkProjectile>("cork_ex_fly", ExPos, BulletRot, BulletScale, radius: 40);
            cork.Setup(player, 12f, 1f);
            cork.speed = 1300f;
            // Zero bounces is never reached here because burstOnHit makes the first contact burst
            // instead.
            cork.bouncesLeft = 0;
            cork.burstOnHit = true;
            cork.DeathSheet = "cork_ex_burst";
            TrackEx(cork);
            Hook(cork);
            return cork;
        }
    }

    /// <summary>
    /// A travelling cork ball: bounces off walls, floor, ceiling and enemies
    /// until it runs out of bounces.
    /// </summary>
    public class CorkProjectile : ModProjectile
    {
        public float speed;
        public int bouncesLeft;
        public bool burstOnHit;

        private Vector2 velocity;
        private float bounceCooldown;

        protected override void Awake()
        {
            base.Awake();
            // Every contact is handled by Bounce, so none of the default collision deaths may
            // fire.
            CollisionDeath.Enemies = false;
            CollisionDeath.Walls = false;
            CollisionDeath.Ground = false;
            CollisionDeath.Ceiling = false;
            MaxLifetime = 4f;
        }

        protected override void Start()
        {
            base.Start();
            // Velocity is built in Start, after Spawn and the setters have run, so speed must be
            // set before the first frame.
            velocity = (Vector2)transform.right * speed;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (dead) return;
            float dt = CupheadTime.FixedDelta;
            bounceCooldown -= dt;
            transform.position += (Vector3)(velocity * dt);
            // the art is drawn facing right, keep it upright when travelling left
            transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg);
            // Flipping Y rather than X keeps the sprite upright once the rotation has turned it
            // past 90 degrees.
            transform.localScale = new Vector3(1f, velocity.x < 0f ? -1f : 1f, 1f);
        }

        protected override void OnCollisionEnemy(GameObject hit, CollisionPhase phase)
        {
            if (phase != CollisionPhase.Enter || dead) return;
            base.OnCollisionEnemy(hit, phase); // parry detection
            Hit(hit);
            var col = hit.GetComponent<Collider2D>();
            // Bounce from the collider's centre when there is one, since the transform may sit far
            // from the hitbox.
            Vector2 center = col != null ? (Vector2)col.bounds.center : (Vector2)hit.transform.position;
            // bounce off whatever direction we hit from
            Vector2 normal = (Vector2)transform.position - center;
            // center-on-center hits give a near-zero normal; turn back instead
            Bounce(normal.sqrMagnitude < 1f ? -velocity : normal);
        }

        protected override void OnCollisionGround(GameObject hit, CollisionPhase phase)
        {
            if (phase == CollisionPhase.Enter) Bounce(Vector2.up);
        }

        protected override void OnCollisionCeiling(GameObject hit, CollisionPhase phase)
        {
            if (phase == CollisionPhase.Enter) Bounce(Vector2.down);
        }

        protected override void OnCollisionWalls(GameObject hit, CollisionPhase phase)
        {
            if (phase != CollisionPhase.Enter) return;
            // hit a wall: reflect horizontally away from it
            float camX = CupheadLevelCamera.Current != null ? CupheadLevelCamera.Current.transform.position.x : 0f;
            // Wall side is judged against the camera centre: left of centre bounces right, right
            // of centre bounces left.
            Bounce(transform.position.x < camX ? Vector2.right : Vector2.left);
        }

        private void Bounce(Vector2 normal)
        {
            // The 0.05 s cooldown stops overlapping colliders from spending several bounces in one
            // contact.
            if (dead || bounceCooldown > 0f) return;
            if (burstOnHit) { Burst(); return; }
            if (bouncesLeft <= 0) { Die(); return; }
            bouncesLeft--;
            bounceCooldown = 0.05f;
            // head off along the surface normal with some scatter
            float angle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg
                          + Random.Range(-75f, 75f);
            velocity = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * speed;
            FX.Play("cork_bounce", (Vector2)transform.position, Random.Range(0f, 360f), 0.8f);
            AudioManager.Play("player_weapon_peashot_miss");
        }

        /// <summary>
        /// EX finish: 4 small corks scattered diagonally from the burst point.
        /// </summary>
        private void Burst()
        {
            for (int i = 0; i < 4; i++)
            {
                // Diagonals 45, 135, 225 and 315 degrees, each jittered by up to 15 degrees.
                float angle = 45f + i * 90f + Random.Range(-15f, 15f);
                var mini = ModProjectile.Spawn<CorkProjectile>("cork_fly", (Vector2)transform.position, angle,
                    Vector3.one, 16);
                mini.Setup(Owner, 4f, 0.3f);
                // Mini corks count as super damage, like the EX that spawned them.
                mini.DamageSource = DamageDealer.DamageSource.Super;
                mini.speed = 1000f;
                mini.bouncesLeft = 1;
                mini.DeathSheet = "cork_pop";
            }
            AudioManager.Play("player_weapon_bouncer_ex_explosion");
            Die();
        }
    }
}

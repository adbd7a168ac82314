using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Flamethrower, sheet "flame_puff": a quick stream of puffs that travel
    /// forward from a stream sprite which follows the player's hand.
    /// Basic: each puff travels straight ahead, slows down and grows from
    /// 0.55 to 1.9 scale over its life; damage falls off with age.
    /// The stream and its end come from the sheets
    /// flame_stream_start/flame_stream/flame_stream_end.
    /// EX: launches a Sun Turret.
    /// </summary>
    public class FlamethrowerWeapon : ModWeapon
    {
        public const float PuffRate = 0.04f;
        public const float PuffDamage = 2.1f;
        public const float PuffSpeed = 1200f;
        public const float PuffLife = 0.37f;

        protected override bool rapidFire { get { return true; } }
        protected override float rapidFireRate { get { return PuffRate; } }

        private GameObject nozzle;

        public override void BeginBasic()
        {
            BasicSoundLoop("player_weapon_spread_loop", "player_weapon_spread_loop_p2");
            base.BeginBasic();
        }

        public override void EndBasic()
        {
            base.EndBasic();
            StopLoopSound("player_weapon_spread_loop", "player_weapon_spread_loop_p2");
            // Destroying the stream triggers FollowHand.OnDestroy, which plays the stream's end
            // frames.
            if (nozzle != null) Destroy(nozzle);
        }

        protected override AbstractProjectile FireBasic()
        {
            Vector2 pos = BulletPos;
            float angle = BulletRot;

            // One stream object for the whole burst of fire; it is created on the first puff and
            // reused.
            if (nozzle == null)
            {
                // the stream sprite: plays its start once, then loops,
                // following the hand
                nozzle = new GameObject("flame_stream");
                var r = nozzle.AddComponent<SpriteRenderer>();
                r.sortingLayerName = SortingLayer;
                r.sortingOrder = SortingOrder + 2;
                var anim = SpriteAnim.On(nozzle, "flame_stream_start", loop: false);
                // When the start animation finishes it switches to the looping stream sheet.
                anim.onEnd = () => anim.Play("flame_stream");
                nozzle.AddComponent<FollowHand>().weapon = this;
            }

            angle += Random.Range(-4f, 4f); // puffs fan from the stream
            var puff = ModProjectile.Spawn<FlamePuff>("flame_puff", pos, angle,
                Vector3.one, 22);
            puff.Setup(player, PuffDamage, 1f);
            // ±8% speed spread so successive puffs don't stack into one line.
            puff.speed = PuffSpeed * Random.Range(0.92f, 1.08f);
            puff.life = PuffLife;
            // the puff's own sprite is hidden - the stream sprites carry the look
            puff.Sprite.enabled = false;
            puff.falloff = true;
            Hook(puff);
            return puff;
        }

        protected override AbstractProjectile FireEx()
        {
            // no bullet: the Sun Turret handles itself
            SunTurret.Launch(player, ExPos, BulletRot);
            // Returning null: no projectile is tracked for this EX.
            return null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (nozzle != null) Destroy(nozzle);
        }

        /// <summary>
        /// Keeps the stream sprite at the muzzle position, rotation and scale.
        /// When firing stops it plays the stream's end frames in place and
        /// removes itself.
        /// </summary>
        public class FollowHand : MonoBehaviour
        {
            public FlamethrowerWeapon weapon;

            private void LateUpdate()
            {
                // The stream removes itself as soon as firing stops, even if EndBasic was not
                // called.
                if (weapon == null || weapon.Player == null || !weapon.Manager.IsShooting)
                {
                    Destroy(gameObject);
                    return;
                }
                Place();
            }

            private void Place()
            {
                transform.position = weapon.Manager.GetBulletPosition();
                transform.eulerAngles = new Vector3(0f, 0f, weapon.Manager.GetBulletRotation());
                transform.localScale = weapon.Manager.GetBulletScale();
            }

            private void OnDestroy()
            {
                var r = GetComponent<SpriteRenderer>();
                // Skipped during scene unload, so no end effect is spawned into a scene that is
                // going away.
                if (r == null || !r.enabled || !gameObject.scene.isLoaded) return;
                var end = FX.Play("flame_stream_end", transform.position, transform.eulerAngles.z);
                if (end != null) end.transform.localScale = transform.localScale;
            }
        }
    }

    /// <summary>
    /// One flamethrower puff: travels straight ahead, grows as it matures,
    /// damage falls off as it ages. Removed at the end of its life.
    /// </summary>
    public class FlamePuff : ModProjectile
    {
        public float speed;
        public float life;    // seconds
        public float grow = 1.9f;
        public bool falloff;

        private Vector2 velocity;
        private float t;

        protected override void Awake()
        {
            base.Awake();
            // Puffs pass through everything; only their life ends them, so the death callback
            // below is emptied.
            CollisionDeath.SetAll(false);
            // Kept alive offscreen; MaxLifetime 3 s is only a backstop to the life check.
            KillOffscreen = false;
            MaxLifetime = 3f;
        }

        protected override void Start()
        {
            base.Start();
            velocity = (Vector2)transform.right * speed;
            if (Anim != null)
            {
                Anim.loop = false;
                // play the whole sheet once over the puff's life
                Anim.speed = Anim.sheet != null
                    ? Anim.sheet.frames.Length / Anim.sheet.Fps / life : 1f;
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (dead) return;
            float dt = CupheadTime.FixedDelta;
            t += dt;
            // travels straight ahead, slowing down as it ages
            transform.position += (Vector3)(velocity * dt * Mathf.Lerp(1f, 0.45f, t / life));
            // grows from 0.55 towards full size, quickly at first, then easing off
            float size = Mathf.Lerp(0.55f, grow, Mathf.Sqrt(Mathf.Clamp01(t / life)));
            transform.localScale = new Vector3(size, size, 1f);
            if (t >= life) Destroy(gameObject);
        }

        protected override void OnCollisionEnemy(GameObject hit, CollisionPhase phase)
        {
            if (dead || phase == CollisionPhase.Exit) return;
            // damage falls off the longer the puff has been alive
            if (falloff && damageDealer != null)
                damageDealer.SetDamage(Damage * Mathf.Lerp(1.4f, 0.3f, Mathf.Clamp01(t / life)));
            // Hit is attempted every Enter and Stay phase; the dealer's rate of 1 s limits how
            // often it lands.
            if (Hit(hit) > 0f && Random.value < 0.35f)
                FX.Play("flame_hit", (Vector2)transform.position, Random.Range(0f, 360f), 0.8f);
        }

        protected override void OnCollisionDie(GameObject hit, CollisionPhase phase) { }
    }
}

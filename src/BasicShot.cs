/*
 * Moves a projectile by hand each physics step: optional homing toward the nearest enemy receiver,
 * then gravity, then position, then facing or spin, and last a lifetime check. Start fills in
 * velocity and adds a running damage total to the dealer. The collision overrides decide piercing,
 * repeat hits and ground bounces. The lifetime, the damage cap, hits and the ground all end the
 * shot through Kill, which calls onDie before Die.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CupheadArsenal
{
    // A projectile moved by hand: speed, gravity, homing, piercing, ground
    // bounces and spin. ModProjectile supplies the damage plumbing; the motion
    // lives here.
    public class BasicShot : ModProjectile
    {
        public float homingDelay = 0.15f;
        public float life = 4f;
        public bool faceVelocity = true;

        // Motion.
        public float speed;
        public float gravity;
        public float homing;            // degrees per second
        public bool pierce;
        public bool multiHit;           // may hit the same thing more than once while piercing
        public float maxDamage;         // die after dealing this much
        public int groundBounces;
        public float spin;              // degrees per second, used when not facing velocity
        public Action<BasicShot, GameObject> onDie;

        private readonly HashSet<int> hitOnce = new HashSet<int>();

        protected override void Awake()
        {
            base.Awake();
            // Clears the CollisionDeath settings, so deaths come from the overrides below;
            // OnCollisionDie is left empty.
            CollisionDeath.SetAll(false);
            KillOffscreen = true;
            MaxLifetime = 10f;
        }

        public Vector2 velocity;

        private float t;
        private float dealt;

        protected override void Start()
        {
            base.Start();
            // A velocity set by the spawner before Start wins; otherwise the shot flies along its
            // right axis, e.g. rotated 90° with speed 800 it gives (0, 800).
            if (velocity == Vector2.zero)
                velocity = (Vector2)transform.right * speed;

            if (damageDealer != null)
                damageDealer.OnDealDamage += (d, r, dd) =>
                {
                    // The total counts every damaging hit; a maxDamage of zero or less means no
                    // cap.
                    dealt += d;
                    if (maxDamage > 0f && dealt >= maxDamage) Kill(null);
                };
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (dead) return;

            float dt = CupheadTime.FixedDelta;
            t += dt;

            // Homing in world space.
            if (homing > 0f && t > homingDelay)
            {
                Vector3? target = Nearest(transform.position);
                if (target != null)
                {
                    Vector2 want = (Vector2)target.Value - (Vector2)transform.position;
                    float cur = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
                    float wantA = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
                    // The turn is capped at homing·dt degrees per step, and the speed is kept
                    // through velocity.magnitude; e.g. 180°/s with a 0.02 s step turns at most
                    // 3.6°.
                    float next = Mathf.MoveTowardsAngle(cur, wantA, homing * dt) * Mathf.Deg2Rad;
                    velocity = new Vector2(Mathf.Cos(next), Mathf.Sin(next)) * velocity.magnitude;
                }
            }

            velocity.y -= gravity * dt;
            transform.position += (Vector3)(velocity * dt);

            if (faceVelocity)
            {
                transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg);
                // Flipping y while moving left keeps the sprite upright after it turns past 90°.
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x),
                    velocity.x < 0 ? -Mathf.Abs(transform.localScale.y) : Mathf.Abs(transform.localScale.y), 1);
            }
            else if (spin != 0f)
                transform.Rotate(0, 0, spin * dt);

            if (t >= life) Kill(null);
        }

        /// <summary>
        /// Compares squared distances to each enabled, active enemy receiver from
        /// FindOverlapScreenDamageReceivers, using its child collider's bounds center when it has
        /// one; returns null when none qualify.
        /// </summary>
        public static Vector3? Nearest(Vector3 from)
        {
            Vector3? best = null;
            float bestD = float.MaxValue;
            foreach (DamageReceiver r in AbstractProjectile.FindOverlapScreenDamageReceivers())
            {
                if (r == null || r.type != DamageReceiver.Type.Enemy || !r.enabled) continue;
                if (!r.gameObject.activeInHierarchy) continue;
                Collider2D c = r.GetComponentInChildren<Collider2D>();
                Vector3 p = c != null ? c.bounds.center : r.transform.position;
                float d = (p - from).sqrMagnitude;
                if (d < bestD) { bestD = d; best = p; }
            }
            return best;
        }

        protected override void OnCollisionEnemy(GameObject hit, CollisionPhase phase)
        {
            if (dead || phase == CollisionPhase.Exit) return;

            int key = hit.GetInstanceID();
            // Only a piercing, non-multiHit shot skips targets it has already damaged.
            if (pierce && !multiHit && hitOnce.Contains(key)) return;

            float dealt = Hit(hit);
            // A contact that dealt no damage is not remembered, so it can be retried. A
            // non-piercing shot dies only on a damaging hit.
            if (dealt > 0) hitOnce.Add(key);

            if (!pierce && dealt > 0) Kill(hit);
        }

        // Bounces only while moving down; otherwise the ground ends the shot.
        protected override void OnCollisionGround(GameObject hit, CollisionPhase phase)
        {
            if (phase != CollisionPhase.Enter || dead) return;
            if (groundBounces > 0 && velocity.y < 0f)
            {
                groundBounces--;
                // Each bounce keeps 62% of the fall speed, e.g. falling at 500 it rises at 310.
                // Horizontal speed is untouched.
                velocity.y = Mathf.Abs(velocity.y) * 0.62f;
                AudioManager.Play("player_weapon_peashot_miss");
                return;
            }
            Kill(hit);
        }

        protected override void OnCollisionDie(GameObject hit, CollisionPhase phase) { }

        public void Kill(GameObject hit)
        {
            // onDie gets the struck object, or null when time ran out or the damage cap was
            // reached.
            if (dead) return;
            if (onDie != null) onDie(this, hit);
            Die();
        }
    }
}

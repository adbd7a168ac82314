using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Base for player mod projectiles (cork ball, flame puff): a
    /// self-contained sprite-sheet sprite with a kinematic body and a trigger
    /// collider, built from code rather than from a prefab, dealing damage
    /// through its own DamageDealer.
    /// </summary>
    public class ModProjectile : AbstractProjectile
    {
        public string DeathSheet;     // played on death instead of just vanishing
        public float DeathScale = 1f;
        public float MaxLifetime = 10f;
        public bool KillOffscreen = true;
        public LevelPlayerController Owner;

        public SpriteRenderer Sprite { get; private set; }
        public SpriteAnim Anim { get; private set; }

        protected override float DestroyLifetime { get { return MaxLifetime; } }
        protected override bool DestroyedAfterLeavingScreen { get { return KillOffscreen; } }

        /// <summary>Hit circle used when a caller gives no radius.</summary>
        public const float DefaultRadius = 30f;

        /// <summary>
        /// Creates a projectile from scratch: sprite, kinematic body, and a
        /// trigger collider (radius &gt; 0 for a circle, else boxSize).
        /// </summary>
        public static T Spawn<T>(string sheet, Vector2 pos, float rotation, Vector3 scale,
                                 float radius = DefaultRadius, Vector2 boxSize = default, int? orderInLayer = null) where T : ModProjectile
        {
            var go = new GameObject(typeof(T).Name);
            // While inactive, added components don't run Awake, so the collider, body and sheet
            // are in place before it does.
            go.SetActive(false); // configure before AbstractProjectile.Awake wires the colliders
            go.tag = "PlayerProjectile";
            // Layer 12 is the layer assigned to every spawned projectile.
            go.layer = 12;
            go.transform.position = pos;
            go.transform.eulerAngles = new Vector3(0f, 0f, rotation);
            go.transform.localScale = scale;

            var sr = go.AddComponent<SpriteRenderer>();
            sr.sortingLayerName = ModWeapon.SortingLayer;
            sr.sortingOrder = orderInLayer ?? ModWeapon.SortingOrder;

            var rb = go.AddComponent<Rigidbody2D>();
            // Kinematic with no gravity: subclasses move the transform themselves.
            rb.isKinematic = true;
            rb.gravityScale = 0f;

            if (radius > 0f)
            {
                var circle = go.AddComponent<CircleCollider2D>();
                circle.isTrigger = true;
                circle.radius = radius;
            }
            else
            {
                var box = go.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                // With radius 0 and no boxSize the box has zero size.
                box.size = boxSize;
            }

            var p = go.AddComponent<T>();
            p.Sprite = sr;
            if (sheet != null)
                p.Anim = SpriteAnim.On(go, sheet, true);

            // fully configured: activate
            go.SetActive(true);
            return p;
        }

        protected override void Awake()
        {
            // added by code, so nothing was set up in an inspector: start from
            // the player projectile defaults
            if (DamagesType == null) DamagesType = new DamageDealer.DamageTypesManager();
            if (CollisionDeath == null) CollisionDeath = new CollisionProperties();
            // Defaults are applied every Awake, so subclasses change collision rules after
            // base.Awake, as the cork and puff do.
            DamagesType.PlayerProjectileDefault();
            CollisionDeath.PlayerProjectileDefault();
            base.Awake();
        }

        public void Setup(LevelPlayerController owner, float damage, float damageRate = 0f)
        {
            Owner = owner;
            PlayerId = owner.id;
            Damage = damage;
            DamageRate = damageRate;
        }

        protected override void SetTrigger(string trigger)
        {
            // Only the death trigger does anything; other animator calls are absorbed because
            // there is no Animator.
            if (trigger == OnDeathTrigger) PlayDeath();
        }

        protected override void SetInt(string integer, int i) { }
        protected override void SetBool(string boolean, bool b) { }
        protected override int GetVariants() { return 1; }

        /// <summary>
        /// Die in place: play the death sheet if there is one,
        /// then vanish.
        /// </summary>
        protected virtual void PlayDeath()
        {
            // A missing or unknown death sheet just destroys the object without an effect.
            if (DeathSheet != null && Art.Has(DeathSheet))
            {
                var fx = FX.Play(DeathSheet, transform.position,
                    Random.Range(0f, 360f), DeathScale);
                if (fx != null && Sprite != null)
                {
                    fx.sortingLayerName = Sprite.sortingLayerName;
                    // Draw the death effect just above the projectile it replaces.
                    fx.sortingOrder = Sprite.sortingOrder + 1;
                }
            }
            Destroy(gameObject);
        }

        protected float Hit(GameObject hit)
        {
            // No dealer means no damage; callers read 0 as a miss.
            if (damageDealer == null) return 0f;
            return damageDealer.DealDamage(hit);
        }
    }
}

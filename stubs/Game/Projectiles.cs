// Plain stand-in for the game's projectiles: the base class (lifetime, leaving the screen, its
// damage dealer, collision dispatch by the other object's tag, death) and the plain shot the
// stock weapons fire.
using System.Collections.Generic;
using UnityEngine;

// What a projectile dies on.
public class CollisionProperties
{
    public bool Walls;
    public bool Ceiling;
    public bool Ground;
    public bool Enemies;
    public bool EnemyProjectiles;
    public bool Other;

    public CollisionProperties() { }

    public void SetAll(bool value)
    {
        Walls = Ceiling = Ground = Enemies = EnemyProjectiles = Other = value;
    }

    public void PlayerProjectileDefault()
    {
        Walls = Ceiling = Ground = Enemies = true;
        EnemyProjectiles = Other = false;
    }
}

public abstract class AbstractProjectile : MonoBehaviour
{
    // Tags of the arena parts the dispatch tells apart.
    public const string EnemyTag = "Enemy";
    public const string GroundTag = "Ground";
    public const string WallTag = "Wall";
    public const string CeilingTag = "Ceiling";
    public const string EnemyProjectileTag = "EnemyProjectile";

    // Extra room around the camera view before a shot counts as gone.
    private const float ScreenMargin = 150f;
    // How long a dead projectile stays for its death animation.
    private const float DeathTime = 0.3f;

    public float Damage { get; set; }
    public float DamageRate { get; set; }
    public PlayerId PlayerId { get; set; } = PlayerId.None;
    public DamageDealer.DamageSource DamageSource { get; set; }
    public DamageDealer.DamageTypesManager DamagesType { get; set; }
    public CollisionProperties CollisionDeath { get; set; }

    protected DamageDealer damageDealer;
    protected bool dead;
    protected Animator animator;
    protected float lifetime;

    protected string OnDeathTrigger => "OnDeath";

    public event DamageDealer.OnDealDamageHandler OnDealDamageEvent;

    protected virtual float DestroyLifetime => 10f;
    protected virtual bool DestroyedAfterLeavingScreen => true;

    protected virtual void Awake()
    {
        if (DamagesType == null)
        {
            DamagesType = new DamageDealer.DamageTypesManager();
            DamagesType.PlayerProjectileDefault();
        }
        if (CollisionDeath == null)
        {
            CollisionDeath = new CollisionProperties();
            CollisionDeath.PlayerProjectileDefault();
        }
        animator = GetComponent<Animator>();
    }

    protected virtual void Start()
    {
        BuildDealer();
    }

    // From the shot's settings; also done at a first contact that comes before Start (a shot
    // fired point-blank touches in the same step it was made).
    private void BuildDealer()
    {
        if (damageDealer != null) return;
        damageDealer = new DamageDealer(Damage, DamageRate, DamageSource, DamagesType.Player, DamagesType.Enemies, DamagesType.Other);
        damageDealer.PlayerId = PlayerId;
        damageDealer.DamageMultiplier = OwnerMultiplier(PlayerId);
        damageDealer.OnDealDamage += ForwardDealDamage;
    }

    // The global multiplier, lowered by the owner's health-up charm.
    private static float OwnerMultiplier(PlayerId id)
    {
        float m = PlayerManager.DamageMultiplier;
        AbstractPlayerController p = PlayerManager.GetPlayer(id);
        if (p != null && p.stats != null && p.stats.Loadout != null)
        {
            if (p.stats.Loadout.charm == Charm.charm_health_up_1) m *= 1f - WeaponProperties.CharmHealthUpOne.weaponDebuff;
            else if (p.stats.Loadout.charm == Charm.charm_health_up_2) m *= 1f - WeaponProperties.CharmHealthUpTwo.weaponDebuff;
        }
        return m;
    }

    private void ForwardDealDamage(float damage, DamageReceiver receiver, DamageDealer dealer)
    {
        if (OnDealDamageEvent != null) OnDealDamageEvent(damage, receiver, dealer);
    }

    protected virtual void FixedUpdate()
    {
        if (damageDealer != null) damageDealer.FixedUpdate();
        if (dead) return;
        lifetime += CupheadTime.FixedDelta;
        if (lifetime >= DestroyLifetime)
        {
            Destroy(gameObject);
            return;
        }
        if (DestroyedAfterLeavingScreen && OffScreen()) Destroy(gameObject);
    }

    private bool OffScreen()
    {
        Rect view;
        if (CupheadLevelCamera.Current != null) view = CupheadLevelCamera.Current.View;
        else if (Level.Current != null) view = new Rect(Level.Current.Left, Level.Current.Ground, Level.Current.Right - Level.Current.Left, Level.Current.Ceiling - Level.Current.Ground);
        else return false;
        Vector3 p = transform.position;
        return p.x < view.x - ScreenMargin || p.x > view.x + view.width + ScreenMargin
            || p.y < view.y - ScreenMargin || p.y > view.y + view.height + ScreenMargin;
    }

    // ---- collisions ----

    protected virtual void OnTriggerEnter2D(Collider2D col) { Collide(col, CollisionPhase.Enter); }
    protected virtual void OnTriggerStay2D(Collider2D col) { Collide(col, CollisionPhase.Stay); }
    protected virtual void OnTriggerExit2D(Collider2D col) { Collide(col, CollisionPhase.Exit); }

    private void Collide(Collider2D col, CollisionPhase phase)
    {
        if (dead || col == null) return;
        BuildDealer();
        GameObject hit = col.gameObject;
        if (hit.CompareTag(EnemyTag))
        {
            OnCollisionEnemy(hit, phase);
            if (CollisionDeath.Enemies) OnCollisionDie(hit, phase);
        }
        else if (hit.CompareTag(GroundTag))
        {
            OnCollisionGround(hit, phase);
            if (CollisionDeath.Ground) OnCollisionDie(hit, phase);
        }
        else if (hit.CompareTag(WallTag))
        {
            OnCollisionWalls(hit, phase);
            if (CollisionDeath.Walls) OnCollisionDie(hit, phase);
        }
        else if (hit.CompareTag(CeilingTag))
        {
            OnCollisionCeiling(hit, phase);
            if (CollisionDeath.Ceiling) OnCollisionDie(hit, phase);
        }
        else if (hit.CompareTag(EnemyProjectileTag))
        {
            OnCollisionEnemyProjectile(hit, phase);
            if (CollisionDeath.EnemyProjectiles) OnCollisionDie(hit, phase);
        }
    }

    protected virtual void OnCollisionEnemy(GameObject hit, CollisionPhase phase) { }
    protected virtual void OnCollisionGround(GameObject hit, CollisionPhase phase) { }
    protected virtual void OnCollisionWalls(GameObject hit, CollisionPhase phase) { }
    protected virtual void OnCollisionCeiling(GameObject hit, CollisionPhase phase) { }
    protected virtual void OnCollisionEnemyProjectile(GameObject hit, CollisionPhase phase) { }

    protected virtual void OnCollisionDie(GameObject hit, CollisionPhase phase)
    {
        if (phase != CollisionPhase.Exit) Die();
    }

    protected virtual void Die()
    {
        if (dead) return;
        dead = true;
        foreach (Collider2D c in GetComponents<Collider2D>()) c.enabled = false;
        SetTrigger(OnDeathTrigger);
        if (this != null) Destroy(gameObject, DeathTime);
    }

    // ---- animator ----

    protected virtual void SetTrigger(string trigger)
    {
        if (animator != null) animator.SetTrigger(trigger);
    }

    protected virtual void SetInt(string integer, int i) { }
    protected virtual void SetBool(string boolean, bool b) { }
    protected virtual int GetVariants() { return 1; }

    // Enabled enemy receivers whose hitbox is inside the camera's view.
    public static List<DamageReceiver> FindOverlapScreenDamageReceivers()
    {
        var found = new List<DamageReceiver>();
        Rect view = CupheadLevelCamera.Current != null ? CupheadLevelCamera.Current.View
            : new Rect(-CupheadLevelCamera.HalfWidth, -CupheadLevelCamera.HalfHeight, CupheadLevelCamera.HalfWidth * 2f, CupheadLevelCamera.HalfHeight * 2f);
        foreach (DamageReceiver r in FindObjectsOfType<DamageReceiver>())
        {
            if (r.type != DamageReceiver.Type.Enemy || !r.enabled) continue;
            Collider2D c = r.GetComponentInChildren<Collider2D>();
            Vector3 lo, hi;
            if (c != null)
            {
                Bounds b = c.bounds;
                lo = b.center - b.extents;
                hi = b.center + b.extents;
            }
            else lo = hi = r.transform.position;
            if (hi.x < view.x || lo.x > view.x + view.width || hi.y < view.y || lo.y > view.y + view.height) continue;
            found.Add(r);
        }
        return found;
    }
}

// The plain shot of the stock weapons: flies along its facing, may fall, bounce or home in, and
// hurts the first enemy it touches.
public class BasicProjectile : AbstractProjectile
{
    public float Speed;
    public float Gravity;
    // Degrees per second it turns toward the nearest enemy on screen.
    public float Homing;
    public int GroundBounces;
    public float Lifetime = 10f;
    public bool Piercing;

    public Vector2 velocity;

    protected override float DestroyLifetime => Lifetime;

    protected override void Start()
    {
        base.Start();
        if (velocity == Vector2.zero) velocity = (Vector2)transform.right * Speed;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (dead) return;
        float dt = CupheadTime.FixedDelta;
        if (Homing > 0f) Steer(dt);
        velocity.y -= Gravity * dt;
        transform.position += (Vector3)(velocity * dt);
    }

    private void Steer(float dt)
    {
        Vector2 pos = transform.position;
        DamageReceiver best = null;
        float bestD = float.MaxValue;
        foreach (DamageReceiver r in FindOverlapScreenDamageReceivers())
        {
            float d = ((Vector2)r.transform.position - pos).sqrMagnitude;
            if (d < bestD) { bestD = d; best = r; }
        }
        if (best == null) return;
        Collider2D c = best.GetComponentInChildren<Collider2D>();
        Vector2 to = (c != null ? (Vector2)c.bounds.center : (Vector2)best.transform.position) - pos;
        float cur = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
        float want = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
        float next = Mathf.MoveTowardsAngle(cur, want, Homing * dt) * Mathf.Deg2Rad;
        velocity = new Vector2(Mathf.Cos(next), Mathf.Sin(next)) * velocity.magnitude;
    }

    protected override void OnCollisionEnemy(GameObject hit, CollisionPhase phase)
    {
        if (phase != CollisionPhase.Exit && damageDealer != null) damageDealer.DealDamage(hit);
    }

    protected override void OnCollisionGround(GameObject hit, CollisionPhase phase)
    {
        if (phase != CollisionPhase.Enter || GroundBounces <= 0 || velocity.y >= 0f) return;
        GroundBounces--;
        velocity.y = -velocity.y * 0.7f;
    }

    protected override void OnCollisionDie(GameObject hit, CollisionPhase phase)
    {
        // A bouncing shot lives through its bounces on the ground; a piercing one goes through
        // enemies (read here, not in Start: a point-blank shot touches before its Start).
        if (hit.CompareTag(GroundTag) && velocity.y > 0f) return;
        if (Piercing && hit.CompareTag(EnemyTag)) return;
        base.OnCollisionDie(hit, phase);
    }
}

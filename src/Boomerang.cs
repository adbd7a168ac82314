using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;

namespace CupheadArsenal
{

// Throws a spinning projectile on a shallow outward arc that comes back through the player.
public class BoomerangWeapon : ModWeapon
{
    protected override bool rapidFire { get { return true; } }
    protected override float rapidFireRate { get { return FireRate; } }

    public const float FireRate = 0.40f;
    public const float Damage = 7.5f;
    public const float Reach = 760f;       // length of the outward arc
    public const float RiseUp = 95f;       // px the arc tops above the span line on the way out
    public const float DipDown = 28f;      // px the arc dips below the span line on the way back
    public const float LoopTime = 1.05f;   // seconds per round trip

    protected override AbstractProjectile FireBasic()
    {
        AudioManager.Play("player_weapon_boomerang");
        // Sorted at order 32, while the EX uses 70 so it draws above the basic shots.
        var p = ModProjectile.Spawn<BoomerangProjectile>("boomerang_fly", BulletPos, BulletRot, Vector3.one, orderInLayer: 32);
        p.Setup(player, Damage, 0.05f);
        p.reach = Reach;
        p.rise = RiseUp;
        p.dip = DipDown;
        p.loopTime = LoopTime;
        p.DeathSheet = "boomerang_catch";
        Hook(p);
        FX.Play("boomerang_muzzle", BulletPos, BulletRot);
        return p;
    }

    // The EX: a smaller, faster-spinning loop that whirls at its far end and dies
    // once it has dealt its maximum damage.
    protected override AbstractProjectile FireEx()
    {
        AudioManager.Play("player_weapon_boomerang");
        AudioManager.Play("player_ex_forward_ground");
        var p = ModProjectile.Spawn<BoomerangProjectile>("boomerang_ex_fly", ExPos, BulletRot, Vector3.one, orderInLayer: 70);
        // The EX deals less per hit but hits on every contact, and dies once maxDamage is dealt.
        p.Setup(player, 3.2f, 0.12f);
        p.reach = 660f;
        p.rise = 70f;
        p.dip = 20f;
        p.loopTime = 1.0f;
        p.whirlTime = 1.3f;
        p.maxDamage = 32f;
        p.spinSpeed = 1500f;
        p.DeathSheet = "boomerang_catch";
        p.DeathScale = 1.8f;
        TrackEx(p);
        Hook(p);
        return p;
    }
}

// Moves along a loop around the middle of its reach: out on an arc `rise` above the span line,
// optionally whirling at the far end, then back below it by `dip` while being pulled toward the
// player's muzzle, where it is caught.
public class BoomerangProjectile : ModProjectile
{
    public float reach, rise = 95f, dip = 28f, loopTime;
    public float whirlTime, maxDamage;
    public float spinSpeed = 1100f;
    public bool multiHit;

    private Vector2 start, fwd, lat;
    private float side = 1f;
    /// <summary>
    /// theta runs from π (at the muzzle) down through 0 (far end) to -π (back at the start point).
    /// </summary>
    private float theta = Mathf.PI;
    private float whirl;
    private bool returning;
    private readonly HashSet<int> hitOut = new HashSet<int>();
    private readonly HashSet<int> hitBack = new HashSet<int>();
    private float dealt;
    private float ghostTimer;

    protected override void Awake()
    {
        base.Awake();
        // it passes through everything and is never killed offscreen
        CollisionDeath.SetAll(false);
        KillOffscreen = false;
        MaxLifetime = 6f;
    }

    protected override void Start()
    {
        base.Start();
        start = transform.position;
        var a = transform.eulerAngles.z * Mathf.Deg2Rad;
        fwd = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
        lat = new Vector2(-fwd.y, fwd.x);
        // The sideways axis is flipped to point upward, or right when horizontal, so the outward
        // arc always rises.
        if (lat.y < 0f || (Mathf.Abs(lat.y) < 0.01f && lat.x < 0f))
        {
            lat = -lat;
        }
        // Facing left flips the spin so the visual spin follows the throw direction.
        side = fwd.x < -0.01f ? -1f : 1f;
        // The angle has been read into fwd, so the rotation is reset and the spin starts from
        // zero.
        transform.eulerAngles = Vector3.zero;
        // The counter is added only with a damage cap, so the basic shot never dies from damage.
        if (damageDealer != null && maxDamage > 0f)
        {
            damageDealer.OnDealDamage += (d, r, dd) =>
            {
                dealt += d;
                if (dealt >= maxDamage)
                {
                    Die();
                }
            };
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (dead)
        {
            return;
        }
        var dt = CupheadTime.FixedDelta;
        transform.Rotate(0f, 0f, spinSpeed * dt * (side > 0f ? 1f : -1f));
        // theta is held at the far end until whirlTime has passed, then decreases again.
        if (whirlTime > 0f && !returning && (theta <= 0f) && whirl < whirlTime)
        {
            whirl += dt; // holds at the far end while whirling
        }
        else
        {
            // One full 2π loop takes loopTime, e.g. at 1.05s theta falls about 5.98 rad per
            // second.
            theta -= (2f * Mathf.PI / loopTime) * dt;
        }
        if (!returning && theta <= 0f)
        {
            if (whirlTime <= 0f || whirl >= whirlTime)
            returning = true;
        }

        var half = reach * 0.5f;
        var span = start + fwd * half;
        var sinT = Mathf.Sin(theta);
        // sin>0 on the way out uses rise and sin<0 on the way back uses dip, so the two halves
        // have different heights.
        var pos = span + fwd * (half * Mathf.Cos(theta)) + lat * (sinT * (sinT > 0f ? rise : dip));

        if (returning && Owner != null && !Owner.IsDead)
        {
            // Pull weight goes from 0 at the far end to 1 at the end of the loop, eased by
            // SmoothStep.
            var k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(-theta / Mathf.PI));
            var target = (Vector2)Owner.weaponManager.GetBulletPosition();
            // the way back bends toward where the player is now
            pos += (target - start) * k;
            // An early catch needs both the last fifth of the loop and a distance under 60px.
            if (theta <= -Mathf.PI * 0.8f && Vector2.Distance(pos, target) < 60f)
            {
                Catch();
                return;
            }
        }
        // Reached when the owner is dead or was never caught; the projectile is removed anyway.
        if (theta <= -Mathf.PI)
        {
            Catch(); // loop finished
            return;
        }

        transform.position = pos;
        // leaves a fading trail of ghost sprites
        ghostTimer -= dt;
        if (ghostTimer <= 0f && Sprite != null)
        {
            ghostTimer = 0.035f;
            Ghost();
        }
    }

    private void Ghost()
    {
        var go = new GameObject("boomerang_ghost");
        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        go.transform.localScale = transform.localScale;
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = Sprite.sprite;
        sr.sortingLayerName = Sprite.sortingLayerName;
        // Drawn one order below the projectile so the trail stays behind it.
        sr.sortingOrder = Sprite.sortingOrder - 1;
        sr.color = new Color(1f, 0.7f, 1f, 0.45f);
        go.AddComponent<FadeOut>().time = 0.16f;
    }

    private void Catch()
    {
        // The catch effect plays only near the muzzle; far-away ends disappear silently.
        if (Owner != null && Vector2.Distance(transform.position, Owner.weaponManager.GetBulletPosition()) < 90f)
        {
            FX.Play("boomerang_catch", transform.position, 0f, DeathScale);
        }
        Object.Destroy(gameObject);
    }

    // Each pass hits a given target once (hitOut on the way out, hitBack on the way back);
    // the whirling EX or multiHit hits on every contact.
    protected override void OnCollisionEnemy(GameObject hit, CollisionPhase phase)
    {
        if (dead || phase == CollisionPhase.Exit)
        {
            return;
        }
        // The out and back passes have separate sets, so one target can be hit once each way.
        var hits = returning ? hitBack : hitOut;
        var everywhere = whirlTime > 0f || multiHit;
        var id = hit.GetInstanceID();
        if (!everywhere && hits.Contains(id))
        {
            return;
        }
        // The id is recorded only when damage was dealt, so a hit for zero can be retried.
        if (Hit(hit) > 0f)
        {
            hits.Add(id);
            FX.Play("boomerang_hit", transform.position, Random.Range(0f, 360f), everywhere ? 1.3f : 1f);
        }
    }

    protected override void OnCollisionDie(GameObject hit, CollisionPhase phase)
    {
        // never dies on contact
    }
}
}

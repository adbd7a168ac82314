// Plain stand-in for the game's nine stock weapons: each fires plain shots (BasicProjectile) made
// from its own prefab, with its own rate, damage and pattern, and an EX that fires a heavier shot
// counted as EX damage.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class StockWeapon : AbstractLevelWeapon
{
    // Which class stands for which stock weapon.
    public static readonly Dictionary<Weapon, Type> Types = new Dictionary<Weapon, Type>
    {
        { Weapon.level_weapon_peashot, typeof(WeaponPeashot) },
        { Weapon.weapon_spread, typeof(WeaponSpread) },
        { Weapon.weapon_homing, typeof(WeaponHoming) },
        { Weapon.weapon_bouncer, typeof(WeaponBouncer) },
        { Weapon.weapon_charge, typeof(WeaponCharge) },
        { Weapon.weapon_boomerang, typeof(WeaponBoomerang) },
        { Weapon.weapon_crackshot, typeof(WeaponCrackshot) },
        { Weapon.weapon_wideshot, typeof(WeaponWideShot) },
        { Weapon.weapon_upshot, typeof(WeaponUpshot) },
    };

    public const string SortingLayer = "Projectiles";
    public const int SortingOrder = 100;

    protected virtual float ShotRadius => 16f;

    protected virtual void Awake()
    {
        basicPrefab = MakePrefab(GetType().Name + "Basic", ShotRadius);
    }

    // An inactive shot under this weapon, cloned for every shot.
    private BasicProjectile MakePrefab(string name, float radius)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(transform, false);
        go.tag = "PlayerProjectile";
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sortingLayerName = SortingLayer;
        sr.sortingOrder = SortingOrder;
        var rb = go.AddComponent<Rigidbody2D>();
        rb.isKinematic = true;
        rb.gravityScale = 0f;
        var c = go.AddComponent<CircleCollider2D>();
        c.isTrigger = true;
        c.radius = radius;
        return go.AddComponent<BasicProjectile>();
    }

    // One shot from the prefab, at the given point and angle.
    protected BasicProjectile Shoot(Vector2 pos, float rotation, float speed, float damage, float damageRate = 0f,
                                    DamageDealer.DamageSource source = DamageDealer.DamageSource.Neutral, float scale = 1f)
    {
        BasicProjectile p = (BasicProjectile)Instantiate(basicPrefab);
        p.transform.SetParent(null, false);
        p.transform.position = pos;
        p.transform.eulerAngles = new Vector3(0f, 0f, rotation);
        p.transform.localScale = new Vector3(scale, scale, 1f);
        p.Speed = speed;
        p.Damage = damage;
        p.DamageRate = damageRate;
        p.DamageSource = source;
        p.PlayerId = player != null ? player.id : PlayerId.None;
        p.OnDealDamageEvent += OnDealDamage;
        if (source == DamageDealer.DamageSource.Ex) new MeterScoreTracker(MeterScoreTracker.Type.Ex).Add(p);
        p.gameObject.SetActive(true);
        return p;
    }

    protected Vector2 Muzzle => weaponManager.GetBulletPosition();
    protected float Angle => weaponManager.GetBulletRotation();
    protected Vector2 ExMuzzle => weaponManager.ExPosition;

    // The EX every stock weapon shares in plain form: one heavy, piercing shot.
    protected BasicProjectile HeavyEx(float damage, float speed, string sound)
    {
        AudioManager.Play(sound);
        BasicProjectile p = Shoot(ExMuzzle, Angle, speed, damage, 0.25f, DamageDealer.DamageSource.Ex, 2f);
        p.Piercing = true;
        if (CupheadLevelCamera.Current != null) CupheadLevelCamera.Current.Shake(5f, 0.3f);
        return p;
    }
}

public class WeaponPeashot : StockWeapon
{
    protected override float rapidFireRate => 0.11f;

    protected override AbstractProjectile fireBasic()
    {
        return Shoot(Muzzle, Angle, 1800f, 4f);
    }

    protected override AbstractProjectile fireEx()
    {
        return HeavyEx(28f, 1400f, "player_weapon_peashot_ex");
    }
}

public class WeaponSpread : StockWeapon
{
    protected override float rapidFireRate => 0.13f;

    // Five short-lived pellets in a fan.
    protected override AbstractProjectile fireBasic()
    {
        BasicProjectile first = null;
        for (int i = -2; i <= 2; i++)
        {
            BasicProjectile p = Shoot(Muzzle, Angle + i * 12f, 1400f, 1.3f);
            p.Lifetime = 0.3f;
            if (first == null) first = p;
        }
        return first;
    }

    // Eight pellets all around.
    protected override AbstractProjectile fireEx()
    {
        AudioManager.Play("player_weapon_spread_ex");
        BasicProjectile first = null;
        for (int i = 0; i < 8; i++)
        {
            BasicProjectile p = Shoot(ExMuzzle, Angle + i * 45f, 1200f, 4.3f, 0f, DamageDealer.DamageSource.Ex);
            p.Lifetime = 0.5f;
            if (first == null) first = p;
        }
        return first;
    }
}

public class WeaponHoming : StockWeapon
{
    protected override float rapidFireRate => 0.09f;

    protected override AbstractProjectile fireBasic()
    {
        BasicProjectile p = Shoot(Muzzle, Angle + UnityEngine.Random.Range(-10f, 10f), 1100f, 2.6f);
        p.Homing = 600f;
        return p;
    }

    protected override AbstractProjectile fireEx()
    {
        BasicProjectile p = HeavyEx(26f, 900f, "player_weapon_homing_ex");
        p.Homing = 300f;
        return p;
    }
}

public class WeaponBouncer : StockWeapon
{
    protected override float rapidFireRate => 0.33f;
    protected override float ShotRadius => 24f;

    // A lobbed ball that bounces once.
    protected override AbstractProjectile fireBasic()
    {
        BasicProjectile p = Shoot(Muzzle, Angle, 900f, 11.6f);
        p.velocity = (Vector2)p.transform.right * 900f + Vector2.up * 500f;
        p.Gravity = 2400f;
        p.GroundBounces = 1;
        return p;
    }

    protected override AbstractProjectile fireEx()
    {
        BasicProjectile p = HeavyEx(28f, 800f, "player_weapon_bouncer_ex");
        p.velocity = (Vector2)p.transform.right * 800f + Vector2.up * 600f;
        p.Gravity = 1200f;
        return p;
    }
}

public class WeaponCharge : StockWeapon
{
    // One shot per press.
    protected override bool rapidFire => false;
    protected override float rapidFireRate => 0.3f;

    protected override AbstractProjectile fireBasic()
    {
        return Shoot(Muzzle, Angle, 1700f, 6f);
    }

    protected override AbstractProjectile fireEx()
    {
        return HeavyEx(30f, 1600f, "player_weapon_charge_ex");
    }
}

public class WeaponBoomerang : StockWeapon
{
    protected override float rapidFireRate => 0.24f;

    protected override AbstractProjectile fireBasic()
    {
        BasicProjectile p = Shoot(Muzzle, Angle, 1200f, 8.5f);
        p.Piercing = true;
        p.DamageRate = 0.3f;
        return p;
    }

    protected override AbstractProjectile fireEx()
    {
        return HeavyEx(27f, 1000f, "player_weapon_boomerang_ex");
    }
}

public class WeaponCrackshot : StockWeapon
{
    protected override float rapidFireRate => 0.3f;

    protected override AbstractProjectile fireBasic()
    {
        return Shoot(Muzzle, Angle, 1500f, 11f);
    }

    protected override AbstractProjectile fireEx()
    {
        return HeavyEx(25f, 1100f, "player_weapon_crackshot_ex");
    }
}

public class WeaponWideShot : StockWeapon
{
    protected override float rapidFireRate => 0.15f;

    // Three shots in a narrow fan.
    protected override AbstractProjectile fireBasic()
    {
        BasicProjectile mid = Shoot(Muzzle, Angle, 1600f, 2.2f);
        Shoot(Muzzle, Angle + 8f, 1600f, 2.2f);
        Shoot(Muzzle, Angle - 8f, 1600f, 2.2f);
        return mid;
    }

    protected override AbstractProjectile fireEx()
    {
        return HeavyEx(26f, 1500f, "player_weapon_wideshot_ex");
    }
}

public class WeaponUpshot : StockWeapon
{
    protected override float rapidFireRate => 0.12f;

    // Three shots that curve upward.
    protected override AbstractProjectile fireBasic()
    {
        BasicProjectile first = null;
        for (int i = 0; i < 3; i++)
        {
            BasicProjectile p = Shoot(Muzzle, Angle, 1000f + i * 150f, 1.8f);
            p.Gravity = -1200f - i * 400f;
            if (first == null) first = p;
        }
        return first;
    }

    protected override AbstractProjectile fireEx()
    {
        return HeavyEx(27f, 1100f, "player_weapon_upshot_ex");
    }
}

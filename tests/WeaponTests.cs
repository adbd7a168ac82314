// The five added weapons, fired from player one's pad in a level: basic while shoot is held, EX
// on the super button with a card in the meter; then the rules their shots rest on.
using System.Collections.Generic;
using System.Linq;
using CupheadArsenal;
using UnityEngine;
using Xunit;

public class WeaponTests
{
    private const int MoveX = 0, Shoot = 3, Ex = 4;

    private static LevelPlayerController Level(Weapon w, Charm c = Charm.None)
    {
        Host.Start();
        Random.InitState(7);              // the corks' scatter
        SunTurret.Current = null;
        return Host.Level(w, c);
    }

    // A card from a parry, the super button pressed, then the damage dealt in the seconds given.
    private static float FireEx(float seconds)
    {
        float before = Host.Damage;
        GameHost.Parry(PlayerId.PlayerOne);
        Host.Hold(Ex, 0.02f);
        Engine.RunSeconds(seconds);
        return Host.Damage - before;
    }

    // A further enemy: a 60 x 60 hitbox with its receiver.
    private static DamageReceiver Enemy(float x, float y)
    {
        var go = new GameObject("Enemy2") { tag = "Enemy" };
        go.transform.position = new Vector3(x, y, 0f);
        go.AddComponent<BoxCollider2D>().size = new Vector2(60f, 60f);
        return go.AddComponent<DamageReceiver>();
    }

    private static List<float> Hits()
    {
        var hits = new List<float>();
        GameHost.Enemy.OnDamageTaken += (d, r, dd) => hits.Add(d);
        return hits;
    }

    [Fact]
    public void BoomerangHitsOutAndBackAndItsExStopsAt32()
    {
        Level(ArsenalIds.Boomerang);
        Host.Hold(Shoot, 1.9f);           // throws at 0, 0.4, 0.8, 1.2, 1.6
        Engine.RunSeconds(1.5f);
        Assert.Equal(5 * 2 * BoomerangWeapon.Damage, Host.Damage, 3);
        Assert.Equal(32f, FireEx(4f), 3);  // 3.2 a contact while it whirls, until 32 is dealt
        Assert.Empty(Object.FindObjectsOfType<BoomerangProjectile>());
    }

    [Fact]
    public void FlamethrowerPuffsFallOffAndItsTurretRaysUntilAngry()
    {
        Level(ArsenalIds.Flame);
        var hits = Hits();
        Host.Hold(Shoot, 0.5f);
        Assert.Empty(hits);               // the puffs die before they reach the far enemy
        GameHost.SetAxis(PlayerId.PlayerOne, MoveX, 1f);
        Engine.RunSeconds(0.8f);
        GameHost.SetAxis(PlayerId.PlayerOne, MoveX, 0f);
        Host.Hold(Shoot, 1f);
        Engine.RunSeconds(0.5f);
        Assert.NotEmpty(hits);
        Assert.All(hits, d => Assert.InRange(d, FlamethrowerWeapon.PuffDamage * 0.3f, FlamethrowerWeapon.PuffDamage * 1.4f));
        Assert.True(hits.Max() > hits.Min()); // older puffs hit for less

        // Rays at 0.6 s and every second until 8.8 s: nine of 7; then it explodes at 10 s.
        Assert.Equal(9 * 7f, FireEx(9.5f), 3);
        Assert.NotNull(SunTurret.Current);
        Engine.RunSeconds(0.6f);
        Assert.Null(SunTurret.Current);
    }

    [Fact]
    public void InkRayTicksAlongTheBeamAndItsFloodDamagesWhatItReaches()
    {
        Level(ArsenalIds.Ink);
        Host.Hold(Shoot, 1.95f);          // a tick every 0.1 s
        Assert.Equal(20 * InkRayWeapon.TickDamage, Host.Damage, 3);
        Assert.Equal(7 * 4f, FireEx(1f), 3); // the first tick comes before the flood reaches
    }

    [Fact]
    public void CorkMissilesHitAndTheExHits()
    {
        Level(ArsenalIds.Cork);
        Host.Hold(Shoot, 1f);
        Engine.RunSeconds(1f);
        Assert.True(Host.Damage >= 3 * CorkWeapon.Damage);
        Assert.True(FireEx(2f) >= 12f);
    }

    [Fact]
    public void TrackerOrbFiresEvery04sAndItsCometHits()
    {
        Level(ArsenalIds.Orb);
        Host.Hold(Shoot, 1.9f);           // orbs at 0, 0.4, 0.8, 1.2, 1.6
        Engine.RunSeconds(0.5f);
        Assert.Equal(5 * TrackerOrbWeapon.Damage, Host.Damage, 3);
        Assert.Equal(TrackerOrbWeapon.ExDamage, FireEx(2f), 3);
        Assert.Empty(Object.FindObjectsOfType<OrbComet>());
    }

    [Fact]
    public void InkFallsOffByOrderAlongTheBeam()
    {
        Level(ArsenalIds.Ink);
        var near = new[] { Enemy(-100f, -225f), Enemy(0f, -225f), Enemy(100f, -225f), Enemy(200f, -225f) };
        Host.Hold(Shoot, 0.02f);
        Assert.Equal(new[] { 1f, 0.95f, 0.9f, 0.8f, 0.8f }.Select(k => k * InkRayWeapon.TickDamage),
            near.Append(GameHost.Enemy).Select(e => e.TotalDamage));
    }

    [Fact]
    public void CorkBouncesFourTimesAndTheExBurstsIntoFour()
    {
        Level(ArsenalIds.Cork);
        Host.Hold(Shoot, 0.02f);
        float t = 0f;
        while (Object.FindObjectsOfType<CorkProjectile>().Length > 0 && t < 5f) { Engine.Step(); t += 0.02f; }
        Assert.True(t < 4f);              // it died on its fifth contact, not at the end of its life
        Assert.Equal(4, AudioManager.Played.Count(s => s == "player_weapon_peashot_miss"));

        float d = Host.Damage;
        GameHost.Parry(PlayerId.PlayerOne);
        Host.Hold(Ex, 0.02f);
        for (int i = 0; i < 50 && Host.Damage == d; i++) Engine.Step();
        Assert.Equal(12f, Host.Damage - d); // its first contact
        var minis = Object.FindObjectsOfType<CorkProjectile>();
        Assert.Equal(4, minis.Length);
        Assert.All(minis, m => Assert.Equal(DamageDealer.DamageSource.Super, m.DamageSource));
    }

    [Fact]
    public void TurretRaysTheNearestFourAndASecondExplodesTheFirst()
    {
        Level(ArsenalIds.Flame);
        var near = new[] { Enemy(-10f, 100f), Enemy(-200f, 100f), Enemy(180f, 100f), Enemy(-10f, -50f) };
        FireEx(1f);
        Assert.Equal(0f, GameHost.Enemy.TotalDamage); // the far enemy is the fifth
        Assert.All(near, e => Assert.Equal(7f, e.TotalDamage));

        var first = SunTurret.Current;
        FireEx(0.02f);
        Assert.NotSame(first, SunTurret.Current);
        Assert.Equal(7f + 25f, near[3].TotalDamage); // the first's blast
        Engine.RunSeconds(1f);
        Assert.Single(Object.FindObjectsOfType<SunTurret>());
    }

    [Fact]
    public void OrbZapsOnceForItsPlayerAndTheCometDiesAtItsRange()
    {
        var p = Level(ArsenalIds.Orb, Charm.charm_health_up_1);
        Host.Hold(Shoot, 0.02f);
        Engine.Step(5);
        float dealt = TrackerOrbWeapon.Damage * (1f - WeaponProperties.CharmHealthUpOne.weaponDebuff);
        Assert.Equal(dealt, Host.Damage, 3);
        Assert.Equal(dealt * PlayerStatsManager.MeterPerDamage, p.stats.SuperMeter, 3);
        Assert.Empty(Object.FindObjectsOfType<TrackerOrb>());
        Assert.Single(Object.FindObjectsOfType<SunRay>());
        Assert.Single(Object.FindObjectsOfType<SpriteAnim>(), a => a.sheet?.name == "orb_pop");

        GameHost.Enemy.enabled = false;   // nothing in reach: it pops at the end of its life
        Host.Hold(Shoot, 0.02f);
        Engine.RunSeconds(1f);
        Assert.Single(Object.FindObjectsOfType<TrackerOrb>());
        Engine.RunSeconds(0.3f);
        Assert.Empty(Object.FindObjectsOfType<TrackerOrb>());

        GameHost.Parry(PlayerId.PlayerOne);
        Host.Hold(Ex, 0.02f);
        var comet = Object.FindObjectsOfType<OrbComet>().Single();
        comet.range = 300f;
        float x = comet.transform.position.x;
        Engine.RunSeconds(0.2f);
        Assert.Equal(x + 0.2f * TrackerOrbWeapon.ExSpeed, comet.transform.position.x, 1);
        Engine.RunSeconds(0.2f);
        Assert.True(comet == null);
    }
}

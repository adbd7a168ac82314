/*
 * Tests for the mod's five charms, each reached by a numeric Charm value. Every test calls
 * Host.Start to reset the world, then Host.Level to equip player one and open a level, then steps
 * the engine and reads the level's damage count, the player's health or super meter, or the
 * projectiles in the scene. Vampire heals per damage dealt, Berserker and Devil scale shot damage
 * by health, Horseshoe sometimes doubles a parry's meter, and the Wild card swaps each stock
 * weapon's EX for a mod one.
 */
using System.Linq;
using CupheadArsenal;
using UnityEngine;
using Xunit;

public class CharmTests
{
    const Charm Vampire = (Charm)1700000101, Berserker = (Charm)1700000102, Wild = (Charm)1700000103,
        Horseshoe = (Charm)1700000104, Devil = (Charm)1700000105;


    // One peashot (4 damage) at the enemy with the player at the health given; the damage it dealt.
    static float Shot(Charm charm, int health)
    {
        Host.Start();
        var p = Host.Level(charm: charm);
        // Health is set after the level opens, because Host.Level builds a new player.
        p.stats.SetHealth(health);
        // Pad action 3 is the one the Vampire test holds down to deal damage; here it is held for
        // a single 0.02 s frame, so one peashot leaves.
        Host.Hold(3, 0.02f);
        // A second gives the shot time to reach the enemy before the level's damage count is read.
        Engine.RunSeconds(1f);
        return Host.Damage;
    }

    // The mod's pieces made from a sheet: projectiles playing it and beams of it.
    static int Count(string sheet) =>
        Object.FindObjectsOfType<SpriteAnim>().Count(a => a.sheet?.name == sheet && a.GetComponent<ModProjectile>() != null)
        + Object.FindObjectsOfType<TimedBeam>().Count(b => b.name == "beam_" + sheet);

    [Fact]
    public void VampireHealsAHeartPer200DamageNeverAboveMax()
    {
        Host.Start();
        var p = Host.Level(charm: Vampire);
        p.stats.SetHealth(2);
        GameHost.Press(PlayerId.PlayerOne, 3);
        // Health must stay at 2 on every frame until the count first reaches 200.
        while (Host.Damage < 200f)
        {
            Assert.Equal(2, p.stats.Health);
            Engine.Step();
        }
        Assert.Equal(3, p.stats.Health);
        while (Host.Damage < 420f) Engine.Step();
        Assert.Equal(3, p.stats.Health);
    }

    [Fact]
    public void VampireCountCarriesOverAndResetsWhenALevelStarts()
    {
        Host.Start();
        var s = Host.Level(charm: Vampire).stats;
        s.SetHealth(1);
        s.OnDealDamage(150f, null);
        Assert.Equal(1, s.Health);
        s.OnDealDamage(60f, null);   // 210: a heart, 10 carried
        Assert.Equal(2, s.Health);
        s.OnDealDamage(190f, null);  // the 10 carried makes it 200
        Assert.Equal(3, s.Health);
        // These 150 would count toward the next heart if the level went on.
        s.OnDealDamage(150f, null);
        // Opening a level again drops the count: a new 150 alone gives no heart.
        s = Host.Level(charm: Vampire).stats;
        s.SetHealth(1);
        s.OnDealDamage(150f, null);  // the 150 before the new level is gone
        Assert.Equal(1, s.Health);
    }

    [Fact]
    public void BerserkerRaisesDamageAtTwoAndOneHealthOnly()
    {
        // Worked from the 4-damage peashot: 4 × 1.1 = 4.4 at two hearts, 4 × 1.25 = 5 at one, and
        // the plain 4 at three.
        Assert.Equal(4.4f, Shot(Berserker, 2), 3);
        Assert.Equal(5f, Shot(Berserker, 1), 3);
        Assert.Equal(4f, Shot(Berserker, 3), 3);
    }

    [Fact]
    public void DevilDoublesDamageAndLeavesOneHeart()
    {
        // At 1 health Devil's ×2 is not Berserker's ×1.25 or both.
        Assert.Equal(8f, Shot(Devil, 1), 3);
        // Shot opened the level, so player one is still the Devil player it made.
        var s = PlayerManager.GetPlayer(PlayerId.PlayerOne).stats;
        Assert.Equal(1, s.HealthMax);
        Assert.Equal(1, s.Health);
    }

    [Fact]
    public void HorseshoeDoublesAboutOneParryInFour()
    {
        Host.Start();
        // A fixed seed makes the 400 parries repeatable.
        Random.InitState(4);
        var s = Host.Level(charm: Horseshoe).stats;
        int doubled = 0;
        for (int i = 0; i < 400; i++)
        {
            float before = s.SuperMeter;
            GameHost.Parry(PlayerId.PlayerOne);
            float gain = s.SuperMeter - before;
            // A parry gives either 10 or 20 meter and nothing else.
            Assert.True(gain == 10f || gain == 20f);
            if (gain == 20f) doubled++;
            while (s.SuperMeter > 0f) s.OnEx();
        }
        // One in four of 400 is 100; 70 to 130 leaves room for chance.
        Assert.InRange(doubled, 70, 130);
    }

    [Fact]
    public void WildCardFiresEachStockWeaponsOtherEx()
    {
        // Each stock weapon with the sheet its Wild card EX plays and how many pieces the EX
        // makes.
        var alt = new (Weapon w, string sheet, int n)[] {
            (Weapon.level_weapon_peashot, "altex_pea", 3), (Weapon.weapon_spread, "altex_pellet", 7),
            (Weapon.weapon_homing, "altex_star", 6), (Weapon.weapon_bouncer, "altex_bomb", 1),
            (Weapon.weapon_charge, "altex_lance", 1), (Weapon.weapon_boomerang, "altex_rang", 2),
            (Weapon.weapon_crackshot, "altex_crystal", 1), (Weapon.weapon_wideshot, "altex_laser", 3),
            (Weapon.weapon_upshot, "altex_tornado", 1) };
        foreach (var (w, sheet, n) in alt)
            foreach (Charm charm in new[] { Wild, Charm.None })
            {
                Host.Start();
                var s = Host.Level(w, charm).stats;
                // The parry gives the meter that the EX then spends, so the meter must be 0 after
                // it.
                GameHost.Parry(PlayerId.PlayerOne);
                // At the top of a jump: from the ground the tornado's 240-high box touches the
                // floor and dies in its first step.
                GameHost.Press(PlayerId.PlayerOne, 2);
                Engine.RunSeconds(0.3f);
                // Pad action 4 is held for one frame while the jump is at its top.
                Host.Hold(4, 0.02f);
                GameHost.Release(PlayerId.PlayerOne, 2);
                Assert.Equal(0f, s.SuperMeter);
                bool stock = Object.FindObjectsOfType<BasicProjectile>().Any(b => b.DamageSource == DamageDealer.DamageSource.Ex);
                Assert.Equal(charm == Wild ? n : 0, Count(sheet));
                Assert.Equal(charm != Wild, stock);
                // Only the crystal has a second stage to wait for.
                if (charm != Wild || w != Weapon.weapon_crackshot) continue;
                while (Count(sheet) > 0) Engine.Step();
                Assert.Equal(6, Count("altex_shard")); // the crystal bursts
            }
    }
}

/*
 * Tests the mod supers and golden cards. Open starts the host, seeds the random generator, opens a
 * level with the given weapon, charm and super, then parries; five parries fill the meter and more
 * feed golden cards. SuperButton taps super for 0.02 s. RunWhilePaused steps until the super's
 * pause ends, for at most 100 steps. FireEx calls the weapon manager's private _WeaponFireEx
 * through Traverse, skipping input. Used reads the scoring count of meter spent, and Cards reads
 * the cards' remaining values.
 */
using System.Linq;
using CupheadArsenal;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class SuperTests
{
    const PlayerId P1 = PlayerId.PlayerOne;

    static LevelPlayerController Open(Weapon w = Weapon.level_weapon_peashot, Super s = Super.None, Charm c = Charm.None, int parries = 5)
    {
        Host.Start();
        Random.InitState(5);
        var p = Host.Level(w, c, s);
        for (int i = 0; i < parries; i++) GameHost.Parry(P1);
        return p;
    }

    static void SuperButton() => Host.Hold(PadAction.Super, 0.02f);
    static int Used => Level.ScoringData.superMeterUsed;
    static void FireEx(LevelPlayerController p) => Traverse.Create(p.weaponManager).Method("_WeaponFireEx").GetValue();
    static void RunWhilePaused() { for (int i = 0; i < 100 && PauseManager.state == PauseManager.State.Paused; i++) Engine.Step(); }
    static float[] Cards(LevelPlayerController p) => GoldenCards.Of(p.stats).left.ToArray();
    /// <summary>
    /// True when d is a whole multiple of the given value within 0.01: d = 12.6 with 4.2 gives 3.0,
    /// true; d = 13 gives about 3.095, false.
    /// </summary>
    static bool Multiple(float d, float of) => Mathf.Abs(d / of - Mathf.Round(d / of)) < 0.01f;
    /// <summary>
    /// The HUD's golden card objects, found by name prefix.
    /// </summary>
    static GameObject[] GoldHud() => Object.FindObjectsOfType<LevelHUDPlayerSuperCard>().Where(c => c.name.StartsWith("GoldenCard")).Select(c => c.gameObject).ToArray();

    [Fact]
    public void ModSuperSpendsPosesFrozenThenReleases()
    {
        // The press empties the meter, enters the Super state, pauses the game and plays Jump on
        // an animator that ignores the global pause.
        var p = Open(s: ArsenalIds.Quake);
        SuperButton();
        Assert.Equal(0f, p.stats.SuperMeter);
        Assert.Equal(PlayerStatsManager.PlayerState.Super, p.stats.State);
        Assert.Equal(PauseManager.State.Paused, PauseManager.state);
        Assert.True(p.GetComponent<AnimationHelper>().IgnoreGlobal);
        Assert.Contains("Jump", p.animator.Played);
        Assert.Equal(5, Used);
        FireEx(p); // no EX while it poses
        Assert.Equal(5, Used);

        // When the pause ends the player is still paused and posing; after 0.6 s more it is
        // released to Ready and EX works again.
        RunWhilePaused();
        Assert.True(p.IsPaused);
        Assert.True(ModSuper.IsPosing(p));
        Engine.RunSeconds(0.6f);
        Assert.False(ModSuper.IsPosing(p));
        Assert.False(p.IsPaused);
        Assert.Equal(PlayerStatsManager.PlayerState.Ready, p.stats.State);
        FireEx(p);
        Assert.Equal(6, Used);
    }

    [Fact]
    public void EarthquakeStompsHitsGroundWavesAndRocks()
    {
        var p = Open(s: ArsenalIds.Quake);
        SuperButton();
        float top = -999f;
        // Tracks the highest y the player reaches while the game is paused.
        for (int i = 0; i < 100 && PauseManager.state == PauseManager.State.Paused; i++) { Engine.Step(); top = Mathf.Max(top, p.transform.position.y); }
        // Rises to -90, lands at -280 and deals 50 on the stomp, with one wave sent each way.
        Assert.Equal(-90f, top, 1);
        Assert.Equal(-280f, p.transform.position.y);
        Assert.Equal(50f, Host.Damage);
        Assert.Equal(new[] { -1f, 1f }, Object.FindObjectsOfType<QuakeWave>().Select(w => w.dir).OrderBy(d => d));
        Engine.RunSeconds(3);
        // Seven miss sounds in 3 s; any damage past the first 50 comes in multiples of 4.
        Assert.Equal(7, AudioManager.Played.Count(s => s == "player_weapon_peashot_miss"));
        Assert.True(Host.Damage > 50f && Multiple(Host.Damage - 50f, 4f));
    }

    [Fact]
    public void EarthquakeFromTheAirSparesAFlyingEnemy()
    {
        var p = Open(s: ArsenalIds.Quake);
        // The enemy is raised 300 and the player is five steps into a jump, yet the stomp still
        // lands at -280 and deals nothing.
        GameHost.Enemy.transform.position += Vector3.up * 300f;
        GameHost.Press(P1, PadAction.Jump);
        Engine.Step(5);
        SuperButton();
        RunWhilePaused();
        Assert.Equal(-280f, p.transform.position.y);
        Assert.Equal(0f, Host.Damage);
    }

    [Fact]
    public void InkStormCloudRainsOnTheEnemy()
    {
        Open(s: ArsenalIds.Storm);
        SuperButton();
        RunWhilePaused();
        Assert.Equal(400f, Object.FindObjectsOfType<InkStormCloud>().Single().transform.position.x);
        Engine.RunSeconds(4);
        Assert.True(Host.Damage > 20f);
        // All of the rain's damage comes in multiples of 4.2.
        Assert.True(Multiple(Host.Damage, 4.2f));
    }

    [Fact]
    public void StormDropFollowsTheWeapon()
    {
        Open(Weapon.weapon_spread, ArsenalIds.Storm);
        SuperButton();
        RunWhilePaused();
        Engine.RunSeconds(0.5f);
        var shots = Object.FindObjectsOfType<BasicShot>();
        Assert.All(shots, s => Assert.Equal("altex_pellet", s.Anim.sheet.name));
        // With spread the drops use the pellet sheet and come in threes; with bouncer, bombs fall
        // and deal multiples of 8.4.
        Assert.Equal(0, shots.Length % 3);

        Open(Weapon.weapon_bouncer, ArsenalIds.Storm);
        SuperButton();
        Engine.RunSeconds(4);
        Assert.Contains(Object.FindObjectsOfType<BasicShot>(), s => s.Anim.sheet.name == "altex_bomb");
        Assert.True(Host.Damage > 0f); // only the blasts where they land hurt
        Assert.True(Multiple(Host.Damage, 8.4f));
    }

    [Fact]
    public void GoldenCardsFromParryPayForExAndRefillSuper()
    {
        // Seven parries give two cards; the super uses one and ends with the meter at 50.
        var p = Open(parries: 7);
        Assert.Equal(2, Cards(p).Length);
        SuperButton();
        Assert.Single(Cards(p));
        Assert.Equal(50f, p.stats.SuperMeter);

        // With Quake and six parries, the only card is used and the meter ends at about 10.
        p = Open(s: ArsenalIds.Quake, parries: 6);
        SuperButton();
        Assert.Empty(Cards(p));
        Assert.Equal(10f, p.stats.SuperMeter, 0);
    }

    [Fact]
    public void GoldenCardsOverflowDecayShowAndDrop()
    {
        var p = Open();
        // Two and a half parries' worth fills cards of at most 8: 8, 8, 4.
        p.stats.SuperChangedFromParry(2.5f);
        Assert.Equal(new[] { 8f, 8f, 4f }, Cards(p));
        Engine.Step();
        Assert.Equal(3, GoldHud().Length);
        Assert.All(GoldHud(), g => Assert.True(g.transform.localPosition.x > 72f));
        Engine.RunSeconds(1);
        // The last card drains about 1 a second, 4 to 3, and then the next; by 5 s the third is
        // spent and the second is at 7.
        Assert.Equal(new[] { 8f, 8f, 3f }, Cards(p).Select(c => (float)System.Math.Round(c, 1)));
        Engine.RunSeconds(4);
        Assert.Equal(new[] { 8f, 7f }, Cards(p).Select(c => (float)System.Math.Round(c, 1)));
        Assert.Equal(2, GoldHud().Length);
        // Losing the last point of health drops every card and its HUD object.
        p.stats.SetHealth(1);
        p.stats.TakeDamage();
        Engine.Step(2);
        Assert.Empty(Cards(p));
        Assert.Empty(GoldHud());
    }

    [Fact]
    public void GoldenCardsKeptByCharmAndHeldBackForInvincible()
    {
        // With this charm, given by number, the card survives the super and the meter reads 40.
        var p = Open(c: (Charm)1569242756, parries: 6);
        SuperButton();
        Assert.Single(Cards(p));
        Assert.Equal(40f, p.stats.SuperMeter);

        // With this super, given by number, the card is held back during the intro and
        // invincibility and refills the meter to about 10 once they end.
        p = Open(s: (Super)1495012282, parries: 6);
        SuperButton();
        Assert.Empty(Cards(p));
        Assert.Equal(0f, p.stats.SuperMeter);
        Engine.RunSeconds(StockSuper.Intro + StockSuper.InvincibleTime + 0.1f);
        Assert.Equal(PlayerStatsManager.PlayerState.Ready, p.stats.State);
        Assert.Equal(10f, p.stats.SuperMeter, 0);
    }
}

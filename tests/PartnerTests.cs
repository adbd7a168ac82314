/*
 * Tests a super that calls in a computer-driven partner beside player one. Full seeds the random
 * generator, equips Summon, opens a level and parries five times so the meter is full. Summoned
 * then holds the super button and runs 0.8 s so the partner is in play. The tests then check what
 * she does in the level, when a summon is refused, how her knockout is handled, how she dodges
 * shots and how her damage is scaled. They reach her through the shared Helper state.
 */
using System.Linq;
using CupheadArsenal;
using UnityEngine;
using Xunit;

public class PartnerTests
{
    const Super Summon = (Super)1700000203;

    // Player one with the summon super and a full meter, in the level given.
    static LevelPlayerController Full(Levels level = Levels.Test)
    {
        Host.Start();
        // Run before the level opens so a partner left by an earlier test does not carry into this
        // one.
        Helper.Cleanup();
        // A fixed seed, so her choices repeat from run to run.
        UnityEngine.Random.InitState(6);
        // Set before OpenLevel so the player spawned in the level carries this super.
        PlayerData.Data.Loadouts.GetPlayerLoadout(PlayerId.PlayerOne).super = Summon;
        GameHost.OpenLevel(level);
        // One step so the level's players exist before GetPlayer looks one up.
        Engine.Step();
        var p = (LevelPlayerController)PlayerManager.GetPlayer(PlayerId.PlayerOne);
        // Five parries fill the meter; a refused press later leaves 40 in it, a full meter less
        // one EX.
        for (int i = 0; i < 5; i++) GameHost.Parry(PlayerId.PlayerOne);
        return p;
    }

    static LevelPlayerController Summoned(bool mugman = false)
    {
        var p = Full();
        // Set after Full but before the super press, so the summon reads it when she joins.
        PlayerManager.player1IsMugman = mugman;
        Host.Hold(PadAction.Super, 0.1f);
        Engine.RunSeconds(0.8f);
        return p;
    }

    [Fact]
    public void SummonCallsPartnerWhoMovesAndDamagesTheEnemy()
    {
        var p = Summoned();
        var her = Helper.Current;
        Assert.Equal(Helper.Id, her.id);
        Assert.Same(her, PlayerManager.GetPlayer(Helper.Id));
        // She appears to player one's right, at most 400 units away.
        Assert.InRange(her.transform.position.x - p.transform.position.x, 0f, 400f);
        Assert.Equal(0f, p.stats.SuperMeter);
        Assert.Same(her, Helper.Card.Player);
        Vector3 at = her.transform.position;
        float before = Host.Damage;
        Engine.RunSeconds(4f);
        Assert.NotEqual(at, her.transform.position);
        Assert.True(Host.Damage > before, "she hits the enemy");
    }

    [Fact]
    public void GateRefusesSummonKeepingTheMeterAndFiresEx()
    {
        // While she is out.
        var p = Summoned();
        var her = Helper.Current;
        // A fresh full meter while she is still out, so the second press is refused by the gate
        // rather than by an empty meter.
        for (int i = 0; i < 5; i++) GameHost.Parry(PlayerId.PlayerOne);
        Host.Hold(PadAction.Super, 0.1f);
        Engine.RunSeconds(0.8f);
        Assert.Same(her, Helper.Current);
        Assert.Equal(40f, p.stats.SuperMeter);

        // On the blocked level.
        p = Full((Levels)1573044456);
        Host.Hold(PadAction.Super, 0.1f);
        Engine.RunSeconds(0.8f);
        Assert.Null(Helper.Current);
        Assert.Equal(40f, p.stats.SuperMeter);

        // Outside a level.
        p = Full();
        // Destroyed objects go at the end of the frame, so the step below is needed before
        // Level.Current is gone.
        Object.Destroy(Level.Current.gameObject);
        Engine.Step();
        Host.Hold(PadAction.Super, 0.1f);
        Engine.RunSeconds(0.8f);
        Assert.Null(Helper.Current);
        Assert.Equal(40f, p.stats.SuperMeter);
    }

    [Fact]
    public void KnockoutRemovesHerWithoutLossRumbleOrCount()
    {
        // Player one is Mugman: her join puff and death burst show Cuphead.
        Summoned(true);
        Assert.Equal("cuphead", Object.FindObjectsOfType<PlayerJoinEffect>().Single().character);
        var her = Helper.Current;
        var card = Helper.Card;
        // She is not counted among the players.
        Assert.Equal(1, PlayerManager.Count);
        // Invulnerable is zeroed before each hit so all three land back to back instead of being
        // absorbed by the invincibility after a hit.
        for (int i = 0; i < 3; i++) { her.stats.Invulnerable = 0; her.stats.TakeDamage(); }
        Assert.DoesNotContain(Vibrator.Calls, c => c.player == Helper.Id);
        Assert.Null(Helper.Current);
        Assert.False(her.gameObject.activeSelf);
        var burst = Object.FindObjectsOfType<LevelPlayerDeathEffect>().Single();
        Assert.Equal(new[] { "Cuphead" }, burst.GetComponentsInChildren<SpriteRenderer>().Where(r => r.enabled).Select(r => r.name));
        Engine.RunSeconds(2f);
        // Unity's overloaded == reports a destroyed object as null, so this shows both were
        // destroyed within the 2 s.
        Assert.True(her == null && card == null);
        // Her knockout does not end the level as a loss.
        Assert.False(Level.Current.Ending);
        Assert.Null(PlayerManager.GetPlayer(Helper.Id));
    }

    [Fact]
    public void SheDodgesAnIncomingShot()
    {
        Summoned();
        var her = Helper.Current;
        Engine.RunSeconds(1f);
        var shot = new GameObject("Shot") { tag = "EnemyProjectile" };
        shot.AddComponent<BoxCollider2D>().size = new Vector2(30, 30);
        Vector3 feet = her.transform.position;
        // The shot starts 500 to her right and 20 up, then moves 20 left a step; over 60 steps it
        // passes her at about step 25 and ends 700 to her left.
        shot.transform.position = feet + new Vector3(500, 20, 0);
        bool jumped = false;
        for (int i = 0; i < 60; i++)
        {
            shot.transform.position += new Vector3(-20, 0, 0);
            Engine.Step();
            // True if she left the ground on any step.
            jumped |= !her.motor.Grounded;
        }
        Assert.True(jumped);
        Assert.Equal(her.stats.HealthMax, her.stats.Health);

        // A shot dropping on her while a hop's jump is still held: she dashes and lets go of both.
        Object.Destroy(shot);
        int steps = 0;
        while (!Helper.Input.GetButton(Actions.Jump) && steps++ < 1000) Engine.Step();
        shot = new GameObject("Drop") { tag = "EnemyProjectile" };
        shot.AddComponent<BoxCollider2D>().size = new Vector2(30, 30);
        // Starts 220 above her and falls 20 a step, so after three steps it is 160 above her.
        shot.transform.position = her.transform.position + new Vector3(0, 220, 0);
        for (int i = 0; i < 3; i++) { shot.transform.position += new Vector3(0, -20, 0); Engine.Step(); }
        Assert.True(Helper.Input.GetButton(Actions.Dash));
        Engine.RunSeconds(0.5f);
        Assert.False(Helper.Input.GetButton(Actions.Jump));
        Assert.False(Helper.Input.GetButton(Actions.Dash));
    }

    [Fact]
    public void HerDamageIsScaled()
    {
        Summoned();
        float before = Host.Damage;
        var d = new DamageDealer(10f, 1f) { PlayerId = Helper.Id };
        d.DealDamage(GameHost.Enemy.gameObject);
        // Her hit of 10 is scaled by DamageScale when dealt, checked to three decimals; the
        // dealer's own multiplier stays 1, so the scale is not stored in it.
        Assert.Equal(before + 10f * Helper.DamageScale, Host.Damage, 3);
        Assert.Equal(1f, d.DamageMultiplier);
    }
}

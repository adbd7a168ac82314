/*
 * Drives the mod's test driver and test-profile switches through files in the config folder. Run
 * resets the world, puts a TestDriver on an object kept across scene loads, writes a command
 * script to cmd.txt and runs the engine for the seconds given; the tests then read the log, the
 * save's loadout and the player's health. A third test checks that the nodlc flag file hides the
 * DLC only while Plugin.TestCommands is on.
 */
using System.IO;
using System.Linq;
using BepInEx;
using CupheadArsenal;
using UnityEngine;
using Xunit;

public class DriverTests
{
    /// <summary>
    /// The folder the driver reads cmd.txt from and where the nodlc flag lives.
    /// </summary>
    private static readonly string Dir = Path.Combine(Paths.ConfigPath, "CupheadArsenal");

    // The test driver on a persistent object, as the plug-in starts it in the test profile.
    private static void Run(string commands, float seconds)
    {
        Host.Start();
        var go = new GameObject("driver");
        Object.DontDestroyOnLoad(go);
        go.AddComponent<TestDriver>();
        File.WriteAllText(Path.Combine(Dir, "cmd.txt"), commands);
        Engine.RunSeconds(seconds);
    }

    [Fact]
    public void CommandFileEquipsOpensShootsAndReports()
    {
        // A comment line, then equip, open a level, start a damage mark, shoot for 1.5 s, wait,
        // report damage per second and turn on god mode.
        Run("# a boomerang run\nweapon boomerang\nlevel\nmark\nhold shoot 1.5\nwait 1.5\ndps\ngod on\n", 3f);
        var p = (LevelPlayerController)PlayerManager.GetPlayer(PlayerId.PlayerOne);
        Assert.IsType<BoomerangWeapon>(p.weaponManager.CurrentWeapon);
        string dps = Host.Log.Last(l => l.Contains("[test] dps "));
        // The word after "dps" in the last report is parsed with the invariant culture so the
        // decimal point reads the same in every locale; the line itself is the message on failure.
        Assert.True(float.Parse(dps.Split(' ').SkipWhile(w => w != "dps").ElementAt(1), System.Globalization.CultureInfo.InvariantCulture) > 0f, dps);
        // The driver empties the file once it has read the commands, so they do not run twice.
        Assert.Equal("", File.ReadAllText(Path.Combine(Dir, "cmd.txt")));

        int health = p.stats.Health;
        p.stats.TakeDamage();
        Assert.Equal(health, p.stats.Health);
        TestDriver.God = false;
        // Invulnerability left by the first hit is cleared so the second one lands.
        p.stats.Invulnerable = 0f;
        p.stats.TakeDamage();
        Assert.Equal(health - 1, p.stats.Health);
    }

    [Fact]
    public void BrokenCommandsAreLoggedAndTheQueueGoesOn()
    {
        // Three lines fail ("bogus", the unknown weapon, the wait with no number); the commented
        // charm line is skipped, not run, and the last line still runs after the errors.
        Run("bogus\nweapon nosuch\n# charm devil\nwait soon\ncharm vampire\n", 0.5f);
        Assert.Equal(3, Host.Log.Count(l => l.Contains("[test] ERROR in '")));
        var loadout = PlayerData.Data.Loadouts.GetPlayerLoadout(PlayerId.PlayerOne);
        Assert.Equal(ArsenalIds.Vampire, loadout.charm);
        // The failed weapon command leaves the stock peashot in place.
        Assert.Equal(Weapon.level_weapon_peashot, loadout.primaryWeapon);
    }

    [Fact]
    public void NoDlcFileCountsOnlyInTheTestProfile()
    {
        Host.Start();
        GameHost.SetDlcOwned(true);
        string flag = Path.Combine(Dir, "nodlc");
        File.WriteAllText(flag, "");
        try
        {
            Assert.False(DLCManager.DLCEnabled());
            Plugin.TestCommands = false;
            // With test commands off the flag file is ignored and the owned DLC counts again.
            Assert.True(DLCManager.DLCEnabled());
        }
        finally
        {
            // Restored even on failure, since the later tests run with test commands on.
            Plugin.TestCommands = true;
            File.Delete(flag);
        }
    }
}

// The tests' host: starts the plug-in once, the way the example does, in the test profile, and
// resets the world before each test.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using CupheadArsenal;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Host
{
    public static readonly List<string> Log = new List<string>();
    public static bool DriverAtStart;
    public static string[] StartLog;
    private static bool started;

    public static void Start()
    {
        GameHost.Reset();
        PlayerData.SaveDirectory = Path.Combine(Paths.ConfigPath, "..", "saves");
        Log.Clear();
        if (started) return;
        started = true;
        ManualLogSource.LogWritten += Log.Add;
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "CupheadArsenal.cfg"), "[Test]\nTestCommands = true\n");
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        foreach (System.Type t in typeof(Plugin).Assembly.GetTypes().Where(t => t.IsDefined(typeof(BepInPlugin), false)))
            manager.AddComponent(t);
        DriverAtStart = Object.FindObjectsOfType<TestDriver>().Length == 1;
        StartLog = Log.ToArray();
    }

    /// <summary>Player one's loadout in the save (owned, as equipping needs), then a level opened and a frame run.</summary>
    public static LevelPlayerController Level(Weapon weapon = Weapon.level_weapon_peashot, Charm charm = Charm.None, Super super = Super.None)
    {
        PlayerData.Data.Gift(PlayerId.PlayerOne, weapon);
        if (charm != Charm.None) PlayerData.Data.Gift(PlayerId.PlayerOne, charm);
        if (super != Super.None) PlayerData.Data.Gift(PlayerId.PlayerOne, super);
        var lo = PlayerData.Data.Loadouts.GetPlayerLoadout(PlayerId.PlayerOne);
        lo.primaryWeapon = weapon;
        lo.charm = charm;
        lo.super = super;
        GameHost.OpenLevel();
        Engine.Step();
        return (LevelPlayerController)PlayerManager.GetPlayer(PlayerId.PlayerOne);
    }

    public static float Damage => global::Level.Current.timeline.damage;

    /// <summary>Holds a pad button for the seconds given, then lets go.</summary>
    public static void Hold(int action, float seconds)
    {
        GameHost.Press(PlayerId.PlayerOne, action);
        Engine.RunSeconds(seconds);
        GameHost.Release(PlayerId.PlayerOne, action);
        Engine.Step();
    }
}

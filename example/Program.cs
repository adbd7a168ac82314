// The start: does the host's part and no more. It starts the plug-in the way the mod loader
// does (a manager object, AddComponent of each [BepInPlugin] class, so Awake runs), opens a level
// in the game stand-in and runs frames for the seconds given on the command line. The log goes to
// the console. In the test profile (TestCommands = true in BepInEx/config/CupheadArsenal.cfg) the
// plug-in's test driver reads BepInEx/config/CupheadArsenal/cmd.txt meanwhile.
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 3f;
        GameHost.Reset();

        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        foreach (Type plugin in typeof(CupheadArsenal.Plugin).Assembly.GetTypes()
                     .Where(t => t.IsDefined(typeof(BepInPlugin), false)))
            manager.AddComponent(plugin);

        GameHost.OpenLevel();
        Engine.RunSeconds(seconds);
        Console.WriteLine($"ran {seconds:0.##}s: {CupheadArsenal.Diagnostics.EnemyReport()}");
    }
}

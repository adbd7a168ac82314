/*
 * Runs scripted test commands. Update polls cmd.txt under the config path every quarter second,
 * empties it, queues its lines, runs them, then advances VirtualInput. Two patches gated on the
 * test profile make player one immune to damage while God is set, and let a nodlc file force the
 * DLC check to report missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using HarmonyLib;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace CupheadArsenal;

/// <summary>
/// Test-profile automation: reads commands from cmd.txt in the mod's config folder and runs them,
/// with god mode and scripted input.
/// </summary>
public partial class TestDriver : MonoBehaviour
{
	public static TestDriver Instance;
	public static bool God;

	/// <summary>Short names the command file may use for the mod's weapons, charms and supers.</summary>
	private static readonly Dictionary<string, object> shortNames = new()
	{
		["boomerang"] = ArsenalIds.Boomerang, ["flame"] = ArsenalIds.Flame, ["ink"] = ArsenalIds.Ink, ["cork"] = ArsenalIds.Cork, ["orb"] = ArsenalIds.Orb,
		["vampire"] = ArsenalIds.Vampire, ["berserker"] = ArsenalIds.Berserker, ["altex"] = ArsenalIds.AltEx, ["horseshoe"] = ArsenalIds.Horseshoe, ["devil"] = ArsenalIds.Devil,
		["quake"] = ArsenalIds.Quake, ["storm"] = ArsenalIds.Storm, ["summon"] = ArsenalIds.Summon
	};

	/// <summary>
	/// Formats both components with at most three decimals and a dot, so (1.23456, 7) becomes
	/// 1.235,7.
	/// </summary>
	internal static string Coords(Vector2 v) =>
		v.x.ToString("0.###", CultureInfo.InvariantCulture) + "," + v.y.ToString("0.###", CultureInfo.InvariantCulture);

	public static string EvidenceDir => Path.Combine(Paths.ConfigPath, "CupheadArsenal", "evidence");
	private string CmdFile => Path.Combine(Paths.ConfigPath, "CupheadArsenal", "cmd.txt");

	private readonly Queue<string> queue = new();
	private float nextPoll;
	private float markDamage;
	private float markTime;
	private float waitUntil;

	private void Awake()
	{
		Instance = this;
		Directory.CreateDirectory(EvidenceDir);
	}

	private void Update()
	{
		if (Time.unscaledTime >= nextPoll)
		{
			nextPoll = Time.unscaledTime + 0.25f;
			// A failed read or write is logged, and polling resumes on the next interval.
			try
			{
				if (File.Exists(CmdFile))
				{
					string raw = File.ReadAllText(CmdFile);
					if (raw.Trim().Length > 0)
					{
						// Emptying the file after reading keeps the same commands from running on
						// the next poll; a blank file is left alone.
						File.WriteAllText(CmdFile, ""); // consume
						// Trimming also strips a trailing carriage return; blank lines and lines
						// starting with # are dropped.
						foreach (string line in raw.Split('\n'))
							if (line.Trim().Length > 0 && !line.Trim().StartsWith("#"))
								queue.Enqueue(line.Trim());
					}
				}
			}
			catch (Exception ex) { Say("cmd read failed: " + ex.Message); }
		}

		// Queued commands all run in one frame unless waitUntil lies ahead of unscaled time, which
		// holds the rest until it is reached.
		while (queue.Count > 0 && Time.unscaledTime >= waitUntil)
		{
			string cmd = queue.Dequeue();
			// A throwing command is logged with its text, and the loop goes on to the next one.
			try { Run(cmd); }
			catch (Exception ex) { Say("ERROR in '" + cmd + "': " + ex); }
		}

		VirtualInput.Tick();
	}

	public static void Say(string s) => Plugin.Log.LogInfo("[test] " + s);

	/// <summary>
	/// Invariant culture means decimals in the command file use a dot.
	/// </summary>
	private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	/// <summary>
	/// Short names are checked first and must match the requested type, so
	/// Parse&lt;Charm&gt;("flame") throws; any other text goes to a case-insensitive Enum.Parse.
	/// </summary>
	private static T Parse<T>(string s)
	{
		if (shortNames.TryGetValue(s, out object id))
			return id is T v ? v : throw new ArgumentException(s + " is not a " + typeof(T).Name);
		return (T)Enum.Parse(typeof(T), s, true);
	}
	private static Weapon ParseWeapon(string s) => Parse<Weapon>(s);
	private static Charm ParseCharm(string s) => Parse<Charm>(s);
	private static Super ParseSuper(string s) => Parse<Super>(s);

	/// <summary>Rewired buttons the command file can hold down.</summary>
	private static int ParseButton(string s) => s switch
	{
		"jump" => Actions.Jump, "shoot" => Actions.Shoot, "super" or "ex" => Actions.Super,
		"switch" => 5, "lock" => Actions.Lock, "dash" => Actions.Dash,
		"pause" => 8, "accept" => 13, "cancel" => 14,
		"equip" => 15, "up" => 16, "left" => 18,
		"down" => 19, "right" => 20,
		_ => int.Parse(s)
	};
}

[HarmonyPatch(typeof(PlayerStatsManager), "TakeDamage")]
internal static class GodPatch
{
	private static bool Prefix(PlayerStatsManager __instance)
	{
		if (!Plugin.TestCommands || !TestDriver.God)
			return true;
		var p = __instance.basePlayer;
		// Returning false skips TakeDamage; only player one is protected, and a manager without a
		// basePlayer still takes damage.
		return p == null || p.id != PlayerId.PlayerOne;
	}
}

/// <summary>
/// Test profile: a file named nodlc in the mod's config folder makes the DLC check report the DLC as missing.
/// </summary>
[HarmonyPatch(typeof(DLCManager), "steamDLCStatus")]
internal static class NoDlcPatch
{
	private static bool Prefix(ref bool __result)
	{
		if (!Plugin.TestCommands || !File.Exists(Path.Combine(Paths.ConfigPath, "CupheadArsenal", "nodlc")))
			return true;
		// Reports the DLC as missing and skips the original check.
		__result = false;
		return false;
	}
}

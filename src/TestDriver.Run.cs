/*
 * Runs one line of the test command file by splitting it on spaces and tabs and choosing the
 * command by its first word, in any case. The commands edit player one's loadout, load a level,
 * drive the virtual input, wait, switch god mode, measure damage, or report diagnostics. Commands
 * that change something end by saying "ok" with the line, while the report commands say their own
 * line and return early.
 */
using System;
using UnityEngine;

namespace CupheadArsenal;

// The command file's commands, one line each; see README for the list.
public partial class TestDriver
{
	private void Run(string cmd)
	{
		// A blank line leaves no words, so a[0] throws; a command missing an argument it reads
		// throws the same way.
		string[] a = cmd.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		var loadout = PlayerData.Data.Loadouts.GetPlayerLoadout(PlayerId.PlayerOne);
		var level = Level.Current;
		switch (a[0].ToLowerInvariant())
		{
			case "weapon": loadout.primaryWeapon = ParseWeapon(a[1]); break;
			case "weapon2": loadout.secondaryWeapon = ParseWeapon(a[1]); break;
			case "charm": loadout.charm = ParseCharm(a[1]); break;
			case "super": loadout.super = ParseSuper(a[1]); break;
			// The loadout takes effect when the level builds its players.
			case "level":
				// The level name is matched ignoring case, and an unknown name throws; with no
				// name, the enum's zero value is loaded.
				SceneLoader.LoadLevel(a.Length > 1 ? (Levels)Enum.Parse(typeof(Levels), a[1], true) : default(Levels));
				break;
			case "hold": VirtualInput.Hold(ParseButton(a[1]), a.Length > 2 ? F(a[2]) : 0.1f); break;
			// "release all" passes -1 in place of a button.
			case "release": VirtualInput.Release(a[1] == "all" ? -1 : ParseButton(a[1])); break;
			case "axis": VirtualInput.SetAxis(F(a[1]), F(a[2]), F(a[3])); break;
			case "any": VirtualInput.PressAny(); break;
			case "wait": waitUntil = Time.unscaledTime + F(a[1]); break;
			case "god": God = a[1] == "on"; break;
			case "mark":
				markDamage = level.timeline.damage;
				markTime = Time.time;
				break;
			case "dps":
				float seconds = Time.time - markTime;
				// Reports damage to the timeline since the last mark, divided by the scaled
				// seconds since then: 300 damage over 2 s prints "dps 150 over 2s".
				Say($"dps {(level.timeline.damage - markDamage) / seconds:0.##} over {seconds:0.##}s");
				return;
			case "pos": Say("pos " + Coords(PlayerManager.GetPlayer(PlayerId.PlayerOne).transform.position)); return;
			case "dump": Diagnostics.Dump(a.Length > 1 ? a[1] : "", a.Length > 2 ? int.Parse(a[2]) : 2); return;
			case "sprites": Diagnostics.FindSprites(a[1], a.Length > 2 ? int.Parse(a[2]) : 20); return;
			case "enemy": Say(Diagnostics.EnemyReport()); return;
			default: throw new ArgumentException("unknown command " + a[0]);
		}
		Say("ok: " + cmd);
	}
}

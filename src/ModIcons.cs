/*
 * Names the mod's added items and resolves their icons. Path turns an id from Short into
 * "Icons/arsenal_<name>". Sprite turns a sprite name of the form "arsenal_<name>_<frame>" into a
 * frame of the matching "icon_<name>" sheet. The three GetIconPath prefixes return the mod path
 * for ids found in Short and let the original method run for every other id.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal;

// Short names of the added weapons, charms and supers; their icons resolve to
// "Icons/arsenal_<name>" and are served from the embedded art.
public static class ModIcons
{
	/// <summary>
	/// Keyed by int, so one table serves the weapon, charm and super enums.
	/// </summary>
	public static readonly Dictionary<int, string> Short = new Dictionary<int, string>
	{
		{ (int)ArsenalIds.Boomerang, "boomerang" },
		{ (int)ArsenalIds.Flame, "flame" },
		{ (int)ArsenalIds.Ink, "ink" },
		{ (int)ArsenalIds.Cork, "cork" },
		{ (int)ArsenalIds.Orb, "orb" },
		{ (int)ArsenalIds.Vampire, "vampire" },
		{ (int)ArsenalIds.Berserker, "berserker" },
		{ (int)ArsenalIds.AltEx, "altex" },
		{ (int)ArsenalIds.Horseshoe, "horseshoe" },
		{ (int)ArsenalIds.Devil, "devil" },
		{ (int)ArsenalIds.Quake, "quake" },
		{ (int)ArsenalIds.Storm, "storm" },
		{ (int)ArsenalIds.Summon, "summon" },
	};

	public static string Path(int id)
	{
		// Ids not in the table give null, which the prefixes treat as a signal to run the stock
		// method.
		if (!Short.TryGetValue(id, out string name)) return null;
		return "Icons/arsenal_" + name;
	}

	// "arsenal_<name>_<frame>" maps to frame - 1 of "icon_<name>".
	public static Sprite Sprite(string name)
	{
		if (!name.StartsWith("arsenal_")) return null;

		// 8 is the length of "arsenal_".
		string rest = name.Substring(8);
		// The last underscore is used, so names that contain underscores keep them. For
		// "arsenal_flame_2", rest is "flame_2", the sheet is "icon_flame" and the frame index is
		// 1.
		int cut = rest.LastIndexOf('_');
		if (cut < 0) return null;
		if (!int.TryParse(rest.Substring(cut + 1), out int frame)) return null;

		string sheet = "icon_" + rest.Substring(0, cut);
		// A name whose sheet is not in Art gives null rather than failing.
		if (!Art.Has(sheet)) return null;
		return Art.Frame(sheet, frame - 1);
	}
}

// Weapons and charms without an entry in the stock icon table get their path here.
[HarmonyPatch(typeof(WeaponProperties), nameof(WeaponProperties.GetIconPath), new System.Type[] { typeof(Weapon) })]
internal static class IconPathWeapon
{
	// Returning false skips the original method and uses the mod path; returning true leaves the
	// result to the original.
	private static bool Prefix(Weapon weapon, ref string __result)
	{
		var path = ModIcons.Path((int)weapon);
		if (path == null) return true;
		__result = path;
		return false;
	}
}

[HarmonyPatch(typeof(WeaponProperties), nameof(WeaponProperties.GetIconPath), new System.Type[] { typeof(Charm) })]
internal static class IconPathCharm
{
	private static bool Prefix(Charm charm, ref string __result)
	{
		var path = ModIcons.Path((int)charm);
		if (path == null) return true;
		__result = path;
		return false;
	}
}

[HarmonyPatch(typeof(WeaponProperties), nameof(WeaponProperties.GetIconPath), new System.Type[] { typeof(Super) })]
internal static class IconPathSuper
{
	private static bool Prefix(Super super, ref string __result)
	{
		var path = ModIcons.Path((int)super);
		if (path == null) return true;
		__result = path;
		return false;
	}
}

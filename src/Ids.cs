using System;

namespace CupheadArsenal;

/// <summary>The mod's weapons, charms and supers, and whether an id is one of them.</summary>
public static class Ids
{
	public static readonly Weapon[] Weapons = { ArsenalIds.Boomerang, ArsenalIds.Flame, ArsenalIds.Ink, ArsenalIds.Cork, ArsenalIds.Orb };
	public static readonly Charm[] Charms = { ArsenalIds.Vampire, ArsenalIds.Berserker, ArsenalIds.AltEx, ArsenalIds.Horseshoe, ArsenalIds.Devil };
	public static readonly Super[] Supers = { ArsenalIds.Quake, ArsenalIds.Storm, ArsenalIds.Summon };

	// Membership, not a range test: the game's "none" (int.MaxValue) lies above every mod id.
	public static bool IsMod(Weapon w) => Array.IndexOf(Weapons, w) >= 0;
	public static bool IsMod(Charm c) => Array.IndexOf(Charms, c) >= 0;
	public static bool IsMod(Super s) => Array.IndexOf(Supers, s) >= 0;
}

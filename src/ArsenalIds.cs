/*
 * Turns fixed integers into the game's weapon, charm and super enum types, so the mod's items can
 * travel through code that takes those enums.
 */
namespace CupheadArsenal;

/// <summary>Enum values the mod adds for its own weapons, charms and supers.</summary>
internal static class ArsenalIds
{
	public const Weapon Boomerang = (Weapon)1700000001;
	public const Weapon Flame = (Weapon)1700000002;
	public const Weapon Ink = (Weapon)1700000003;
	public const Weapon Cork = (Weapon)1700000004;
	public const Weapon Orb = (Weapon)1700000005;

	/// <summary>
	/// Charms.Has and the test driver's short names compare against these constants.
	/// </summary>
	public const Charm Vampire = (Charm)1700000101;
	public const Charm Berserker = (Charm)1700000102;
	public const Charm AltEx = (Charm)1700000103;
	public const Charm Horseshoe = (Charm)1700000104;
	public const Charm Devil = (Charm)1700000105;

	public const Super Quake = (Super)1700000201;
	public const Super Storm = (Super)1700000202;
	public const Super Summon = (Super)1700000203;
}

// Plain stand-in for the game's WeaponProperties: icon paths, shop prices and the health-up
// charms' weapon debuffs.
using System.IO;

public static class WeaponProperties
{
	public static class CharmHealthUpOne
	{
		public static float weaponDebuff = 0.2f;
	}

	public static class CharmHealthUpTwo
	{
		public static float weaponDebuff = 0.4f;
	}

	// Stock icons live under Icons/ and are named after the item: "Icons/equip_icon_weapon_peashot".
	public static string GetIconPath(Weapon weapon)
	{
		return "Icons/equip_icon_" + Strip(weapon.ToString());
	}

	public static string GetIconPath(Charm charm)
	{
		return "Icons/equip_icon_" + Strip(charm.ToString());
	}

	public static string GetIconPath(Super super)
	{
		return "Icons/equip_icon_" + Strip(super.ToString());
	}

	// Shop prices in coins: weapons 4, charms 3.
	public static int GetValue(Weapon weapon)
	{
		return 4;
	}

	public static int GetValue(Charm charm)
	{
		return 3;
	}

	// The localization keys of an item: "<enum name>_name", "_subtext", "_description"; an id the
	// enum does not name reads as its number.
	public static string GetDisplayName(Weapon weapon) { return Localization.Translate(weapon + "_name").text; }
	public static string GetDisplayName(Charm charm) { return Localization.Translate(charm + "_name").text; }
	public static string GetDisplayName(Super super) { return Localization.Translate(super + "_name").text; }

	private static string Strip(string name)
	{
		return name.StartsWith("level_") ? name.Substring(6) : name;
	}

	// The sprite base name of an icon path ("equip_icon_weapon_peashot").
	public static string IconName(string iconPath)
	{
		return iconPath == null ? null : Path.GetFileName(iconPath);
	}
}

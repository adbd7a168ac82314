using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal;

// Sprites named arsenal_* come from the mod's own art instead of the stock sheet.
[HarmonyPatch(typeof(AbstractMapCardIcon), "getSprite")]
internal static class CardIconSprite
{
	private static bool Prefix(string spriteName, ref Sprite __result)
	{
		// Only arsenal_ names are taken over; all others fall through to the stock sheet.
		if (spriteName == null || !spriteName.StartsWith("arsenal_")) return true;

		__result = ModIcons.Sprite(spriteName);
		return false;
	}
}

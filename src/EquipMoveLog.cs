using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CupheadArsenal;

/// <summary>
/// Test profile: logs every cursor move in the equip menu's card back, with the position it left,
/// the index it landed on and the neighbours of the row it left.
/// </summary>
[HarmonyPatch(typeof(MapEquipUICardBackSelect), "ChangeSelection")]
internal static class EquipMoveLog
{
	/// <summary>
	/// The index is read before the move so the postfix can report where the cursor came from.
	/// </summary>
	private static void Prefix(MapEquipUICardBackSelect __instance, Trilean2 direction, out int __state) =>
		__state = Traverse.Create(__instance).Field("index").GetValue<int>();

	private static void Postfix(MapEquipUICardBackSelect __instance, Trilean2 direction, int __state)
	{
		if (!Plugin.TestCommands)
			return;
		var icons = Traverse.Create(__instance).Field("selectedIcons").GetValue<MapEquipUICardBackSelectIcon[]>();
		int cursor = Traverse.Create(__instance).Field("index").GetValue<int>();
		// __state indexes selectedIcons directly; an index outside that array throws here.
		var from = icons[__state];
		var fromTraverse = Traverse.Create(from);
		// Returns "-" when the icon has no neighbour in that direction, otherwise its index and
		// anchored position.
		string N(string f)
		{
			var n = fromTraverse.Field(f).GetValue<MapEquipUICardBackSelectIcon>();
			return n == null ? "-" : $"{n.Index}@{((RectTransform)n.transform).anchoredPosition}";
		}
		Plugin.Log.LogInfo($"[equip] move ({(int)direction.x},{(int)direction.y}) {__state}@{((RectTransform)from.transform).anchoredPosition} -> {cursor}" +
			$"  up {N("up")} down {N("down")} left {N("left")} right {N("right")}");
	}
}

/*
 * Clones the game's mausoleum entity on chosen world maps and ties each clone to one of the mod's
 * supers. When a vanilla mausoleum starts, Build copies it if the current map has a Spot and
 * records the copy in Copies. SpotOf then lets the other patches tell copies apart, storing the
 * entered super in Pending for the title and narrowing the unlock condition to Playing.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CupheadArsenal;

/// <summary>
/// Places a copy of the vanilla mausoleum on each of three world maps, each copy unlocking one of the mod's supers.
/// </summary>
public static class ModMausoleums
{
	/// <summary>
	/// Placement for one copy: root is a world position, interact and reach set the loaders'
	/// interaction point and distance, and hidden turns off the copy's renderers and animators.
	/// </summary>
	public class Spot
	{
		public Scenes map;
		public Super super;
		public Vector2 root;
		public float scale;
		public Vector2 interact;
		public bool hidden;
		public float reach = 1f;
	}

	public static readonly Spot[] Spots =
	{
		new() { map = Scenes.scene_map_world_1, super = ArsenalIds.Quake, root = new Vector2(5.7f, 7.05f), scale = 1f, hidden = true, reach = 0.7f },
		new() { map = Scenes.scene_map_world_2, super = ArsenalIds.Storm, root = new Vector2(1f, 7.4f), scale = 1f, hidden = true, reach = 0.8f },
		new() { map = Scenes.scene_map_world_3, super = ArsenalIds.Summon, root = new Vector2(14.9f, 9.4f), scale = 0.45f, interact = new(-0.3f, -1.45f) },
	};

	public static string TitleKey(Super s) => "ArsenalMausoleum_" + (int)s;

	/// <summary>Super of the mod mausoleum being entered, int.MaxValue for none.</summary>
	public static Super Pending = (Super)int.MaxValue;
	public static Super Playing = (Super)int.MaxValue;
	/// <summary>
	/// Maps a copy's GameObject instance ID to its Spot; entries are added by Build and never
	/// removed here.
	/// </summary>
	public static readonly Dictionary<int, Spot> Copies = new();

	/// <summary>
	/// Walks from the component's transform up through its parents, so a loader or any child under
	/// a copy resolves to that copy's Spot.
	/// </summary>
	public static Spot SpotOf(Component c)
	{
		for (var n = c.transform; n != null; n = n.parent)
			if (Copies.TryGetValue(n.gameObject.GetInstanceID(), out var spot))
				return spot;
		return null;
	}

	public static void Build(MapLevelMausoleumEntity original)
	{
		Spot spot = null;
		foreach (var s in Spots)
			if (s.map == PlayerData.Data.CurrentMap)
				spot = s;
		if (spot == null)
			return;
		var go = Object.Instantiate(original.gameObject, original.transform.parent);
		go.name = "Arsenal_Mausoleum_" + ModIcons.Short[(int)spot.super];
		// Registering right after Instantiate means the copy's own Start, which runs later, finds
		// it in Copies and is not copied again.
		Copies[go.GetInstanceID()] = spot;
		go.transform.position = new Vector3(spot.root.x, spot.root.y, original.transform.position.z);
		go.transform.localScale = Vector3.one * spot.scale;
		AccessTools.Field(typeof(MapLevelMausoleumEntity), "superUnlock").SetValue(go.GetComponent<MapLevelMausoleumEntity>(), spot.super);
		var edge = go.GetComponent<EdgeCollider2D>();
		if (edge != null) edge.enabled = false;
		if (spot.hidden)
		{
			foreach (var r in go.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
			foreach (var a in go.GetComponentsInChildren<Animator>(true)) a.enabled = false;
		}
		foreach (var l in go.GetComponentsInChildren<MapLevelLoader>(true))
		{
			l.interactionPoint = spot.interact;
			l.interactionDistance = spot.reach;
			l.returnPositions.singlePlayer = spot.interact;
			// The two players' return points straddle the interaction point by 0.35; for Summon's
			// (-0.3,-1.45) they are (-0.65,-1.45) and (0.05,-1.45).
			l.returnPositions.playerOne = spot.interact + new Vector2(-0.35f, 0f);
			l.returnPositions.playerTwo = spot.interact + new Vector2(0.35f, 0f);
		}
		Plugin.Log.LogInfo($"mausoleum for {spot.super} at {spot.root}");
	}
}

/// <summary>Builds the mod copy when a vanilla mausoleum starts.</summary>
[HarmonyPatch(typeof(AbstractMapLevelDependentEntity), "Start")]
internal static class MausoleumCopyPatch
{
	private static void Prefix(AbstractMapLevelDependentEntity __instance)
	{
		if (__instance is MapLevelMausoleumEntity m && ModMausoleums.SpotOf(m) == null)
			ModMausoleums.Build(m);
	}
}

/// <summary>A mausoleum's condition only holds for the super currently being played.</summary>
[HarmonyPatch(typeof(MapLevelMausoleumEntity), "ValidateCondition")]
internal static class MausoleumConditionPatch
{
	private static void Postfix(MapLevelMausoleumEntity __instance, ref bool __result)
	{
		var spot = ModMausoleums.SpotOf(__instance);
		// Only a true result is changed: it stays true when this mausoleum's super, or
		// int.MaxValue for a vanilla one, equals Playing.
		if (__result)
			__result = (spot == null ? (Super)int.MaxValue : spot.super) == ModMausoleums.Playing;
	}
}

[HarmonyPatch(typeof(MapLevelLoader), "Activate")]
internal static class MausoleumEnterPatch
{
	private static void Prefix(MapLevelLoader __instance)
	{
		var spot = ModMausoleums.SpotOf(__instance);
		// Every loader activation overwrites Pending, so entering anything that is not a copy
		// resets it to none.
		ModMausoleums.Pending = spot == null ? (Super)int.MaxValue : spot.super;
	}
}

[HarmonyPatch(typeof(MapBasicStartUI), "InitUI")]
internal static class MausoleumTitlePatch
{
	private static void Prefix(ref string level)
	{
		// The title key is replaced only while a copy is pending and the level name starts with
		// Mausoleum_.
		if (ModMausoleums.Pending != (Super)int.MaxValue && level.StartsWith("Mausoleum_"))
			level = ModMausoleums.TitleKey(ModMausoleums.Pending);
	}
}

using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace CupheadArsenal;

/// <summary>Charm effects shared by the charm patches below.</summary>
public static class Charms
{
	public static bool Has(AbstractPlayerController p, Charm c) =>
		p != null && p.stats != null && p.stats.Loadout != null && p.stats.Loadout.charm == c && !Level.IsChessBoss;

	/// <summary>Outgoing damage multiplier: Devil doubles it, Berserker raises it at low health.</summary>
	public static float DamageBonus(AbstractPlayerController p)
	{
		// Devil wins over Berserker, since a loadout holds one charm and Devil is checked first.
		if (Has(p, ArsenalIds.Devil))
			return 2f;
		if (!Has(p, ArsenalIds.Berserker))
			return 1f;
		// Only 2 and 1 health raise damage; 3 or more, and any health beyond, keep the multiplier
		// at 1.
		switch (p.stats.Health)
		{
			case 2: return 1.1f;
			case 1: return 1.25f;
			default: return 1f;
		}
	}

	/// <summary>Vampire: every 50 hits' worth of dealt damage (4 per hit) heals one heart, never above the maximum.</summary>
	public const int VampireHits = 50;
	public const float VampireHitDamage = 4f;

	private static readonly Dictionary<PlayerId, float> vampireCount = new();

	public static void OnHit(PlayerStatsManager stats, float damage)
	{
		var p = stats.GetComponent<AbstractPlayerController>();
		if (!Has(p, ArsenalIds.Vampire) || p.IsDead)
			return;
		vampireCount.TryGetValue(p.id, out float count);
		// Damage is turned into hit units: 8 damage counts as 2 hits, so 200 damage fills one
		// heart.
		count += damage / VampireHitDamage;
		if (count >= VampireHits)
		{
			// The overflow carries into the next count, so damage past 50 hits is not lost.
			count -= VampireHits;
			// At full health the count is still spent, so no heal is banked for later.
			if (stats.Health < stats.HealthMax)
			{
				stats.SetHealth(stats.Health + 1);
				AudioManager.Play("player_charmhealer_extraheart");
				(p as LevelPlayerController)?.animationController.OnHealerCharm();
				(p as PlanePlayerController)?.animationController.OnHealerCharm();
			}
		}
		// Counts are kept per player and cleared when a level starts.
		vampireCount[p.id] = count;
	}

	public static void ResetLevel() => vampireCount.Clear();
}

/// <summary>Vampire runs off the manager's own dealt-damage event.</summary>
[HarmonyPatch(typeof(PlayerStatsManager), "OnDealDamage")]
internal static class VampirePatch
{
	private static void Postfix(PlayerStatsManager __instance, float damage) => Charms.OnHit(__instance, damage);
}

/// <summary>
/// Clearing on level start keeps a count from one fight from healing in the next.
/// </summary>
[HarmonyPatch(typeof(PlayerStatsManager), "LevelInit")]
internal static class CharmLevelInitPatch
{
	private static void Postfix() => Charms.ResetLevel();
}

/// <summary>Devil: maximum health is 1.</summary>
[HarmonyPatch(typeof(PlayerStatsManager), "CalculateHealthMax")]
internal static class DevilHealthPatch
{
	private static void Postfix(PlayerStatsManager __instance)
	{
		// The setter is invoked by reflection and runs after the game's own calculation, so Devil
		// overrides every other health bonus.
		if (Charms.Has(__instance.GetComponent<AbstractPlayerController>(), ArsenalIds.Devil))
			AccessTools.PropertySetter(typeof(PlayerStatsManager), "HealthMax").Invoke(__instance, new object[] { 1 });
	}
}

/// <summary>Lucky horseshoe: a parry has a 1 in 4 chance to double the super meter gain.</summary>
[HarmonyPatch(typeof(PlayerStatsManager), "SuperChangedFromParry")]
[HarmonyPriority(Priority.First)]
internal static class HorseshoePatch
{
	private static void Prefix(PlayerStatsManager __instance, ref float multiplier)
	{
		// Random.value is in [0, 1], so this passes about one time in four.
		if (Charms.Has(__instance.GetComponent<AbstractPlayerController>(), ArsenalIds.Horseshoe) && Random.value < 0.25f)
		{
			multiplier *= 2f;
			if (Plugin.TestCommands)
				Plugin.Log.LogInfo("[test] lucky horseshoe: double parry");
		}
	}
}

[HarmonyPatch(typeof(DamageDealer), "DealDamage")]
internal static class BerserkerPatch
{
	/// <summary>
	/// __state of -1 tells the postfix that nothing was changed; a real multiplier is never
	/// negative.
	/// </summary>
	private static void Prefix(DamageDealer __instance, out float __state)
	{
		__state = -1f;
		float bonus;
		// Damage owned by PlayerId.Any or by the partner gets her damage scale instead of a charm
		// bonus.
		if (__instance.PlayerId == PlayerId.Any || __instance.PlayerId == Helper.Id)
			bonus = Helper.DamageScale;
		else if (__instance.PlayerId == PlayerId.PlayerOne || __instance.PlayerId == PlayerId.PlayerTwo)
		{
			AbstractPlayerController player;
			// If the player lookup throws, the damage goes through unchanged.
			try { player = PlayerManager.GetPlayer(__instance.PlayerId); }
			catch { return; }
			bonus = Charms.DamageBonus(player);
		}
		else
			return;
		// A factor of exactly 1 leaves the multiplier untouched and skips the restore.
		if (bonus == 1f)
			return;
		__state = __instance.DamageMultiplier;
		__instance.DamageMultiplier = __state * bonus;
	}

	/// <summary>
	/// The multiplier is put back after the hit, so the bonus applies to this one call and never
	/// compounds across hits.
	/// </summary>
	private static void Postfix(DamageDealer __instance, float __state)
	{
		if (__state >= 0f)
			__instance.DamageMultiplier = __state;
	}
}

/*
 * Grants bonus coins for winning a level and announces them on the win screen. The win prefix
 * resets LastAward, skips Tower of Power and levels where AllowDjimmi is false, awards each player
 * slot coins by difficulty capped by what that slot still needs, and stores the larger of the two
 * awards. The win-screen postfix reads LastAward, starts the banner coroutine if it is positive,
 * and clears it. The static field is the only handoff, so the win prefix has to run before
 * WinScreen.Awake for the banner to appear.
 */
using System.Collections;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CupheadArsenal;

// Per mode, on the win screen, capped by what the player is actually missing.
public static class BonusCoins
{
	// Set on win, read and cleared by the banner.
	public static int LastAward;

	/// <summary>
	/// Sums the prices of the mod's weapons and charms that p has not unlocked, then subtracts p's
	/// coins, flooring at zero; unowned prices 4 and 6 with 7 coins held give 3, and 12 held gives
	/// 0.
	/// </summary>
	public static int Missing(PlayerId p)
	{
		PlayerData data = PlayerData.Data;
		int cost = 0;

		foreach (Weapon w in Ids.Weapons)
			if (!data.IsUnlocked(p, w)) cost += ShopItems.Prices[(int)w];
		foreach (Charm c in Ids.Charms)
			if (!data.IsUnlocked(p, c)) cost += ShopItems.Prices[(int)c];
		return Mathf.Max(0, cost - data.GetCurrency(p));
	}

	public static int Award(Level.Mode mode, PlayerId p)
	{
		int gap = Missing(p);
		// Easy gives 1, Normal 2, and any other mode 3.
		int want = mode == Level.Mode.Easy ? 1 : mode == Level.Mode.Normal ? 2 : 3;
		// The award never exceeds the shortfall: a gap of 1 on a mode worth 3 gives 1, and a gap
		// of 0 gives 0, so nothing is added.
		int give = Mathf.Min(gap, want);

		if (give > 0) PlayerData.Data.AddCurrency(p, give);
		return give;
	}
}

// Runs before the win screen is built.
[HarmonyPatch(typeof(Level), "zHack_OnWin")]
internal static class BonusCoinsOnWin
{
	private static void Prefix(Level __instance)
	{
		BonusCoins.LastAward = 0;
		if (Level.IsTowerOfPower || !__instance.AllowDjimmi()) return;

		// Both calls always run, so each slot gets its own coins; only the larger amount is kept
		// for the banner.
		BonusCoins.LastAward = Mathf.Max(
			BonusCoins.Award(__instance.mode, PlayerId.PlayerOne),
			BonusCoins.Award(__instance.mode, PlayerId.PlayerTwo));

		if (BonusCoins.LastAward > 0)
			Plugin.Log.LogInfo("bonus coins +" + BonusCoins.LastAward);
	}
}

// Once the continue prompt shows, a clone of the Stock label is placed above it with
// the bonus text and pops in with a short scale bounce.
[HarmonyPatch(typeof(WinScreen), "Awake")]
internal static class BonusCoinsBanner
{
	private static void Postfix(WinScreen __instance)
	{
		if (Plugin.TestCommands) Plugin.Log.LogInfo("results screen, bonus " + BonusCoins.LastAward);
		if (BonusCoins.LastAward > 0)
			__instance.StartCoroutine(Guard(Show(__instance, BonusCoins.LastAward)));
		// Clearing here is harmless for the banner, because the coroutine already received the
		// amount as an argument.
		BonusCoins.LastAward = 0;
	}

	/// <summary>
	/// A yield return cannot sit inside a try block that has a catch clause, so MoveNext is called
	/// inside the try and the yield happens outside it; an exception in the banner is logged and
	/// ends the coroutine.
	/// </summary>
	private static IEnumerator Guard(IEnumerator inner)
	{
		while (true)
		{
			try
			{
				if (!inner.MoveNext()) yield break;
			}
			catch (System.Exception e)
			{
				Plugin.Log.LogError("bonus banner: " + e);
				yield break;
			}
			yield return inner.Current;
		}
	}

	private static IEnumerator Show(WinScreen screen, int coins)
	{
		Traverse t = Traverse.Create(screen);
		GameObject prompt = t.Field("continuePrompt").GetValue<GameObject>();
		WinScreenTicker last = t.Field("difficultyTicker").GetValue<WinScreenTicker>();
		WinScreenTicker above = t.Field("superMeterTicker").GetValue<WinScreenTicker>();
		LocalizationHelper label = t.Field("spiritStockLabelLocalizationHelper").GetValue<LocalizationHelper>();
		// Uses the TextMeshPro component when one is set, and otherwise the UI Text component.
		Component text = label.textMeshProComponent != null ? (Component)label.textMeshProComponent : label.textComponent;

		while (!prompt.activeSelf) yield return null;

		// Passing true keeps the clone's world position when it is parented.
		GameObject go = Object.Instantiate(text.gameObject, text.transform.parent, true);
		// The copied LocalizationHelper components are removed; the text is set directly below.
		foreach (LocalizationHelper lh in go.GetComponents<LocalizationHelper>())
			Object.Destroy(lh);
		// The banner is shifted from the Stock label by 5.3 times the offset between the super
		// meter ticker and the difficulty ticker; if they are 40 units apart, it moves 212 units
		// that way.
		go.transform.position = text.transform.position + (last.transform.position - above.transform.position) * 5.3f;
		string shown = Texts.Spanish
			? "+" + coins + (coins == 1 ? " MONEDA DEL ARSENAL" : " MONEDAS DEL ARSENAL")
			: "+" + coins + (coins == 1 ? " ARSENAL COIN" : " ARSENAL COINS");
		TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
		// Overflow instead of wrapping keeps the longer text on one line.
		if (tmp != null) { tmp.enableWordWrapping = false; tmp.overflowMode = TMPro.TextOverflowModes.Overflow; tmp.text = shown; }
		Text ui = go.GetComponent<Text>();
		if (ui != null) { ui.horizontalOverflow = HorizontalWrapMode.Overflow; ui.text = shown; }
		AudioManager.Play("level_coin_pickup");

		// The scale follows a half sine: 1 at the start, 1.35 at 0.125 s, and back toward 1 at
		// 0.25 s.
		for (float elapsed = 0f; elapsed < 0.25f; elapsed += Time.deltaTime)
		{
			go.transform.localScale = Vector3.one * (1f + 0.35f * Mathf.Sin(elapsed / 0.25f * Mathf.PI));
			yield return null;
		}
		// The last frame can stop short of 0.25 s, so the scale is set to exactly 1 afterwards.
		go.transform.localScale = Vector3.one;
	}
}

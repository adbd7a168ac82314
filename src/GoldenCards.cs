/*
 * Keeps parry meter that would overflow a full super bar as up to three timed golden cards, and
 * spends them on an EX or a super. GoldenParryPatch measures the overflow before a parry is
 * credited and hands it to GoldenCards.Add. GoldenExPatch consumes a card in place of the bar, and
 * GoldenSuperPatch turns whatever cards remain into meter after a super, either at once or held in
 * `pending` until the bar is empty. GoldenCards.Update fades only the newest card, and GoldenHud
 * draws `left` as extra cards beside the player's own.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CupheadArsenal
{
    /// <summary>
    /// Parry meter that would spill over a full bar is kept as golden cards. Each one
    /// fades over its life, and the newest one is spent first.
    /// </summary>
    public class GoldenCards : MonoBehaviour
    {
        public const float Life = 8f;
        public const int Max = 3;
        /// <summary>
        /// Seconds remaining on each card, oldest first; a full card starts at Life, and the newest
        /// card is always the last entry.
        /// </summary>
        public readonly List<float> left = new List<float>();
        PlayerStatsManager stats;
        /// <summary>
        /// Meter owed back after a super; Update pays it out once the super has ended and the bar
        /// reads zero.
        /// </summary>
        float pending;

        public static GoldenCards Of(PlayerStatsManager s)
        {
            // Reuses the component already on the stats object, so every caller shares one card
            // list per player.
            return s.GetComponent<GoldenCards>() ?? s.gameObject.AddComponent<GoldenCards>();
        }

        void Awake()
        {
            stats = GetComponent<PlayerStatsManager>();
        }

        /// <summary>
        /// Splits the overflow into whole cards worth Life seconds each, plus a final partial card
        /// worth proportionally less. Example: Add(1.4) on an empty list stores 8 and then 3.2
        /// seconds. Anything past Max cards is dropped, and the 0.001 floor stops float leftovers
        /// from creating near-empty cards.
        /// </summary>
        public void Add(float cards)
        {
            while (cards > 0.001f && left.Count < Max)
            {
                float part = Mathf.Min(1f, cards);
                left.Add(Life * part);
                cards -= part;
            }
            if (Plugin.TestCommands)
                Plugin.Log.LogInfo("[test] golden cards " + left.Count);
        }

        /// <summary>
        /// Converts each card's remaining share of Life into meter at the full price of one EX.
        /// With an ExCost of 10, cards holding 8 s and 4 s yield 10 + 5 = 15 meter. All cards are
        /// removed in the process.
        /// </summary>
        public float TakeForSuper()
        {
            float meter = 0f;
            foreach (float c in left)
                meter += stats.ExCost * c / Life;
            left.Clear();
            return meter;
        }

        void Update()
        {
            if (stats == null) return;
            // On death, both the cards and any deferred meter are forfeited.
            if (stats.Health <= 0)
            {
                left.Clear();
                pending = 0f;
                return;
            }
            // meter held back during a super is handed over once the bar has been spent
            if (pending > 0f && stats.State != PlayerStatsManager.PlayerState.Super && stats.SuperMeter <= 0f)
            {
                Meter.Add(stats, pending);
                pending = 0f;
            }
            // Cards are frozen during a super; otherwise only the newest card counts down, and the
            // older ones keep their time until it runs out.
            if (left.Count == 0 || stats.State == PlayerStatsManager.PlayerState.Super) return;
            int last = left.Count - 1;
            left[last] -= CupheadTime.Delta;
            if (left[last] <= 0f) left.RemoveAt(last);
        }

        public void ConvertLater(float meter)
        {
            pending += meter;
        }
    }

    static class Meter
    {
        static readonly MethodInfo setter = AccessTools.PropertySetter(typeof(PlayerStatsManager), "SuperMeter");
        static readonly MethodInfo changed = AccessTools.Method(typeof(PlayerStatsManager), "OnSuperChanged");

        /// <summary>
        /// Writes SuperMeter through its private setter, clamped at SuperMeterMax so extra meter is
        /// lost, then calls OnSuperChanged with true so listeners see the change.
        /// </summary>
        public static void Add(PlayerStatsManager s, float amount)
        {
            if (amount <= 0f) return;
            setter.Invoke(s, new object[] { Mathf.Min(s.SuperMeterMax, s.SuperMeter + amount) });
            changed.Invoke(s, new object[] { true });
        }
    }

    [HarmonyPatch(typeof(PlayerStatsManager), "SuperChangedFromParry")]
    static class GoldenParryPatch
    {
        static void Prefix(PlayerStatsManager __instance, float multiplier)
        {
            if (!__instance.CanGainSuperMeter) return;
            // Runs before the parry is credited and reckons the gain as 10 × multiplier. Example:
            // meter 45, max 50, multiplier 1 gives over = 5; with an ExCost of 10, that becomes
            // half a card with 4 s on it.
            float over = __instance.SuperMeter + 10f * multiplier - __instance.SuperMeterMax;
            if (over > 0.01f)
                GoldenCards.Of(__instance).Add(over / __instance.ExCost);
        }
    }

    [HarmonyPatch(typeof(PlayerStatsManager), "OnEx")]
    static class GoldenExPatch
    {
        const Charm SpendCharm = (Charm)1569242756;

        /// <summary>
        /// Returning false skips the original OnEx, so the bar is left untouched. A player whose
        /// loadout charm is SpendCharm, or who holds no cards, goes through the normal OnEx.
        /// </summary>
        static bool Prefix(PlayerStatsManager __instance)
        {
            if (__instance.Loadout.charm == SpendCharm) return true;
            var golden = __instance.GetComponent<GoldenCards>();
            if (golden == null || golden.left.Count == 0) return true;
            // an EX spends the newest golden card instead of the bar
            golden.left.RemoveAt(golden.left.Count - 1);
            return false;
        }
    }

    [HarmonyPatch(typeof(PlayerStatsManager), "OnSuper")]
    static class GoldenSuperPatch
    {
        const Super HeldSuper = (Super)1495012282;

        static void Postfix(PlayerStatsManager __instance)
        {
            var golden = __instance.GetComponent<GoldenCards>();
            if (golden == null || golden.left.Count == 0) return;
            float meter = golden.TakeForSuper();
            // With HeldSuper equipped in a normal level, the meter is deferred rather than added
            // on top of the super still in progress.
            if (__instance.Loadout.super == HeldSuper && Level.Current != null
                && Level.Current.playerMode == PlayerMode.Level)
            {
                golden.ConvertLater(meter);
                return;
            }
            Meter.Add(__instance, meter);
        }
    }

    [HarmonyPatch(typeof(LevelHUDPlayerSuper), "Init")]
    static class GoldenHudPatch
    {
        static void Postfix(LevelHUDPlayerSuper __instance)
        {
            // A failure here is logged rather than allowed to escape the HUD's Init postfix.
            try
            {
                __instance.gameObject.AddComponent<GoldenHud>().Setup(__instance);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("golden HUD: " + e);
            }
        }
    }

    /// <summary>Shows the golden cards as extra super cards next to the player's own.</summary>
    public class GoldenHud : MonoBehaviour
    {
        readonly LevelHUDPlayerSuperCard[] cards = new LevelHUDPlayerSuperCard[GoldenCards.Max];
        readonly Image[] images = new Image[GoldenCards.Max];
        AbstractPlayerController player;

        /// <summary>
        /// Clones the player's last super card Max times, each 18 units further right. The animator
        /// is switched off so LateUpdate can set the fill and sprite by hand. Private members of
        /// the HUD and card are read through Traverse, and every clone starts hidden.
        /// </summary>
        public void Setup(LevelHUDPlayerSuper hud)
        {
            player = Traverse.Create(hud).Property("_player").GetValue<AbstractPlayerController>();
            var own = Traverse.Create(hud).Field("cards").GetValue<LevelHUDPlayerSuperCard[]>();
            LevelHUDPlayerSuperCard last = own[own.Length - 1];
            for (int i = 0; i < cards.Length; i++)
            {
                LevelHUDPlayerSuperCard c = Instantiate(last);
                c.name = "GoldenCard" + i;
                c.rectTransform.SetParent(last.rectTransform.parent, false);
                c.rectTransform.localPosition = last.transform.localPosition + new Vector3(18f * (i + 1), 0f, 0f);
                c.Init(player.id, player.stats.ExCost);
                c.animator.enabled = false;
                images[i] = Traverse.Create(c).Field("image").GetValue<Image>();
                cards[i] = c;
                c.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// HUD card i mirrors left[i], so card 0 shows the oldest entry. Its fill is ExCost × time
        /// / Life; a card at 4 of 8 seconds shows half a card.
        /// </summary>
        void LateUpdate()
        {
            if (player == null || player.stats == null) return;
            var golden = player.stats.GetComponent<GoldenCards>();
            int count = golden != null ? golden.left.Count : 0;
            for (int i = 0; i < cards.Length; i++)
            {
                if (cards[i] == null) continue;
                bool held = i < count;
                float time = held ? golden.left[i] : 0f;
                if (held && !cards[i].gameObject.activeSelf) cards[i].gameObject.SetActive(true);
                if (!cards[i].gameObject.activeSelf) continue;
                cards[i].SetAmount(player.stats.ExCost * time / GoldenCards.Life);
                // a spent card drains out before it hides
                if (!held && (images[i] == null || images[i].fillAmount < 0.02f))
                {
                    cards[i].gameObject.SetActive(false);
                    continue;
                }
                if (images[i] != null)
                {
                    // Runs ten frames at 12 per second on unscaled time, with each card offset by
                    // 3 frames so they don't animate in step.
                    Sprite frame = Art.Frame("golden_card", (int)(Time.unscaledTime * 12f + i * 3) % 10);
                    if (frame != null) images[i].sprite = frame;
                    // blinks in its last two seconds
                    images[i].color = held && time < 2f && Mathf.Repeat(Time.unscaledTime * 6f, 1f) < 0.5f
                        ? new Color(1f, 1f, 1f, 0.35f) : Color.white;
                }
            }
        }
    }
}

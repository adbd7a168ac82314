using System;
using System.Collections;
using System.Runtime.Serialization;
using HarmonyLib;
using Rewired;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// The optional partner: a third player, driven by HelperBrain through an input
    /// object of our own, with her own loadout, HUD card and knockout.
    /// </summary>
    public static class Helper
    {
        /// <summary>Her player id, after the game's two.</summary>
        public const PlayerId Id = (PlayerId)2;

        /// <summary>Scale for the damage she deals.</summary>
        public const float DamageScale = 0.6f;

        public static LevelPlayerController Current;

        /// <summary>Her Rewired player, made without running its constructor; its fields
        /// are all unset.</summary>
        public static Rewired.Player Input;
        public static LevelHUDPlayer Card;
        public static PlayerData.PlayerLoadouts.PlayerLoadout Loadout = new PlayerData.PlayerLoadouts.PlayerLoadout();

        public static bool Alive =>
            Current != null && !Current.IsDead && Current.gameObject.activeInHierarchy;

        /// <summary>
        /// Creates her input object and widens the chalice flags to three players.
        /// </summary>
        public static void Init()
        {
            // The object is never constructed, so only members this mod intercepts may be used on
            // it; GetPlayerInput hands it out for her id.
            Input = (Rewired.Player)FormatterServices.GetUninitializedObject(typeof(Rewired.Player));

            // Room for a third player in the chalice flags.
            var was = PlayerManager.playerWasChalice;
            PlayerManager.playerWasChalice = new bool[3];
            // Keeps the existing flags for players one and two; a longer array is cut to three.
            Array.Copy(was, PlayerManager.playerWasChalice, Math.Min(was.Length, 3));
        }

        // ----- spawn / cleanup -----

        private static bool AnyHumanChalice()
        {
            foreach (var id in new[] { PlayerId.PlayerOne, PlayerId.PlayerTwo })
            {
                var hp = PlayerManager.GetPlayer(id);
                if (hp != null && hp.stats != null && hp.stats.isChalice) return true;
            }
            return false;
        }

        public static void Spawn(LevelPlayerController summoner)
        {
            // Only one partner at a time: a summon while she is alive makes no new one; otherwise
            // leftovers are removed first.
            if (Alive) return;
            Cleanup();

            // A fresh, random loadout for each spawn.
            Loadout = new PlayerData.PlayerLoadouts.PlayerLoadout
            {
                primaryWeapon = PartnerWeapons[UnityEngine.Random.Range(0, PartnerWeapons.Length)],
                secondaryWeapon = Weapon.None,
                super = PartnerSupers[UnityEngine.Random.Range(0, PartnerSupers.Length)],
                // The chalice charm only in co-op, and only while neither human is the chalice.
                charm = PlayerManager.Multiplayer && !AnyHumanChalice()
                    ? Charm.charm_chalice
                    : Charm.None,
            };

            var level = Level.Current;
            // Room for a third player in the level's chalice-charm block flags.
            bool[] padded = Traverse.Create(level).Property("BlockChaliceCharm").GetValue<bool[]>();
            // Grown only when it is null or shorter than three; an array already long enough is
            // left as it is.
            if (padded == null || padded.Length < 3)
            {
                bool[] p = new bool[3];
                if (padded != null) Array.Copy(padded, p, Math.Min(padded.Length, 3));
                Traverse.Create(level).Property("BlockChaliceCharm").SetValue(p);
            }

            // A little ahead of the summoner, kept inside the level.
            float facing = (int)summoner.motor.TrueLookDirection.x >= 0 ? 1 : -1;
            Vector2 pos = summoner.transform.position + new Vector3(facing * 130, 0, 0);
            // For a summoner at x 1000 facing right, she appears at 1130, then clamped 80 inside
            // both level edges.
            pos.x = Mathf.Clamp(pos.x, level.Left + 80, level.Right - 80);

            // Player two goes by another name while she is created.
            var ph = PlayerManager.GetPlayer(PlayerId.PlayerTwo);
            // The name is put back in finally, so an exception in Create can't leave player two
            // renamed.
            if (ph != null) ph.name = "P2 (summoning)";
            LevelPlayerController made;
            try
            {
                made = (LevelPlayerController)AbstractPlayerController.Create(Id, pos, PlayerMode.Level);
            }
            finally
            {
                if (ph != null) ph.name = PlayerId.PlayerTwo.ToString();
            }
            Current = made;

            // The brain is added before LevelJoin, so her input source is set up before the join
            // runs.
            made.gameObject.AddComponent<HelperBrain>().Init(made, summoner);

            made.LevelJoin(pos);

            AddCard(made);
            Plugin.Log.LogInfo($"partner summoned: {(Loadout.charm == Charm.charm_chalice ? "Ms. Chalice" : PlayerManager.player1IsMugman ? "Cuphead" : "Mugman")} with {Loadout.primaryWeapon}, super {Loadout.super}");
        }

        /// <summary>
        /// Her own HUD card, made from the game's template beside the other cards and
        /// set up as player two's.
        /// </summary>
        private static void AddCard(LevelPlayerController p)
        {
            var hud = LevelHUD.Current;
            if (hud == null) return;
            var template = Traverse.Create(hud).Field("levelHudTemplate").GetValue<LevelHUDPlayer>();
            var cuphead = Traverse.Create(hud).Field("cuphead").GetValue<LevelHUDPlayer>();
            if (template == null || cuphead == null) return;

            Card = UnityEngine.Object.Instantiate(template);
            Card.gameObject.SetActive(true);
            Card.transform.SetParent(cuphead.transform.parent, false);

            Card.Init(p, false);
            // Without this the card keeps the template's player-one setup.
            Traverse.Create(Card).Method("SetupPlayerTwo").GetValue();

            // In co-op, moved up out of the way of player two's card.
            if (PlayerManager.Multiplayer)
                ((RectTransform)Card.transform).anchoredPosition += new Vector2(0, HudStack);
        }

        public static void Cleanup()
        {
            if (Card != null) UnityEngine.Object.Destroy(Card.gameObject);
            Card = null;
            if (Current != null)
                UnityEngine.Object.Destroy(Current.gameObject);
            Current = null;
            // Stops any pad still mapped to her input from feeding it.
            InputPatches.Sources.Remove(Input);
            Forget();
        }

        /// <summary>Clear her entry in the manager's player dictionary.</summary>
        private static void Forget()
        {
            var players = Traverse.Create(typeof(PlayerManager))
                .Field("players").GetValue<System.Collections.Generic.Dictionary<int, AbstractPlayerController>>();
            if (players != null && players.ContainsKey((int)Id))
                players[(int)Id] = null;
        }

        /// <summary>
        /// Her knockout: the game's death burst, showing her character, then she is
        /// removed while the level goes on.
        /// </summary>
        public static void KnockedOut(LevelPlayerController p)
        {
            Plugin.Log.LogInfo("partner knocked out");
            try
            {
                var de = Traverse.Create(p).Field("deathEffect").GetValue<PlayerDeathEffect>();
                var pack = de != null
                    ? Traverse.Create(de).Field("explosionPrefab").GetValue<LevelPlayerDeathEffect>()
                    : null;
                if (pack != null)
                {
                    var fx = UnityEngine.Object.Instantiate(pack);
                    fx.Init(p.transform.position, Id, p.motor.Grounded);
                    var t = Traverse.Create(fx);
                    string hero = p.stats.isChalice ? "chalice"
                        : PlayerManager.player1IsMugman ? "cuphead" : "mugman";
                    // Shows only the renderer for her character and hides the other two.
                    foreach (var h in new[] { "cuphead", "mugman", "chalice" })
                    {
                        var r = t.Field(h).GetValue<SpriteRenderer>();
                        if (r != null) r.enabled = h == hero;
                    }
                }
            }
            catch (Exception ex) { Plugin.Log.LogError("partner burst: " + ex); }

            AudioManager.Play("player_die");
            // Hidden at once, so Alive is false right away; the object itself is destroyed shortly
            // after.
            p.gameObject.SetActive(false);
            // The card lingers 1.5 seconds before it goes; the reference is dropped now so Cleanup
            // won't destroy it twice.
            if (Card != null) UnityEngine.Object.Destroy(Card.gameObject, 1.5f);
            Card = null;
            Current = null;
            InputPatches.Sources.Remove(Input);
            Forget();
            UnityEngine.Object.Destroy(p.gameObject, 0.1f);
        }

        // ----- per-spawn identity -----

        private static readonly Super[] PartnerSupers =
        {
            (Super)1456815409,
            (Super)1495012282,
            (Super)1467617939,
            ArsenalIds.Quake,
            ArsenalIds.Storm,
        };

        private static readonly Weapon[] PartnerWeapons =
        {
            (Weapon)1456773641,
            (Weapon)1460621839,
        };

        /// <summary>How far her card is raised in co-op.</summary>
        private const float HudStack = 74f;
    }

    /// <summary>The summoning super: a short power-up pose, then the partner joins.</summary>
    public class SummonSuper : ModSuper
    {
        protected override IEnumerator Run()
        {
            AudioManager.Play("player_super_beam_start");
            BeginPose("Super_Power_Up", "Power_Up");
            yield return Wait(0.55f);
            AudioManager.Play("player_power_up");
            Unfreeze();
            Helper.Spawn(player);
            yield return Wait(0.25f);
            Release();
            Destroy(gameObject);
        }
    }

    /// <summary>Her input is our own object.</summary>
    [HarmonyPatch(typeof(PlayerManager), nameof(PlayerManager.GetPlayerInput))]
    internal static class HelperInputPatch
    {
        static bool Prefix(PlayerId id, ref Rewired.Player __result)
        {
            if (id != Helper.Id) return true;
            __result = Helper.Input;
            return false;
        }
    }

    /// <summary>Her loadout is the one picked at spawn.</summary>
    [HarmonyPatch(typeof(PlayerData.PlayerLoadouts), "GetPlayerLoadout")]
    internal static class HelperLoadoutPatch
    {
        static bool Prefix(PlayerId player, ref PlayerData.PlayerLoadouts.PlayerLoadout __result)
        {
            if (player != Helper.Id) return true;
            __result = Helper.Loadout;
            return false;
        }
    }

    [HarmonyPatch(typeof(PlayerManager), nameof(PlayerManager.Count), MethodType.Getter)]
    internal static class HelperCountPatch
    {
        static void Postfix(ref int __result)
        {
            // She doesn't count as a player.
            if (Helper.Alive && PlayerManager.DoesPlayerExist(Helper.Id))
                __result -= 1;
        }
    }

    // ---------------------------------------------------------------- hurt / death

    /// <summary>When the game clears its players, forget her too.</summary>
    [HarmonyPatch(typeof(PlayerManager), nameof(PlayerManager.ClearPlayers))]
    internal static class HelperClearPatch
    {
        static void Postfix()
        {
            Traverse.Create(typeof(PlayerManager)).Field("players")
                .GetValue<System.Collections.Generic.Dictionary<int, AbstractPlayerController>>()
                ?.Remove((int)Helper.Id);
            Helper.Current = null;
            Helper.Card = null;
            InputPatches.Sources.Remove(Helper.Input);
        }
    }

    /// <summary>A revive brings her back at full health.</summary>
    [HarmonyPatch(typeof(PlayerStatsManager), "OnPreRevive")]
    internal static class HelperFullHealthPatch
    {
        static void Postfix(PlayerStatsManager __instance)
        {
            if (__instance.basePlayer != null && __instance.basePlayer.id == Helper.Id)
                Traverse.Create(__instance).Property("Health").SetValue(__instance.HealthMax);
        }
    }

    /// <summary>Her death is her own knockout.</summary>
    [HarmonyPatch(typeof(LevelPlayerController), "OnDeath")]
    internal static class HelperDeathPatch
    {
        static bool Prefix(LevelPlayerController __instance)
        {
            if (__instance.id != Helper.Id) return true;
            // Returning false skips the game's own death handling for her.
            Helper.KnockedOut(__instance);
            return false;
        }
    }

    /// <summary>Her death never counts against the level.</summary>
    [HarmonyPatch(typeof(Level), "OnPlayerDeath", new Type[] { typeof(PlayerStatsManager.DeathEvent) })]
    internal static class HelperNoLosePatch
    {
        static bool Prefix(PlayerStatsManager.DeathEvent e)
            => e.playerId != Helper.Id;
    }

    /// <summary>Her super picture shows the character player one isn't.</summary>
    [HarmonyPatch(typeof(AbstractPlayerSuper), "Create")]
    internal static class HelperSuperPicturePatch
    {
        static void Postfix(LevelPlayerController player, AbstractPlayerSuper __result)
        {
            if (player == null || player.id != Helper.Id || __result == null) return;
            var t = Traverse.Create(__result);
            if (t.Field("isChaliceSuper").GetValue<bool>()) return;
            var cuphead = t.Field("cuphead").GetValue<SpriteRenderer>();
            var mugman = t.Field("mugman").GetValue<SpriteRenderer>();
            // Shows whichever of the two characters player one is not.
            bool showCuphead = PlayerManager.player1IsMugman;
            if (cuphead != null) cuphead.gameObject.SetActive(showCuphead);
            if (mugman != null) mugman.gameObject.SetActive(!showCuphead);
            t.Field("spriteRenderer").SetValue(showCuphead ? cuphead : mugman);
        }
    }

    /// <summary>Her join effect uses a human player's picture.</summary>
    [HarmonyPatch(typeof(PlayerJoinEffect), "Create")]
    internal static class HelperJoinPicturePatch
    {
        static void Prefix(ref PlayerId playerId)
        {
            if (playerId == Helper.Id)
                playerId = PlayerManager.player1IsMugman ? PlayerId.PlayerOne : PlayerId.PlayerTwo;
        }
    }
}

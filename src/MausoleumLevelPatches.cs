/*
 * Harmony patches that replay a mausoleum for a mod super. ModMausoleums.Pending is copied into
 * Playing before the level's Awake, and every later patch reads Playing, with int.MaxValue meaning
 * no mod run. During such a run the patches set noChalice and the chosen super, force Hard mode,
 * and quicken the ghosts' property values. They also block one dialogue float write. A separate
 * Map.Start patch redraws players who stand at a hidden spot on the layer furthest back.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    [HarmonyPatch(typeof(MausoleumLevel), "Awake")]
    static class MausoleumLevelAwakePatch
    {
        const Super None = (Super)int.MaxValue;

        static void Prefix()
        {
            // Runs before Awake so that Awake's own code, and every patch after it, already sees
            // the mod run.
            ModMausoleums.Playing = ModMausoleums.Pending;
        }

        static void Postfix(MausoleumLevel __instance)
        {
            Super playing = ModMausoleums.Playing;
            if (playing == None) return;
            var t = Traverse.Create(__instance);
            bool was = t.Field("noChalice").GetValue<bool>();
            // Once the super is unlocked, the level treats it like the no-chalice case: the help
            // sign is hidden and the urn is given NoGlow. UI changes are made only when this
            // actually flips the field.
            bool now = PlayerData.Data.IsUnlocked(PlayerId.Any, playing);
            t.Field("noChalice").SetValue(now);
            if (now == was) return;
            Animator sign = t.Field("helpSignAnimator").GetValue<Animator>();
            Animator urn = t.Field("currentUrnAnimator").GetValue<Animator>();
            if (sign != null) sign.gameObject.SetActive(!now);
            if (urn != null)
            {
                if (now) urn.SetTrigger("NoGlow");
                else urn.ResetTrigger("NoGlow");
            }
        }
    }

    [HarmonyPatch(typeof(MausoleumLevel), "Start")]
    static class MausoleumLevelStartPatch
    {
        const Super None = (Super)int.MaxValue;

        /// <summary>
        /// Overwrites the level's super after Start with the mod super.
        /// </summary>
        static void Postfix(MausoleumLevel __instance)
        {
            if (ModMausoleums.Playing != None)
                Traverse.Create(__instance).Field("super").SetValue(ModMausoleums.Playing);
        }
    }

    [HarmonyPatch(typeof(MausoleumLevel), "PartialInit")]
    static class MausoleumDifficultyPatch
    {
        const Super None = (Super)int.MaxValue;
        const float Faster = 1.15f;
        const float Sooner = 0.88f;

        static void Prefix(MausoleumLevel __instance)
        {
            // Forces Hard mode before PartialInit reads the mode to build its properties.
            if (ModMausoleums.Playing != None)
                Traverse.Create(__instance).Property("mode").SetValue(Level.Mode.Hard);
        }

        /// <summary>
        /// Walks every state's property groups by reflection. Float fields whose names contain
        /// "speed" are multiplied by 1.15, and other floats whose names contain "delay" by 0.88. A
        /// delaystring field is a comma list whose entries are each scaled, so "1,2.5" becomes
        /// "0.88,2.2". Parsing and formatting use the invariant culture so that the decimal point
        /// is unaffected by the system locale.
        /// </summary>
        static void Postfix(MausoleumLevel __instance)
        {
            if (ModMausoleums.Playing == None) return;
            object props = Traverse.Create(__instance).Field("properties").GetValue();
            System.Array states = Traverse.Create(props).Field("states").GetValue<System.Array>();
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            foreach (object state in states)
            {
                foreach (FieldInfo group in state.GetType().GetFields())
                {
                    object value = group.GetValue(state);
                    if (!(value is AbstractLevelPropertyGroup)) continue;
                    foreach (FieldInfo f in value.GetType().GetFields())
                    {
                        string name = f.Name.ToLowerInvariant();
                        if (f.FieldType == typeof(float) && name.Contains("speed"))
                            f.SetValue(value, (float)f.GetValue(value) * Faster);
                        else if (f.FieldType == typeof(float) && name.Contains("delay"))
                            f.SetValue(value, (float)f.GetValue(value) * Sooner);
                        else if (f.FieldType == typeof(string[]) && name == "delaystring")
                        {
                            var lists = (string[])f.GetValue(value);
                            for (int i = 0; i < lists.Length; i++)
                            {
                                lists[i] = string.Join(",", System.Array.ConvertAll(
                                    lists[i].Split(','),
                                    v => (float.Parse(v, inv) * Sooner).ToString("0.###", inv)));
                            }
                        }
                    }
                }
            }
            Plugin.Log.LogInfo("mod mausoleum: third mausoleum's ghosts, a little harder");
        }
    }

    [HarmonyPatch(typeof(Dialoguer), "SetGlobalFloat")]
    static class MausoleumDialogueCountPatch
    {
        const Super None = (Super)int.MaxValue;

        static bool Prefix(int floatId)
        {
            // Returning false skips the write of float 14, and only during a mod run inside a
            // MausoleumLevel.
            return floatId != 14 || ModMausoleums.Playing == None || !(Level.Current is MausoleumLevel);
        }
    }

    [HarmonyPatch(typeof(Map), "Start")]
    static class MausoleumSecretReturnPatch
    {
        /// <summary>
        /// Distance in map units from the spot's interaction point within which a player is
        /// redrawn.
        /// </summary>
        const float SecretReach = 1.6f;

        static void Postfix(Map __instance)
        {
            if (__instance.players == null) return;
            foreach (ModMausoleums.Spot spot in ModMausoleums.Spots)
            {
                if (!spot.hidden || spot.map != PlayerData.Data.CurrentMap) continue;
                int? behind = null;
                // Finds the lowest sortingOrder among all map layer changers; if there are none,
                // the spot is skipped.
                foreach (MapLayerChanger backdrop in Object.FindObjectsOfType<MapLayerChanger>())
                {
                    int o = Traverse.Create(backdrop).Field("sortingOrder").GetValue<int>();
                    if (behind == null || o < behind) behind = o;
                }
                if (behind == null) continue;

                foreach (MapPlayerController p in __instance.players)
                {
                    if (p == null) continue;
                    if (Vector2.Distance(p.transform.position,
                        spot.root + spot.interact) >= SecretReach) continue;
                    // Includes inactive children, so sprites switched on later are drawn at the
                    // back as well.
                    foreach (SpriteRenderer sr in p.GetComponentsInChildren<SpriteRenderer>(true))
                        sr.sortingOrder = behind.Value;
                }
            }
        }
    }
}

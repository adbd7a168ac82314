using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using HarmonyLib;

namespace CupheadArsenal
{
    /// <summary>
    /// The mod's half of the save data. The save means something to the game only with no mod
    /// content in it: every id past the vanilla range is a mod id, and a save whose reserve is
    /// full refuses a reward the game would hand out gladly. So everything the player owns over
    /// the vanilla pools is pulled out of the save around the write, and the mod content the
    /// gear holds in its place is noted down, with the current loadout, beside it, and put back
    /// on the way up. On the disk the file reads as it did before this mod existed.
    /// </summary>
    public static class SaveSidecar
    {
        /// <summary>
        /// int.MaxValue stands for an empty loadout slot; no vanilla or mod id uses it, so Strip
        /// and Restore can tell "nothing equipped" from a real item.
        /// </summary>
        private const Weapon NoWeapon = (Weapon)int.MaxValue;
        private const Charm NoCharm = (Charm)int.MaxValue;
        private const Super NoSuper = (Super)int.MaxValue;

        /// <summary>
        /// Test builds keep their side files in a separate folder, so they never overwrite or read
        /// the player's real ones.
        /// </summary>
        private static string Dir => Plugin.TestCommands
            ? Path.Combine(Paths.ConfigPath, "CupheadArsenal", "lab")
            : Path.Combine(Paths.ConfigPath, "CupheadArsenal");
        /// <summary>
        /// One side file per save slot index, e.g. slot 2 maps to slot_2.json in the folder above.
        /// </summary>
        private static string FileFor(int slot) => Path.Combine(Dir, "slot_" + slot + ".json");

        private static PlayerData[] SaveFiles
        {
            // The slot array is private to the game, so it is read by reflection; it can be null
            // before the saves are loaded.
            get { return Traverse.Create(typeof(PlayerData)).Field("_saveFiles").GetValue<PlayerData[]>(); }
        }

        private static PlayerData.PlayerInventories Inventories(PlayerData d)
        {
            return Traverse.Create(d).Field("inventories").GetValue<PlayerData.PlayerInventories>();
        }

        /// <summary>Take the mod content out of <paramref name="d"/>, hand back what was taken.</summary>
        public static SidecarData Strip(PlayerData d)
        {
            // Both players are stripped even in single player, so the side file always has the
            // same two-player shape.
            SidecarData data = new SidecarData();
            PlayerData.PlayerInventories inv = Inventories(d);
            StripPlayer(inv.playerOne, d.Loadouts.playerOne, data.playerOne);
            StripPlayer(inv.playerTwo, d.Loadouts.playerTwo, data.playerTwo);
            return data;
        }

        private static void StripPlayer(PlayerData.PlayerInventory inv, PlayerData.PlayerLoadouts.PlayerLoadout lo, SidecarPlayer part)
        {
            foreach (Weapon w in inv._weapons) if (Ids.IsMod(w)) part.weapons.Add((int)w);
            foreach (Charm c in inv._charms) if (Ids.IsMod(c)) part.charms.Add((int)c);
            foreach (Super s in inv._supers) if (Ids.IsMod(s)) part.supers.Add((int)s);
            // The ids are copied before RemoveAll runs; removing first would leave nothing to
            // record.
            inv._weapons.RemoveAll(Ids.IsMod);
            inv._charms.RemoveAll(Ids.IsMod);
            inv._supers.RemoveAll(Ids.IsMod);

            // only a loadout holding mod content is recorded, and only those two weapons go
            // back: the public setter logs a cheat detection whenever a slot that is not
            // cleared is written to, so writing the vanilla weapons back unconditionally would
            // log one per player per save for nothing
            if (Ids.IsMod(lo.primaryWeapon) || Ids.IsMod(lo.secondaryWeapon))
            {
                part.weaponsSaved = true;
                part.primary = (int)lo.primaryWeapon;
                part.secondary = (int)lo.secondaryWeapon;
                // one mod weapon in a slot normally takes BOTH for itself -- write the two
                // back as they were, with the loadout in every other field
                List<Weapon> vanilla = new List<Weapon>();
                // Only a vanilla weapon that is really there is kept, so an empty slot is never
                // promoted into the primary.
                if (!Ids.IsMod(lo.primaryWeapon) && lo.primaryWeapon != NoWeapon)
                    vanilla.Add(lo.primaryWeapon);
                if (!Ids.IsMod(lo.secondaryWeapon) && lo.secondaryWeapon != NoWeapon)
                    vanilla.Add(lo.secondaryWeapon);
                // The primary cannot be left empty, so with no vanilla weapon left the Peashooter
                // fills it and the secondary stays empty.
                lo.primaryWeapon = vanilla.Count > 0 ? vanilla[0] : Weapon.level_weapon_peashot;
                lo.secondaryWeapon = vanilla.Count > 1 ? vanilla[1] : NoWeapon;
            }
            // charm and super are integers: the out-of-range value they used to carry is an
            // index waiting for an array that does not have it
            if (Ids.IsMod(lo.charm))
            {
                part.charm = (int)lo.charm;
                lo.charm = NoCharm;
            }
            if (Ids.IsMod(lo.super))
            {
                part.super = (int)lo.super;
                lo.super = NoSuper;
            }
        }

        /// <summary>Put the mod content back into a freshly loaded save, where the file allows it.</summary>
        public static void Restore(PlayerData d, SidecarData data)
        {
            // A missing side file reads as null and leaves the save exactly as loaded.
            if (d == null || data == null) return;
            PlayerData.PlayerInventories inv = Inventories(d);
            RestorePlayer(inv.playerOne, d.Loadouts.playerOne, data.playerOne);
            RestorePlayer(inv.playerTwo, d.Loadouts.playerTwo, data.playerTwo);
        }

        private static void RestorePlayer(PlayerData.PlayerInventory inv, PlayerData.PlayerLoadouts.PlayerLoadout lo, SidecarPlayer part)
        {
            // An older side file may lack a player entry; nothing is restored for that player.
            if (part == null) return;
            // an empty slot is NoWeapon itself, not a Weapon the enum lacks a name for
            bool Owned(int w) { return w == (int)NoWeapon || inv._weapons.Contains((Weapon)w); }
            // Adds are skipped for ids the inventory already holds, so restoring twice never
            // duplicates an item.
            foreach (int w in part.weapons) if (!inv._weapons.Contains((Weapon)w)) inv._weapons.Add((Weapon)w);
            foreach (int c in part.charms) if (!inv._charms.Contains((Charm)c)) inv._charms.Add((Charm)c);
            foreach (int s in part.supers) if (!inv._supers.Contains((Super)s)) inv._supers.Add((Super)s);
            // every id rides with its own inventory: a weapon, charm or super the save does
            // not own is left unequipped rather than pointed at a record that is not there
            if (part.weaponsSaved && Owned(part.primary) && part.primary != (int)NoWeapon && Owned(part.secondary))
            {
                lo.primaryWeapon = (Weapon)part.primary;
                lo.secondaryWeapon = (Weapon)part.secondary;
            }
            // Zero means Strip recorded no charm or super, so the loadout keeps what the save
            // loaded.
            if (part.charm != 0 && inv._charms.Contains((Charm)part.charm)) lo.charm = (Charm)part.charm;
            if (part.super != 0 && inv._supers.Contains((Super)part.super)) lo.super = (Super)part.super;
        }

        public static void WriteSide(int slot, SidecarData data)
        {
            try
            {
                Directory.CreateDirectory(Dir);
                // A failed write is logged and swallowed, so the game's own save still goes ahead.
                File.WriteAllText(FileFor(slot), MiniJson.Write(ToJson(data)));
            }
            catch (Exception e) { Plugin.Log.LogError("could not write the side save for slot " + slot + ": " + e.Message); }
        }

        public static SidecarData ReadSide(int slot)
        {
            try
            {
                string path = FileFor(slot);
                // A missing file gives null, which Restore treats as nothing to add; a broken file
                // is logged and also gives null.
                return File.Exists(path) ? FromJson((IDictionary<string, object>)MiniJson.Parse(File.ReadAllText(path))) : null;
            }
            catch (Exception e) { Plugin.Log.LogError("could not read the side save for slot " + slot + ": " + e.Message); return null; }
        }

        private static Dictionary<string, object> ToJson(SidecarData d)
        {
            Dictionary<string, object> P(SidecarPlayer p)
            {
                return new Dictionary<string, object>
                {
                    { "weapons", p.weapons }, { "charms", p.charms }, { "supers", p.supers },
                    { "weaponsSaved", p.weaponsSaved }, { "primary", p.primary },
                    { "secondary", p.secondary },
                    { "charm", p.charm }, { "super", p.super }
                };
            }
            return new Dictionary<string, object>
            {
                { "version", d.version }, { "playerOne", P(d.playerOne) }, { "playerTwo", P(d.playerTwo) }
            };
        }

        private static SidecarData FromJson(IDictionary<string, object> o)
        {
            SidecarPlayer P(IDictionary<string, object> p)
            {
                return p == null ? new SidecarPlayer() : new SidecarPlayer
                {
                    weapons = MiniJson.Ints(p, "weapons"), charms = MiniJson.Ints(p, "charms"), supers = MiniJson.Ints(p, "supers"),
                    weaponsSaved = MiniJson.Bool(p, "weaponsSaved", false), primary = MiniJson.Int(p, "primary", 0),
                    secondary = MiniJson.Int(p, "secondary", 0),
                    charm = MiniJson.Int(p, "charm", 0), super = MiniJson.Int(p, "super", 0)
                };
            }
            // Absent keys fall back to defaults, so a side file with fewer fields still loads.
            return new SidecarData { version = MiniJson.Int(o, "version", 1), playerOne = P(MiniJson.Obj(o, "playerOne")), playerTwo = P(MiniJson.Obj(o, "playerTwo")) };
        }

        /// <summary>
        /// Deleting a file that is not there is ignored, so clearing an empty slot is harmless.
        /// </summary>
        public static void DeleteSide(int slot) { try { File.Delete(FileFor(slot)); } catch { } }

        /// <summary>Put every save back together with its side file -- once, when both are here.</summary>
        public static void MergeAll()
        {
            PlayerData[] files = SaveFiles;
            if (files == null) return;
            // Slot i is paired with slot_i.json by index, the same numbering the writes use.
            for (int i = 0; i < files.Length; i++) Restore(files[i], ReadSide(i));
            Plugin.Log.LogInfo("side saves merged");
        }
    }

    // ---- the save, one slot at a time ------------------------------------------------------

    [HarmonyPatch(typeof(PlayerData), "Save")]
    static class SaveOnePatch
    {
        /// <summary>
        /// The stripped data is passed through __state, so the postfix puts back exactly what this
        /// save removed.
        /// </summary>
        static void Prefix(int fileIndex, out SidecarData __state)
        {
            __state = null;
            PlayerData[] files = Traverse.Create(typeof(PlayerData)).Field("_saveFiles").GetValue<PlayerData[]>();
            // An unused slot is skipped, and __state stays null so the postfix restores nothing.
            if (files != null && files[fileIndex] != null)
            {
                __state = SaveSidecar.Strip(files[fileIndex]);
                SaveSidecar.WriteSide(fileIndex, __state);
            }
        }
        static void Postfix(int fileIndex, SidecarData __state)
        {
            PlayerData[] files = Traverse.Create(typeof(PlayerData)).Field("_saveFiles").GetValue<PlayerData[]>();
            // Mod content goes back into memory right after the write, so play continues with
            // everything owned.
            if (__state != null && files != null) SaveSidecar.Restore(files[fileIndex], __state);
        }
    }

    [HarmonyPatch(typeof(PlayerData), "SaveAll")]
    static class SaveAllPatch
    {
        // Game.Update writes every slot once a second, whether anything changed or not. With no
        // plugin in the game this costs a file rewrite a second and nothing else; the side file
        // has to follow the save, so once it is here it is written the same way.
        // Before the side saves are merged, a blank side file could be what got written under a
        // live save, so the side files are written only once the merge is done
        static void Prefix(out SidecarData[] __state)
        {
            PlayerData[] files = Traverse.Create(typeof(PlayerData)).Field("_saveFiles").GetValue<PlayerData[]>();
            __state = null;
            if (files == null) return;
            __state = new SidecarData[files.Length];
            for (int i = 0; i < files.Length; i++)
                if (files[i] != null)
                {
                    __state[i] = SaveSidecar.Strip(files[i]);
                    // The strip always runs so the save on disk stays vanilla; only the side file
                    // write waits for the merge.
                    if (Plugin.SavesMerged) SaveSidecar.WriteSide(i, __state[i]);
                }
        }
        static void Postfix(SidecarData[] __state)
        {
            PlayerData[] files = Traverse.Create(typeof(PlayerData)).Field("_saveFiles").GetValue<PlayerData[]>();
            if (__state == null || files == null) return;
            // Both bounds are checked in case the slot array was replaced between prefix and
            // postfix.
            for (int i = 0; i < files.Length && i < __state.Length; i++) SaveSidecar.Restore(files[i], __state[i]);
        }
    }

    // the main menu pulls every save out of the cloud. Vanilla loads them in one sweep with a
    // single "done", but the sweep runs across coroutines: restoring on the first file while the
    // loop is still going re-inserts mod content that slot 2's incoming payload then replaces
    // wholesale, and Enumerable.Distinct keeps the first of each duplicate -- the mod content
    // survives in memory until the first save, then the file with it is gone. Restore once, at
    // the end of the load.
    [HarmonyPatch(typeof(PlayerData), "OnLoaded")]
    static class LoadedPatch
    {
        static void Postfix()
        {
            // The merge runs before the flag is set, so no SaveAll can write a side file over
            // content not yet restored.
            SaveSidecar.MergeAll();
            Plugin.SavesMerged = true;
        }
    }

    [HarmonyPatch(typeof(PlayerData), "ClearSlot")]
    static class ClearSlotPatch
    {
        /// <summary>
        /// A cleared slot loses its side file too, or a new game there would inherit the old mod
        /// items.
        /// </summary>
        static void Postfix(int slot) { SaveSidecar.DeleteSide(slot); }
    }
}

/*
 * Tests that mod items are kept out of the game's own save and written to a per-slot JSON side
 * file under the BepInEx config path, and that loading merges them back. The constructor and
 * Dispose both call Clean. Each test therefore starts and ends with no save or side file and with
 * Plugin.SavesMerged false. Saved reads one loadout field of slot 0 straight from the save's JSON,
 * so the tests can see what the vanilla file holds apart from what is in memory.
 */
using System;
using System.IO;
using System.Text.Json;
using BepInEx;
using CupheadArsenal;
using UnityEngine;
using Xunit;

public class SaveTests : IDisposable
{
    private static readonly Weapon W = Ids.Weapons[0];
    private static readonly Charm C = Ids.Charms[0];
    private static readonly Super S = Ids.Supers[0];

    public SaveTests() { Host.Start(); Clean(); }
    public void Dispose() { Clean(); }

    /// <summary>
    /// Side file path for a slot: config/CupheadArsenal/lab/slot_N.json.
    /// </summary>
    private static string Side(int slot) => Path.Combine(Paths.ConfigPath, "CupheadArsenal", "lab", "slot_" + slot + ".json");

    // No save or side file from another test, and the plug-in waiting for its first load.
    private static void Clean()
    {
        for (int i = 0; i < PlayerData.SlotCount; i++)
            foreach (string p in new[] { Side(i), PlayerData.SavePath(i) })
                if (File.Exists(p)) File.Delete(p);
        // Reset so the plug-in behaves as though it has not yet loaded the saves.
        Plugin.SavesMerged = false;
    }

    private static Weapon Saved(string player, string field)
    {
        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(PlayerData.SavePath(0)));
        // Reads loadouts.<player>.<field> as an int and casts it to Weapon.
        return (Weapon)doc.RootElement.GetProperty("loadouts").GetProperty(player).GetProperty(field).GetInt32();
    }

    [Fact]
    public void SaveKeepsModContentInTheSideFileAndTheLoadMergesItBack()
    {
        PlayerData d = PlayerData.Data;
        d.Gift(PlayerId.PlayerOne, W);
        d.Gift(PlayerId.PlayerOne, C);
        d.Gift(PlayerId.PlayerOne, S);
        var lo = d.Loadouts.playerOne;
        lo.primaryWeapon = W;
        lo.charm = C;
        lo.super = S;
        PlayerData.Save(0);

        // The test requires this digit run to be absent from the vanilla file, while each mod id
        // appears in the side file.
        Assert.DoesNotContain("1700000", File.ReadAllText(PlayerData.SavePath(0)));
        string side = File.ReadAllText(Side(0));
        foreach (int id in new[] { (int)W, (int)C, (int)S }) Assert.Contains(id.ToString(), side);
        // Saving does not strip the mod items from the data in memory.
        Assert.True(d.IsUnlocked(PlayerId.PlayerOne, W) && d.IsUnlocked(PlayerId.PlayerOne, C) && d.IsUnlocked(PlayerId.PlayerOne, S));
        Assert.Equal((W, C, S), (lo.primaryWeapon, lo.charm, lo.super));

        // A fresh start, then LoadSaves reads both files, so these asserts see only what was
        // written to disk.
        Host.Start();
        GameHost.LoadSaves();
        d = PlayerData.Data;
        lo = d.Loadouts.playerOne;
        Assert.True(d.IsUnlocked(PlayerId.PlayerOne, W) && d.IsUnlocked(PlayerId.PlayerOne, C) && d.IsUnlocked(PlayerId.PlayerOne, S));
        Assert.Equal((W, C, S), (lo.primaryWeapon, lo.charm, lo.super));
    }

    [Fact]
    public void SaveAllWritesSideFilesOnlyAfterTheMergeAndClearDeletesThem()
    {
        PlayerData.Data.Gift(PlayerId.PlayerOne, W);
        // Entering a level and running 1.1 s leads to a save; LoadSaves has not run yet, so the
        // vanilla file is written but no side file.
        Host.Level();
        Engine.RunSeconds(1.1f);
        Assert.DoesNotContain("1700000", File.ReadAllText(PlayerData.SavePath(0)));
        Assert.False(File.Exists(Side(0)));
        // The gift is still held in memory even though nothing went to disk.
        Assert.True(PlayerData.Data.IsUnlocked(PlayerId.PlayerOne, W));

        // After the merge, the same gift does reach the side file.
        GameHost.LoadSaves();
        PlayerData.Data.Gift(PlayerId.PlayerOne, W);
        Engine.RunSeconds(1.1f);
        Assert.Contains(((int)W).ToString(), File.ReadAllText(Side(0)));

        // Clearing the slot removes its side file as well.
        PlayerData.ClearSlot(0);
        Assert.False(File.Exists(Side(0)));
    }

    [Fact]
    public void AModWeaponInTheLoadoutWritesBackTheVanillaWeaponsItHad()
    {
        PlayerData d = PlayerData.Data;
        // Both players own W; only player one owns spread.
        foreach (PlayerId p in new[] { PlayerId.PlayerOne, PlayerId.PlayerTwo }) d.Gift(p, W);
        d.Gift(PlayerId.PlayerOne, Weapon.weapon_spread);
        // Player one's primary W and secondary spread are saved as primary spread and secondary
        // None. Player two has no vanilla weapon, so W is saved as peashot. On reload, both
        // loadouts come back as they were.
        d.Loadouts.playerOne.primaryWeapon = W;
        d.Loadouts.playerOne.secondaryWeapon = Weapon.weapon_spread;
        d.Loadouts.playerTwo.primaryWeapon = W;
        PlayerData.Save(0);
        Assert.Equal(Weapon.weapon_spread, Saved("playerOne", "primaryWeapon"));
        Assert.Equal(Weapon.None, Saved("playerOne", "secondaryWeapon"));
        Assert.Equal(Weapon.level_weapon_peashot, Saved("playerTwo", "primaryWeapon"));

        Host.Start();
        GameHost.LoadSaves();
        var lo = PlayerData.Data.Loadouts;
        Assert.Equal((W, Weapon.weapon_spread), (lo.playerOne.primaryWeapon, lo.playerOne.secondaryWeapon));
        Assert.Equal((W, Weapon.None), (lo.playerTwo.primaryWeapon, lo.playerTwo.secondaryWeapon));
    }

    [Fact]
    public void LoadLeavesUnownedItemsUnequippedAndIgnoresABrokenSideFile()
    {
        // Clean may have left the lab folder missing.
        Directory.CreateDirectory(Path.GetDirectoryName(Side(0)));
        // Ids that were never gifted, plus an int.MaxValue secondary that matches no weapon.
        File.WriteAllText(Side(0), "{\"playerOne\":{\"weaponsSaved\":true,\"primary\":" + (int)W + ",\"secondary\":" + int.MaxValue
            + ",\"charm\":" + (int)C + ",\"super\":" + (int)S + "}}");
        File.WriteAllText(Side(1), "{broken");
        GameHost.LoadSaves();
        var lo = PlayerData.Data.Loadouts.playerOne;
        // Items the player does not own stay off: the primary falls back to peashot, and the charm
        // and super fall back to None.
        Assert.Equal((Weapon.level_weapon_peashot, Charm.None, Super.None), (lo.primaryWeapon, lo.charm, lo.super));
        // The broken slot 1 file is logged, not thrown, and the merge still completes.
        Assert.Contains(Host.Log, l => l.Contains("could not read the side save for slot 1"));
        Assert.True(Plugin.SavesMerged);
    }
}

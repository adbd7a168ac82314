/*
 * Checks what the mod adds to the equip card's icon grids, the level HUD's weapon icon and
 * localized names. GameHost opens a card for a slot; the tests read the icon paths of its grid,
 * move the selection and read the log, and compare mod items with stock ones. The static caches of
 * EquipLists and Texts are cleared through Harmony's Traverse so each check builds them again.
 */
using System.Linq;
using CupheadArsenal;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Slot = MapEquipUICard.Slot;

public class EquipTests
{
    /// <summary>
    /// The icon paths of the grid in its order, stock items first.
    /// </summary>
    private static string[] Paths(MapEquipUICardBackSelect back) =>
        back.GetComponentsInChildren<MapEquipUICardBackSelectIcon>().Select(i => i.iconPath).ToArray();

    [Fact]
    public void EquipMenuHoldsEveryItemWithTheModsLastAndWalksItsRows()
    {
        // Run with the DLC owned and not owned, as the stock item counts differ.
        foreach (bool dlc in new[] { true, false })
        {
            // EquipLists reads the DLC once per process; its lists are emptied as a new process finds them.
            Traverse.Create(typeof(EquipLists)).Field("weapons").SetValue(null);
            Traverse.Create(typeof(EquipLists)).Field("charms").SetValue(null);
            Host.Start();
            GameHost.SetDlcOwned(dlc);
            // Each slot with its number of stock icons, the length of its first row and the mod
            // icons expected after the stock ones.
            foreach (var (slot, stock, firstRow, mods) in new[] {
                (Slot.SHOT_A, dlc ? 9 : 6, dlc ? 5 : 4, "boomerang flame ink cork orb"),
                (Slot.CHARM, dlc ? 9 : 6, dlc ? 5 : 4, "vampire berserker altex horseshoe devil"),
                (Slot.SUPER, 3, 3, "quake storm summon") })
            {
                var back = GameHost.OpenEquipCard(slot);
                string[] paths = Paths(back);
                Assert.All(paths.Take(stock), p => Assert.StartsWith("Icons/equip_icon_", p));
                Assert.Equal(mods.Split(' ').Select(m => "Icons/arsenal_" + m), paths.Skip(stock));
                // Exactly one enabled back image, named Icons_Back, sits behind the grid.
                Assert.Single(back.GetComponentsInChildren<Image>(), i => i.enabled && i.name == "Icons_Back");

                // Moves the selection by one step and returns the new index.
                int Move(int x, int y) { back.ChangeSelection(new Trilean2(x, y)); return back.Index; }
                Assert.Equal(0, back.Index);
                // Moving down from index 0 lands on the first icon of the second row, so with the
                // DLC 0 goes to 5, without it to 4, and for supers to 3.
                Assert.Equal(firstRow, Move(0, -1));
                // The move is logged with the start and end index.
                Assert.Contains(Host.Log, l => l.Contains("[equip] move (0,-1) 0@") && l.Contains($"-> {firstRow}  up - down {firstRow}@"));
                Assert.Equal(0, Move(0, 1));
                Assert.Equal(0, Move(-1, 0)); // the grid's edge
            }
            // Three grids built once for the card: the texts moved down once.
            Assert.Equal(-136f, ((RectTransform)GameHost.OpenEquipCard(Slot.CHARM).titleText.transform).anchoredPosition.y);
        }
        // With the chalice charm on, the super grid shows the chalice supers yet keeps three stock
        // icons, so summon, the third mod super, is still at index 5.
        PlayerData.Data.Loadouts.GetPlayerLoadout(PlayerId.PlayerOne).charm = Charm.charm_chalice;
        string[] chalice = Paths(GameHost.OpenEquipCard(Slot.SUPER));
        Assert.Equal("Icons/equip_icon_super_chalice_1", chalice[0]);
        Assert.Equal("Icons/arsenal_summon", chalice[5]);

        Plugin.TestCommands = false;
        int logged = Host.Log.Count;
        GameHost.OpenEquipCard(Slot.SHOT_A).ChangeSelection(new Trilean2(0, -1));
        Plugin.TestCommands = true;
        // Grid moves are logged only while test commands are on.
        Assert.Equal(logged, Host.Log.Count);
    }

    [Fact]
    public void ModWeaponIconCardSpriteAndHudAgainstStock()
    {
        Host.Start();
        var icons = GameHost.OpenEquipCard(Slot.SHOT_A).GetComponentsInChildren<MapEquipUICardBackSelectIcon>();
        var mod = icons.Single(i => i.iconPath == "Icons/arsenal_boomerang");
        var stock = icons.Single(i => i.iconPath == "Icons/equip_icon_weapon_peashot");
        // A mod icon takes its frames from the mod's art; a stock one takes frames 1 to 3 from the
        // game's atlas.
        Assert.Equal(Art.Get("icon_boomerang").frames, mod.icons);
        Assert.Equal(new[] { 1, 2, 3 }.Select(f => MetaArt.AtlasSprite("equip_icon_weapon_peashot_" + f)), stock.icons);

        PlayerData.Data.Loadouts.GetPlayerLoadout(PlayerId.PlayerOne).secondaryWeapon = Weapon.weapon_spread;
        // This Weapon value is the mod boomerang, whose HUD icon is the icon_boomerang sheet.
        Host.Level((Weapon)1700000001);
        var hud = Object.FindObjectsOfType<LevelHUDWeapon>().Single();
        // The stock animator is turned off while a SpriteAnim plays the mod icon.
        Assert.False(hud.animator.enabled);
        Assert.Equal("icon_boomerang", hud.GetComponent<SpriteAnim>().sheet.name);
        Assert.Contains(hud.GetComponent<Image>().sprite, Art.Get("icon_boomerang").frames);
        // The switch to the stock secondary removes the SpriteAnim; the switch back adds one again.
        Host.Hold(PadAction.Switch, 0.02f);
        Assert.Equal((Weapon.weapon_spread, true), (hud.Icon, hud.animator.enabled));
        Assert.Empty(hud.GetComponents<SpriteAnim>());
        Host.Hold(PadAction.Switch, 0.02f);
        Assert.Equal("icon_boomerang", hud.GetComponents<SpriteAnim>().Single().sheet.name);

        // A level with a stock weapon first gets the stock HUD: animator on, no SpriteAnim.
        Host.Level(Weapon.level_weapon_peashot);
        hud = Object.FindObjectsOfType<LevelHUDWeapon>().Single();
        Assert.True(hud.animator.enabled);
        Assert.Null(hud.GetComponent<SpriteAnim>());
        Assert.Equal(Weapon.level_weapon_peashot, hud.Icon);
    }

    [Fact]
    public void ModNamesInEnglishAndSpanishLaidOutLikeTheirTemplate()
    {
        Host.Start();
        // Cached names are dropped so the language change below is read again.
        Traverse.Create(typeof(Texts)).Field("cache").GetValue<System.Collections.IDictionary>().Clear();
        PlayerData.Data.Loadouts.GetPlayerLoadout(PlayerId.PlayerOne).primaryWeapon = (Weapon)1700000001;
        var back = GameHost.OpenEquipCard(Slot.SHOT_A);
        Assert.Equal(("Boomerang", "EX: Whirlwind Rang"), (back.titleText.text, back.exText.text));
        Localization.language = Localization.Languages.SpanishSpain;
        back = GameHost.OpenEquipCard(Slot.SHOT_A);
        Assert.Equal(("Bumerán", "EX: Bumerán Remolino"), (back.titleText.text, back.exText.text));
        Assert.Equal("Mausoleo IV", Localization.Translate(ModMausoleums.TitleKey((Super)1700000201)).text);
        // The mod name uses the same font set as the stock peashot's name.
        Assert.Same(Localization.Find("level_weapon_peashot_name").translation.fonts, Localization.Find("1700000001_name").translation.fonts);
        Localization.language = Localization.Languages.French;
        // French has no mod text, so the English name is shown.
        Assert.Equal("Boomerang", GameHost.OpenEquipCard(Slot.SHOT_A).titleText.text);
    }
}

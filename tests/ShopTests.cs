/*
 * Tests the shop's mod items and the coins paid for a win. OpenShop opens the shop scene, steps
 * once and returns its ShopScenePlayer. The tests read its Items by id through ShopItems.IdOf. An
 * item with a ShopItems.Sheet is a mod item; one without is a stock item. The later tests open
 * levels in each mode, call zHack_OnWin and read both players' currency or the results screen
 * text.
 */
using System.Linq;
using CupheadArsenal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopCoinsTests
{
    private static PlayerData Save => PlayerData.Data;

    private static ShopScenePlayer OpenShop()
    {
        GameHost.OpenShop();
        Engine.Step();
        return Object.FindObjectOfType<ShopScenePlayer>();
    }

    [Fact]
    public void ShopOffersTheModItemsFirstAndSellsThem()
    {
        Host.Start();
        var items = OpenShop().Items;
        // The mod's five weapons ahead of the stock weapons, its five charms ahead of the stock charms.
        var ids = items.Select(ShopItems.IdOf).ToList();
        int charms = ids.IndexOf((int)Ids.Charms[0]);
        Assert.Equal(Ids.Weapons.Select(w => (int)w), ids.Take(5));
        Assert.Equal(Ids.Charms.Select(c => (int)c), ids.Skip(charms).Take(5));
        Assert.Equal(10, ids.Count(ShopItems.Prices.ContainsKey));
        Assert.True(charms > 5 && items[5].itemType == ItemType.Weapon);
        // For each mod item, its Value is its price, and its dimmed and sold sprites come from its
        // sheet.
        foreach (ShopSceneItem item in items.Where(i => ShopItems.Sheet(i) != null))
        {
            Assert.Equal(ShopItems.Prices[ShopItems.IdOf(item)], item.Value);
            string sheet = ShopItems.Sheet(item);
            Assert.Same(Art.Frame(sheet + "_dim"), item.spriteInactive.sprite);
            Assert.Same(Art.Frame(sheet + "_sold"), item.spritePurchased.sprite);
        }
        // The selected glow cycles through its three frames.
        var seen = Enumerable.Range(0, 15).Select(_ => { Engine.Step(); return items[0].spriteSelected.sprite; }).Distinct().ToList();
        Assert.Equal(3, seen.Count);
        Assert.All(Enumerable.Range(0, 3), f => Assert.Contains(Art.Frame("shop_boomerang_glow", f), seen));

        // Accept buys the selected item for its price; with too few coins nothing is sold.
        Save.AddCurrency(PlayerId.PlayerOne, 5);
        GameHost.Press(PlayerId.PlayerOne, MenuAction.Accept);
        Engine.Step(2);
        Assert.True(Save.IsUnlocked(PlayerId.PlayerOne, Ids.Weapons[0]));
        Assert.Equal(1, Save.GetCurrency(PlayerId.PlayerOne));
        Assert.False(items[1].Purchase(PlayerId.PlayerOne));
        Assert.False(Save.IsUnlocked(PlayerId.PlayerOne, Ids.Weapons[1]));

        // Every stock item bought gives the achievement though mod items stay unsold.
        Save.AddCurrency(PlayerId.PlayerOne, 100);
        // Stock items are those with no sheet; all but the first are bought before the check, so
        // the achievement waits on the last stock item only.
        var stock = items.Where(i => ShopItems.Sheet(i) == null).ToList();
        foreach (ShopSceneItem item in stock.Skip(1)) item.Purchase(PlayerId.PlayerOne);
        Assert.False(ShopScene.BuyAllItemsAchievement);
        stock[0].Purchase(PlayerId.PlayerOne);
        Assert.True(ShopScene.BuyAllItemsAchievement);
    }

    [Fact]
    public void ShopAddsTheModItemsOnceAndOnlyWithPrefabsToClone()
    {
        Host.Start();
        var shop = OpenShop();
        // A player whose arrays already hold the mod's items adds none again.
        Assert.Equal(shop.Items.Select(ShopItems.IdOf), Object.Instantiate(shop).Items.Select(ShopItems.IdOf));
        // No charm prefab: nothing to clone, nothing added.
        var go = new GameObject("Bare");
        // Kept inactive while the array is set, because Unity runs the component's setup on
        // activation, and that setup must see the trimmed prefabs.
        go.SetActive(false);
        var bare = go.AddComponent<ShopScenePlayer>();
        // Only the weapon prefabs from index 5 on, with no charm prefab at all.
        bare.weaponItemPrefabs = shop.weaponItemPrefabs.Skip(5).ToArray();
        go.SetActive(true);
        // Only the five stock weapons, with no mod item among them.
        Assert.Equal(5, bare.Items.Count);
        Assert.DoesNotContain(bare.Items, i => ShopItems.Sheet(i) != null);
    }

    [Fact]
    public void WinPaysCoinsByModeCappedByWhatTheLockedItemsCost()
    {
        Host.Start();
        int One() => Save.GetCurrency(PlayerId.PlayerOne);
        int Two() => Save.GetCurrency(PlayerId.PlayerTwo);
        // The balance each player is expected to hold after a win in each mode.
        foreach (var (mode, coins) in new[] { (Level.Mode.Easy, 1), (Level.Mode.Normal, 3), (Level.Mode.Hard, 6) })
        {
            GameHost.OpenLevel(Levels.Test, mode).zHack_OnWin();
            Assert.Equal(coins, One());
            Assert.Equal(coins, Two());
        }
        // Locked: prices 4 and 3; held: 5; a Hard win pays 2, the next nothing.
        foreach (Weapon w in Ids.Weapons.Skip(1)) Save.Gift(PlayerId.PlayerOne, w);
        foreach (Charm c in Ids.Charms.Where(c => c != Ids.Charms[1])) Save.Gift(PlayerId.PlayerOne, c);
        // The balance of 6 drops to 5.
        Save.AddCurrency(PlayerId.PlayerOne, -1);
        GameHost.OpenLevel(Levels.Test, Level.Mode.Hard).zHack_OnWin();
        Assert.Equal(7, One());
        GameHost.OpenLevel(Levels.Test, Level.Mode.Hard).zHack_OnWin();
        Assert.Equal(7, One());
        // Nothing in Tower of Power.
        int two = Two();
        // The flag is set before the win, and player two's balance must not move.
        Level.IsTowerOfPower = true;
        GameHost.OpenLevel(Levels.Test, Level.Mode.Hard).zHack_OnWin();
        Assert.Equal(two, Two());
    }

    [Fact]
    public void ResultsScreenShowsTheBonusAboveThePromptOnceItShows()
    {
        Host.Start();
        foreach (var (lang, mode, text) in new[] {
                     (Localization.Languages.English, Level.Mode.Hard, "+3 ARSENAL COINS"),
                     (Localization.Languages.SpanishSpain, Level.Mode.Easy, "+1 MONEDA DEL ARSENAL") })
        {
            Localization.language = lang;
            GameHost.OpenLevel(Levels.Test, mode);
            Engine.Step();
            Level.Current.zHack_OnWin();
            Engine.Step();
            var prompt = Object.FindObjectOfType<WinScreen>().transform.Find("ContinuePrompt");
            // The banner must not appear while the continue prompt is hidden. One step after the
            // prompt shows, the banner exists exactly once and sits above it.
            while (!prompt.gameObject.activeSelf)
            {
                Assert.DoesNotContain(Object.FindObjectsOfType<Text>(), t => t.text == text);
                Engine.Step();
            }
            Engine.Step();
            var banner = Object.FindObjectsOfType<Text>().Single(t => t.text == text);
            Assert.True(banner.transform.position.y > prompt.transform.position.y);
        }
    }
}

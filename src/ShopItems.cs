using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using HarmonyLib;

namespace CupheadArsenal
{

// Coin prices of the mod's weapons and charms, by item id.
public static class ShopItems
{
    public static readonly Dictionary<int, int> Prices = new Dictionary<int, int>
    {
        { (int)ArsenalIds.Boomerang, 4 }, { (int)ArsenalIds.Flame, 4 }, { (int)ArsenalIds.Ink, 4 }, { (int)ArsenalIds.Cork, 4 }, { (int)ArsenalIds.Orb, 4 },
        { (int)ArsenalIds.Vampire, 4 }, { (int)ArsenalIds.Berserker, 3 }, { (int)ArsenalIds.AltEx, 5 }, { (int)ArsenalIds.Horseshoe, 3 }, { (int)ArsenalIds.Devil, 4 },
    };

    public static int IdOf(ShopSceneItem item)
    {
        // Items that are neither a weapon nor a charm map to 0, which has no price and no icon
        // sheet.
        return item.itemType == ItemType.Weapon ? (int)item.weapon : (item.itemType == ItemType.Charm ? (int)item.charm : 0);
    }

    public static string Sheet(ShopSceneItem item)
    {
        var id = IdOf(item);
        string name;
        return ModIcons.Short.TryGetValue(id, out name) ? "shop_" + name : null;
    }

    // Clone an existing prefab and turn it into one of the mod's items.
    public static ShopSceneItem Template(ShopSceneItem prefab, int id)
    {
        var item = UnityEngine.Object.Instantiate(prefab);
        item.name = "Arsenal_" + ModIcons.Short[id];
        // Parked far off-screen so the template clone is never visible in the shop.
        item.transform.position = new Vector3(-20000f, -20000f, 0f);
        // Weapon and charm ids share one numeric space; the weapon check decides which field
        // receives the id.
        if (Ids.IsMod((Weapon)id))
        {
            item.itemType = ItemType.Weapon;
            item.weapon = (Weapon)id;
            // The unused weapon, charm or super field is set to int.MaxValue so it matches no real
            // item.
            item.charm = (Charm)int.MaxValue;
        }
        else
        {
            item.itemType = ItemType.Charm;
            item.charm = (Charm)id;
            item.weapon = (Weapon)int.MaxValue;
        }
        item.super = (Super)int.MaxValue;
        // The clone must not inherit the prefab's DLC flag, whatever prefab was used.
        Traverse.Create(item).Field("isDLCItem").SetValue(false);

        var sheet = "shop_" + ModIcons.Short[id];
        // the prefab's Animators would drive the art we replace below
        foreach (var anim in item.spriteSelected.GetComponents<Animator>())
        {
            UnityEngine.Object.DestroyImmediate(anim);
        }
        item.spriteInactive.sprite = Art.Frame(sheet + "_dim");
        item.spriteSelected.sprite = Art.Frame(sheet + "_glow");
        item.spritePurchased.sprite = Art.Frame(sheet + "_sold");
        return item;
    }
}

// The shop's items are spawned by ShopScenePlayer.Awake from its two prefab arrays;
// the mod's items are put in front of them before Awake reads the arrays.
[HarmonyPatch(typeof(ShopScenePlayer), "Awake")]
static class ShopPlayerAwakePatch
{
    static void Prefix(ShopScenePlayer __instance)
    {
        var t = Traverse.Create(__instance);
        var weapons = t.Field("weaponItemPrefabs").GetValue<ShopSceneItem[]>();
        var charms = t.Field("charmItemPrefabs").GetValue<ShopSceneItem[]>();
        // With an empty array there is no prefab to clone, so nothing is injected.
        if (weapons == null || charms == null || weapons.Length == 0 || charms.Length == 0)
        {
            return;
        }
        // Awake can run again on a player whose arrays already hold the mod's items; this stops
        // them from being added twice.
        if (weapons.Any(w => w != null && Ids.IsMod(w.weapon)))
        {
            return; // already injected
        }
        // Every mod item is cloned from the first stock prefab and placed ahead of the stock
        // items, which keep their order.
        t.Field("weaponItemPrefabs").SetValue(Ids.Weapons.Select(id => ShopItems.Template(weapons[0], (int)id)).Concat(weapons).ToArray());
        t.Field("charmItemPrefabs").SetValue(Ids.Charms.Select(id => ShopItems.Template(charms[0], (int)id)).Concat(charms).ToArray());

        Runtime.EnsureShopAnimator();
    }
}

// Prices of the mod's items come from the table above.
[HarmonyPatch(typeof(WeaponProperties), "GetValue", new Type[] { typeof(Weapon) })]
static class PriceWeapon
{
    static bool Prefix(Weapon weapon, ref int __result)
    {
        int price;
        // Ids not in the table fall through to the game's own price lookup.
        if (!ShopItems.Prices.TryGetValue((int)weapon, out price))
        {
            return true;
        }
        __result = price;
        return false;
    }
}

[HarmonyPatch(typeof(WeaponProperties), "GetValue", new Type[] { typeof(Charm) })]
static class PriceCharm
{
    static bool Prefix(Charm charm, ref int __result)
    {
        int price;
        if (!ShopItems.Prices.TryGetValue((int)charm, out price))
        {
            return true;
        }
        __result = price;
        return false;
    }
}

// The mod's items never block the buy-all-items achievement.
[HarmonyPatch(typeof(ShopSceneItem), "isPurchasedForBuyAllItemsAchievement")]
static class ShopAchievementPatch
{
    static bool Prefix(ShopSceneItem __instance, ref bool __result)
    {
        // A null sheet marks a stock item, which keeps the game's own purchase check.
        if (ShopItems.Sheet(__instance) == null)
        {
            return true;
        }
        // Reported as purchased, so the achievement depends on stock items only.
        __result = true;
        return false;
    }
}

// Animates the mod's shop items: the selected glow cycles through three frames,
// the dim and sold states stay on their first frame. The item list is refreshed twice a second.
public class ShopAnimator : MonoBehaviour
{
    private readonly List<ShopSceneItem> items = new List<ShopSceneItem>();
    private float refresh;

    void Update()
    {
        if (ShopScene.Current == null)
        {
            items.Clear();
            return;
        }
        refresh -= Time.unscaledDeltaTime;
        if (refresh <= 0f)
        {
            // FindObjectsOfType is costly, so the list is rebuilt only every 0.5s while the frames
            // update every tick.
            refresh = 0.5f;
            items.Clear();
            foreach (var item in UnityEngine.Object.FindObjectsOfType<ShopSceneItem>())
            {
                if (ShopItems.Sheet(item) != null)
                {
                    items.Add(item);
                }
            }
        }
        // Advances 12 frames per second on unscaled time, so the glow keeps moving while paused;
        // for example t=1.25s gives 15 % 3 = 0.
        var frame = (int)(Time.unscaledTime * 12f) % 3;
        foreach (var item in items)
        {
            // Items destroyed between refreshes compare equal to null and are skipped.
            if (item == null)
            {
                continue;
            }
            var sheet = ShopItems.Sheet(item);
            item.spriteSelected.sprite = Art.Frame(sheet + "_glow", frame);
            item.spriteInactive.sprite = Art.Frame(sheet + "_dim");
            item.spritePurchased.sprite = Art.Frame(sheet + "_sold");
        }
    }
}
}

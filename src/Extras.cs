using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;

namespace CupheadArsenal
{
// The equip screen's icon arrays are replaced by grids that hold every item.
// ---------------------------------------------------------------

[HarmonyPatch(typeof(MapEquipUICardBackSelect), "Setup")]
static class EquipSetupPatch
{
    // Each card gets one grid per kind (weapons, charms, supers) built beside the original icons,
    // which are hidden. State is keyed by card instance and rebuilt if its grids were destroyed.
    private class State
    {
        public EquipGrid weapons, charms, supers;
        public MapEquipUICardBackSelectIcon[] origNormal, origDlc, origSuper;
        public Image[] origBacks;
    }
    static readonly Dictionary<MapEquipUICardBackSelect, State> states = new Dictionary<MapEquipUICardBackSelect, State>();
    static readonly MapEquipUICardBackSelectIcon[] None = new MapEquipUICardBackSelectIcon[0];

    static State Get(MapEquipUICardBackSelect card)
    {
        State s;
        if (states.TryGetValue(card, out s) && s.weapons != null && s.weapons.root != null)
        {
            return s;
        }
        // Rebuilt when the card is new or its weapon grid's root was destroyed; the other two
        // grids are not checked, since all three are built together.
        var t = Traverse.Create(card);
        s = new State
        {
            origNormal = t.Field("normalIcons").GetValue<MapEquipUICardBackSelectIcon[]>(),
            origDlc = t.Field("DLCIcons").GetValue<MapEquipUICardBackSelectIcon[]>(),
            origSuper = t.Field("superIcons").GetValue<MapEquipUICardBackSelectIcon[]>(),
            origBacks = new[] { t.Field("iconsBack").GetValue<Image>(), t.Field("superIconsBack").GetValue<Image>(), t.Field("DLCIconsBack").GetValue<Image>() },
        };

        // the DLC icons are preferred as the parent row when present
        var weaponRow = (s.origDlc.Length > 0 ? s.origDlc[0] : s.origNormal[0]).transform.parent;
        var superRow = s.origSuper[0].transform.parent;
        // Weapons and charms share the same parent row and differ only in which grid is active.
        s.weapons = EquipGrid.Build(weaponRow, EquipLists.Weapons().Length, "Weapons");
        s.charms = EquipGrid.Build(weaponRow, EquipLists.Charms().Length, "Charms");
        s.supers = EquipGrid.Build(superRow, EquipLists.Supers().Length, "Supers");
        // the larger grids need a little headroom; the texts move down
        foreach (var name in new[] { "titleText", "exText", "descriptionText" })
        {
            var text = t.Field(name).GetValue<Component>();
            if (text != null)
            {
                ((RectTransform)text.transform).anchoredPosition += new Vector2(0f, -16f);
            }
        }
        states[card] = s;
        return s;
    }

    /// <summary>
    /// The patch applies only when the array transpiler succeeded; otherwise the game keeps its own
    /// fixed icon arrays.
    /// </summary>
    static bool Prepare() { return EquipArraysTranspiler.Patched; }

    static void Prefix(MapEquipUICardBackSelect __instance, MapEquipUICard.Slot slot, out EquipGrid __state)
    {
        var s = Get(__instance);
        var t = Traverse.Create(__instance);
        var supers = slot == MapEquipUICard.Slot.SUPER;
        var mine = supers ? s.supers : (slot == MapEquipUICard.Slot.CHARM ? s.charms : s.weapons);

        foreach (var grid in new[] { s.weapons, s.charms, s.supers })
        {
            // Exactly one of the three grids is active at a time.
            grid.root.SetActive(grid == mine);
        }
        // Point the card's arrays at the active grid's icons so the game's own navigation
        // walks ours; the arrays that don't apply are left empty.
        var dlcOn = DLCManager.DLCEnabled();
        // superIcons stays pointed at the super grid even on weapon and charm slots, so it is
        // never left empty.
        t.Field("superIcons").SetValue(supers ? mine.icons : s.supers.icons);
        // DLC and normal arrays are exclusive: the active grid sits in whichever one the game
        // reads for the current DLC state.
        t.Field("DLCIcons").SetValue(supers ? None : (dlcOn ? mine.icons : None));
        t.Field("normalIcons").SetValue(supers ? None : (dlcOn ? None : mine.icons));

        // Hands the active grid to Postfix so only its back stays enabled.
        __state = mine;
    }

    // Hide the original icons and backs; only the active grid keeps its back.
    static void Postfix(MapEquipUICardBackSelect __instance, EquipGrid __state)
    {
        // Runs after the original Setup, which may re-show the stock icons and backs, so they are
        // hidden again here.
        var s = Get(__instance);
        foreach (var arr in new[] { s.origNormal, s.origDlc, s.origSuper })
        {
            foreach (var o in arr)
            {
                if (o != null)
                {
                    o.gameObject.SetActive(false);
                }
            }
        }
        foreach (var bg in s.origBacks)
        {
            if (bg != null)
            {
                bg.enabled = false;
            }
        }
        foreach (var grid in new[] { s.weapons, s.charms, s.supers })
        {
            if (grid.back != null)
            {
                grid.back.enabled = grid == __state;
            }
        }
    }
}

// The HUD's weapon slot: for mod weapons the slot's Animator is disabled and a SpriteAnim
// plays the weapon's "icon_" sheet on the slot's image instead.
[HarmonyPatch(typeof(LevelHUDWeapon), "SetIcon")]
static class HudWeaponIconPatch
{
    static bool Prefix(LevelHUDWeapon __instance, Weapon weapon)
    {
        string name;
        // Only mod weapons have a short name; stock weapons fall through to the game's own
        // SetIcon, once the slot's SpriteAnim (left by a mod weapon) is gone and its Animator is on.
        if (!ModIcons.Short.TryGetValue((int)weapon, out name))
        {
            Object.Destroy(__instance.GetComponent<SpriteAnim>());
            if (__instance.animator != null) __instance.animator.enabled = true;
            return true;
        }
        if (__instance.animator != null)
        {
            // The Animator would otherwise keep overwriting the sprite that SpriteAnim sets.
            __instance.animator.enabled = false;
        }
        var image = __instance.GetComponent<Image>();
        if (image == null)
        {
            return false;
        }

        // The slot's SpriteAnim is reused when it has one.
        var anim = __instance.GetComponent<SpriteAnim>();
        if (anim == null) anim = __instance.gameObject.AddComponent<SpriteAnim>();
        anim.image = image;
        // Keeps the HUD icon animating while the game is paused.
        anim.ignorePause = true;
        anim.Play("icon_" + name);
        return false;
    }
}
}

/*
 * Gives added weapons a common base: the game's fireBasic and fireEx are sealed and forward to the
 * abstract FireBasic and FireEx inside a try/catch, returning null when they throw. Helpers expose
 * the manager's bullet pose and mark EX projectiles for the meter, damage source and camera shake.
 * A Harmony postfix on the prefab table's Init copies Peashot's sorting layer and order into the
 * shared statics. It then builds one weapon component for each entry registered in Types.
 */
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CupheadArsenal
{
    // Base for every added weapon: wraps the game's fire calls so a failing
    // shot is logged instead of breaking the weapon manager.
    public abstract class ModWeapon : AbstractLevelWeapon
    {
        /// <summary>
        /// These are defaults until the Init postfix copies Peashot's values; the effects in this
        /// code sort relative to them.
        /// </summary>
        public static string SortingLayer = "Default";
        public static int SortingOrder = 100;

        protected abstract AbstractProjectile FireBasic();
        protected abstract AbstractProjectile FireEx();

        protected Vector2 BulletPos { get { return weaponManager.GetBulletPosition(); } }
        protected float BulletRot { get { return weaponManager.GetBulletRotation(); } }
        protected Vector3 BulletScale { get { return weaponManager.GetBulletScale(); } }
        protected Vector2 ExPos { get { return weaponManager.ExPosition; } }

        public LevelPlayerController Player { get { return player; } }
        public LevelPlayerWeaponManager Manager { get { return weaponManager; } }

        /// <summary>
        /// Flags the projectile as EX damage, counts it toward the EX meter and shakes the camera;
        /// a null projectile is ignored.
        /// </summary>
        protected void TrackEx(AbstractProjectile p)
        {
            if (p == null) return;
            p.DamageSource = DamageDealer.DamageSource.Ex;
            new MeterScoreTracker(MeterScoreTracker.Type.Ex).Add(p);
            CupheadLevelCamera.Current.Shake(5f, 0.5f, false);
        }

        protected void Hook(AbstractProjectile p)
        {
            if (p != null)
                p.OnDealDamageEvent += OnDealDamage;
        }

        /// <summary>
        /// Starts from the global multiplier and lowers it by the equipped health charm's debuff,
        /// e.g. 1.0 with a debuff of 0.2 gives 0.8. A null player or null stats leaves it
        /// unchanged.
        /// </summary>
        public static float PlayerDamageMultiplier(AbstractPlayerController p)
        {
            float m = PlayerManager.DamageMultiplier;
            if (p != null && p.stats != null)
            {
                if (p.stats.Loadout.charm == Charm.charm_health_up_1)
                    m *= 1f - WeaponProperties.CharmHealthUpOne.weaponDebuff;
                else if (p.stats.Loadout.charm == Charm.charm_health_up_2)
                    m *= 1f - WeaponProperties.CharmHealthUpTwo.weaponDebuff;
            }
            return m;
        }

        protected sealed override AbstractProjectile fireBasic()
        {
            // Aim is refreshed before each basic shot; the EX path skips this.
            weaponManager.UpdateAim();
            try
            {
                return FireBasic();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(GetType().Name + " basic shot failed: " + e);
                return null;
            }
        }

        protected sealed override AbstractProjectile fireEx()
        {
            try
            {
                return FireEx();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(GetType().Name + " EX failed: " + e);
                return null;
            }
        }
    }

    // Reads the sorting layer off Peashot's prefab so ours render on the same
    // layer, then adds every registered mod weapon to the prefab table.
    [HarmonyPatch(typeof(LevelPlayerWeaponManager.WeaponPrefabs), "Init")]
    static class WeaponPrefabsInitPatch
    {
        // weapon -> class.
        public static readonly Dictionary<Weapon, Type> Types = new Dictionary<Weapon, Type>();

        static void Postfix(LevelPlayerWeaponManager.WeaponPrefabs __instance,
                            LevelPlayerWeaponManager weaponManager, Transform root)
        {
            // Reads the private weapons dictionary by name through Traverse; the new weapons are
            // added to this same instance.
            var weapons = Traverse.Create(__instance).Field("weapons").GetValue<Dictionary<Weapon, AbstractLevelWeapon>>();

            AbstractLevelWeapon peashot;
            if (weapons.TryGetValue(Weapon.level_weapon_peashot, out peashot))
            {
                AbstractProjectile basic = Traverse.Create(peashot).Field("basicPrefab").GetValue<AbstractProjectile>();
                SpriteRenderer sr = basic != null ? basic.GetComponentInChildren<SpriteRenderer>(true) : null;
                if (sr != null)
                {
                    ModWeapon.SortingLayer = sr.sortingLayerName;
                    ModWeapon.SortingOrder = sr.sortingOrder;
                }

                Diagnostics.DumpOnce(basic != null ? basic.gameObject : null, "peashot basic prefab");
            }

            foreach (KeyValuePair<Weapon, Type> kv in Types)
            {
                GameObject go = new GameObject(kv.Value.Name);
                // The object is inactive while the component is added, so its Awake waits until it
                // is parented under root and reactivated. Initialize follows that.
                go.SetActive(false);
                go.transform.SetParent(root, false);
                AbstractLevelWeapon w = (AbstractLevelWeapon)go.AddComponent(kv.Value);
                go.SetActive(true);
                w.Initialize(weaponManager, kv.Key);
                // Assignment replaces any existing entry for the same Weapon key instead of
                // throwing.
                weapons[kv.Key] = w;
            }
        }
    }
}

/*
 * Runs the storm super as one coroutine. It picks the drop style from the weapon held at the
 * start, then flies an orb from above the player to a point near the top of the camera view over
 * the nearest target. Where the orb arrives, it creates an InkStormCloud, hands it the owner and a
 * StormDrop from StormDrops.For, then releases the player and destroys itself.
 */
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Storm super: an orb flies up over the nearest target and bursts into a cloud
    /// that rains the current weapon's bullets down.
    /// </summary>
    public class InkStormSuper : ModSuper
    {
        /// <summary>How long the orb takes to reach the top of the screen.</summary>
        const float Flight = 0.45f;

        protected override IEnumerator Run()
        {
            AudioManager.Play("player_super_beam_start");
            // With no current weapon, the drop style falls back to the peashot's.
            Weapon look = wm.CurrentWeapon != null
                ? wm.CurrentWeapon.id
                : Weapon.level_weapon_peashot;
            BeginPose(player.motor.Grounded ? "Ex.Up_Ground" : "Ex.Up_Air", "Super_Power_Up");
            yield return Wait(0.18f);
            Vector3 from = player.center + Vector3.up * 70f;
            var cam = CupheadLevelCamera.Current;
            Vector3 c = cam != null ? cam.transform.position : Vector3.zero;
            float topY = c.y + 215f;
            Vector3? target = BasicShot.Nearest(from);
            // Aims at the nearest target's x, or straight up if there is none, kept within 470
            // units of the camera's centre.
            float toX = Mathf.Clamp(target.HasValue ? target.Value.x : from.x, c.x - 470f, c.x + 470f);
            var orb = new GameObject("storm_orb");
            var osr = orb.AddComponent<SpriteRenderer>();
            osr.sortingLayerName = ModWeapon.SortingLayer;
            osr.sortingOrder = ModWeapon.SortingOrder + 8;
            SpriteAnim.On(orb, "storm_orb", true).ignorePause = true;
            AudioManager.Play("player_weapon_peashot_ex");
            float t = 0f;
            while (t < Flight)
            {
                // Timed with Time.deltaTime, unlike the cloud, which uses CupheadTime.Delta.
                t += Time.deltaTime;
                float p = Mathf.Clamp01(t / Flight);
                float x = Mathf.Lerp(from.x, toX, p);
                // Height eases out toward topY, with a sine hump added on top. At p = 0.5 the orb
                // sits three quarters of the way up plus 60 units.
                float y = Mathf.Lerp(from.y, topY, 1f - (1f - p) * (1f - p)) + Mathf.Sin(p * Mathf.PI) * 60f;
                orb.transform.position = new Vector3(x, y, 0f);
                yield return null;
            }
            Vector3 at = orb.transform.position;
            Destroy(orb);
            FX.Play("storm_burst", at, 0f, 1f, true, 9);
            AudioManager.Play("player_superbeam_milk_explosion");
            var cloud = new GameObject("ink_storm").AddComponent<InkStormCloud>();
            cloud.transform.position = at;
            cloud.owner = player;
            cloud.drop = StormDrops.For(look);
            Unfreeze();
            yield return Wait(0.12f);
            Release();
            Destroy(gameObject);
        }
    }
}

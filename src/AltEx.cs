/*
 * Replaces the EX attack of nine weapon types when the player holds the ArsenalIds.AltEx charm.
 * Apply patches fireEx on every type keyed in ByWeapon with one shared Prefix. On each call Prefix
 * checks Active, looks up the move by the weapon's exact runtime type and runs it instead of the
 * original. Each move takes the player, weapon manager, EX position and aim through Of, then
 * spawns its projectiles or beams, mostly through Shot, which marks them as Super damage and
 * registers them with a Super score tracker.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// The Wild Card charm's other EX moves. Each one is still the weapon's EX, on the meter,
    /// the spark and the animation the original moves -- only what comes out of it is new.
    /// </summary>
    public static class AltEx
    {
        /// <summary>
        /// True when the player in the weapon's private player field has the AltEx charm; it is
        /// read through Traverse on every call, so the check follows the charm at the moment the EX
        /// fires.
        /// </summary>
        public static bool Active(AbstractLevelWeapon w)
        {
            LevelPlayerController player = Traverse.Create(w).Field("player").GetValue<LevelPlayerController>();
            return Charms.Has(player, ArsenalIds.AltEx);
        }

        /// <summary>
        /// Values every move needs, taken once per EX so all pieces of one move share the same
        /// origin and aim.
        /// </summary>
        private struct Ctx
        {
            public LevelPlayerController player;
            public LevelPlayerWeaponManager manager;
            public Vector2 pos;
            /// <summary>
            /// Aim angle in degrees; moves add their spread offsets to it.
            /// </summary>
            public float rot;
        }

        /// <summary>
        /// Reads the weapon's private player and weaponManager fields. Position and rotation come
        /// from the manager, so a null manager throws here, inside the move, where Prefix's handler
        /// catches it.
        /// </summary>
        private static Ctx Of(AbstractLevelWeapon w)
        {
            Traverse tr = Traverse.Create(w);
            LevelPlayerWeaponManager manager = tr.Field("weaponManager").GetValue<LevelPlayerWeaponManager>();
            return new Ctx { player = tr.Field("player").GetValue<LevelPlayerController>(), manager = manager, pos = manager.ExPosition, rot = manager.GetBulletRotation() };
        }

        /// <summary>
        /// Spawns one straight shot from the EX position at the given angle and sets its owner,
        /// damage, damage rate, speed and death sheet; callers change the returned shot further.
        /// </summary>
        private static BasicShot Shot(Ctx c, string sheet, float rot, float radius, float damage, float speed, string death = null, float damageRate = 0.2f)
        {
            BasicShot b = ModProjectile.Spawn<BasicShot>(sheet, c.pos, rot, Vector3.one, radius, default(Vector2));
            b.Setup(c.player, damage, damageRate);
            b.speed = speed;
            b.DeathSheet = death;
            b.DamageSource = DamageDealer.DamageSource.Super;
            // Counts the shot toward the Super score, the same way the hand-built boomerangs and
            // tornado are counted.
            new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(b);
            return b;
        }

        /// <summary>
        /// Light camera shake after a move fires. Every move but Charge calls it, and Charge and
        /// the bomb blast shake harder with their own values.
        /// </summary>
        private static void Shake()
        {
            CupheadLevelCamera.Current.Shake(5f, 0.5f, false);
        }

        // --- normal weapons ------------------------------------------------------------

        public static void Peashooter(AbstractLevelWeapon w)
        {
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_peashot_ex");
            // Three peas in a narrow fan: with an aim of 0 they leave at -7, 0 and 7 degrees.
            foreach (float spread in new float[] { -7f, 0f, 7f })
                Shot(c, "altex_pea", c.rot + spread, 26f, 9.5f, 1500f, "altex_pea_pop");
            FX.Play("altex_pea_pop", c.pos, c.rot, 1.2f);
            Shake();
        }

        public static void Spread(AbstractLevelWeapon w)
        {
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_exploder_fire");
            // Seven pellets, i from -3 to 3, 8 degrees apart with up to 2 degrees of jitter. Aimed
            // at 0, the middle pellet leaves between -2 and 2 and the outer ones between -26 and
            // 26; speed varies by ten percent, from 1530 to 1870.
            for (int i = -3; i <= 3; i++)
            {
                BasicShot pellet = Shot(c, "altex_pellet", c.rot + i * 8f + UnityEngine.Random.Range(-2f, 2f), 18f, 4.2f, 1700f * UnityEngine.Random.Range(0.9f, 1.1f), "altex_pellet_pop");
                pellet.life = 0.26f;
                // The extra small pop plays only when the callback receives no hit object.
                pellet.onDie = delegate(BasicShot b, GameObject hit)
                {
                    if (hit == null) FX.Play("altex_pellet_pop", b.transform.position, 0f, 0.6f);
                };
            }
            Shake();
        }

        public static void Chaser(AbstractLevelWeapon w)
        {
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_homing_fire_start");
            // Six stars 30 degrees apart, from aim-75 to aim+75: aimed at 0, they leave at -75,
            // -45, -15, 15, 45 and 75.
            for (int i = 0; i < 6; i++)
            {
                BasicShot star = Shot(c, "altex_star", c.rot - 75f + i * 30f, 20f, 4.7f, 900f, "altex_star_pop");
                star.homing = 520f;
                star.homingDelay = 0.18f;
                star.life = 3f;
                star.faceVelocity = false;
                star.spin = 540f;
            }
            Shake();
        }

        public static void Lobber(AbstractLevelWeapon w)
        {
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_arc");
            // a shot aimed close to level is tipped upward so the bomb arcs
            float rot = c.rot;
            // Only aims within 30 degrees of horizontal are tipped. An aim of 10 becomes 42, and
            // 170, which is 10 from 180, becomes 138; an aim of 90 is left alone.
            if (Mathf.Abs(Mathf.DeltaAngle(rot, 0f)) < 30f) rot += 32f;
            else if (Mathf.Abs(Mathf.DeltaAngle(rot, 180f)) < 30f) rot -= 32f;
            // The bomb is built with damage 0; its damage comes from Blast.At when it dies.
            BasicShot bomb = Shot(c, "altex_bomb", rot, 34f, 0f, 1150f);
            bomb.gravity = 2400f;
            bomb.groundBounces = 1;
            bomb.faceVelocity = false;
            bomb.spin = -360f;
            bomb.life = 3f;
            LevelPlayerController owner = c.player;
            // The blast ignores the hit argument, so it goes off the same way however the bomb
            // dies.
            bomb.onDie = delegate(BasicShot b, GameObject hit)
            {
                FX.Play("altex_bomb_blast", b.transform.position, 0f, 1f);
                AudioManager.Play("player_weapon_bouncer_ex_explosion");
                CupheadLevelCamera.Current.Shake(12f, 0.5f, false);
                Blast.At(owner, b.transform.position, 210f, 30f, DamageDealer.DamageSource.Super);
            };
            Shake();
        }

        public static void Charge(AbstractLevelWeapon w)
        {
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_charge_full_impact");
            // One lance along the aim, with no spread, drawn with the lance sheets. Its shake is
            // stronger than the shared Shake.
            TimedBeam.Fire(c.player, "altex_lance", "altex_lance_start", "altex_lance_hit", c.pos, c.rot, 0.38f, 1.0f, 26f, 26f, 1f, 2400f);
            CupheadLevelCamera.Current.Shake(10f, 0.4f, false);
        }

        public static void Roundabout(AbstractLevelWeapon w)
        {
            // two boomerangs, one arcing above the aim and one below it
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_boomerang");
            for (int i = 0; i < 2; i++)
            {
                // Built by hand because it is a BoomerangProjectile, not a BasicShot; the Setup,
                // damage source and score tracking repeat what Shot does.
                BoomerangProjectile rang = ModProjectile.Spawn<BoomerangProjectile>("altex_rang", c.pos, c.rot, Vector3.one, 34f, default(Vector2));
                rang.Setup(c.player, 3f, 0.12f);
                rang.reach = 700f;
                // i 0 gets rise 110 and dip 30, and i 1 gets the negatives, so the two paths
                // mirror each other around the aim.
                rang.rise = i == 0 ? 110f : -110f;
                rang.dip = i == 0 ? 30f : -30f;
                rang.loopTime = 1.1f;
                rang.maxDamage = 15f;
                rang.multiHit = true;
                rang.spinSpeed = 1300f;
                rang.DeathSheet = "boomerang_catch";
                rang.DamageSource = DamageDealer.DamageSource.Super;
                new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(rang);
            }
            Shake();
        }

        public static void Crackshot(AbstractLevelWeapon w)
        {
            // a crystal that bursts into six piercing shards when it dies
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_crackshot_shoot");
            BasicShot orb = Shot(c, "altex_crystal", c.rot, 24f, 15f, 1400f, "altex_crystal_burst");
            LevelPlayerController owner = c.player;
            // Shards start where the orb dies, not at the EX position.
            orb.onDie = delegate(BasicShot b, GameObject hit)
            {
                AudioManager.Play("player_weapon_crackshot_turret_parryexplode");
                for (int i = 0; i < 6; i++)
                {
                    // Shard angles are fixed and ignore the aim: 30, 90, 150, 210, 270 and 330
                    // degrees.
                    BasicShot shard = ModProjectile.Spawn<BasicShot>("altex_shard", b.transform.position, i * 60f + 30f, Vector3.one, 14f, default(Vector2));
                    shard.Setup(owner, 3.5f, 0.2f);
                    shard.speed = 1300f;
                    shard.life = 0.45f;
                    shard.pierce = true;
                    shard.DamageSource = DamageDealer.DamageSource.Super;
                    shard.DeathSheet = "altex_shard_pop";
                }
            };
            Shake();
        }

        public static void Converge(AbstractLevelWeapon w)
        {
            // three beams in a fan
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_crackshot_shootfast");
            // Aimed at 0, the beams point at -12, 0 and 12 degrees; each one is a separate
            // TimedBeam with the laser sheets.
            foreach (float spread in new float[] { -12f, 0f, 12f })
                TimedBeam.Fire(c.player, "altex_laser", "altex_laser_start", "altex_laser_hit", c.pos, c.rot + spread, 0.62f, 0.12f, 2.6f, 10f, 1f, 2400f);
            Shake();
        }

        public static void Twistup(AbstractLevelWeapon w)
        {
            Ctx c = Of(w);
            AudioManager.Play("player_weapon_upshot_start");
            // Passes radius 0 and a (110, 240) vector, where the other shots pass a radius and a
            // zero vector.
            BasicShot wind = ModProjectile.Spawn<BasicShot>("altex_tornado", c.pos, c.rot, Vector3.one, 0f, new Vector2(110f, 240f));
            wind.Setup(c.player, 3f, 0.15f);
            wind.speed = 520f;
            wind.life = 2f;
            // Unlike the basic shots it pierces and multi-hits, with total damage capped by
            // maxDamage 30, much as the boomerangs are capped at 15.
            wind.pierce = true;
            wind.multiHit = true;
            wind.maxDamage = 30f;
            wind.faceVelocity = false;
            wind.KillOffscreen = false;
            wind.DeathSheet = "altex_tornado_end";
            wind.DamageSource = DamageDealer.DamageSource.Super;
            new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(wind);
            Shake();
        }

        // --- wiring ----------------------------------------------------------------------

        /// <summary>Keyed by the weapon's class.</summary>
        public static readonly Dictionary<Type, Action<AbstractLevelWeapon>> ByWeapon = new Dictionary<Type, Action<AbstractLevelWeapon>>
        {
            { typeof(WeaponPeashot), Peashooter },
            { typeof(WeaponSpread), Spread },
            { typeof(WeaponHoming), Chaser },
            { typeof(WeaponBouncer), Lobber },
            { typeof(WeaponCharge), Charge },
            { typeof(WeaponBoomerang), Roundabout },
            { typeof(WeaponCrackshot), Crackshot },
            { typeof(WeaponWideShot), Converge },
            { typeof(WeaponUpshot), Twistup }
        };

        public static void Apply(Harmony h)
        {
            // Finds Prefix by name as a private static method. Renaming it or making it public
            // would make GetMethod return null.
            var prefix = new HarmonyMethod(typeof(AltEx).GetMethod("Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));
            // Each key type gets its own fireEx patched with the same prefix, so a new move needs
            // only a new ByWeapon entry for a type that declares fireEx.
            foreach (Type t in ByWeapon.Keys)
                h.Patch(AccessTools.Method(t, "fireEx"), prefix, null, null);
        }

        // every weapon's fireEx creates its own pieces and hands one back. An answered move
        // skips the original and answers with null instead
        private static bool Prefix(AbstractLevelWeapon __instance, ref AbstractProjectile __result)
        {
            Action<AbstractLevelWeapon> alt;
            // GetType gives the exact runtime type, so a subclass of a mapped weapon is not found
            // and keeps its own EX.
            if (!Active(__instance) || !ByWeapon.TryGetValue(__instance.GetType(), out alt)) return true;
            // A failing move is logged and still counts as answered: the original EX does not run.
            try { alt(__instance); }
            catch (Exception e) { Plugin.Log.LogError("alt EX failed: " + e); }
            // Callers of fireEx receive no projectile for an answered EX.
            __result = null;
            return false;
        }
    }
}

/*
 * Defines a rapid-fire weapon whose basic shot spawns a TrackerOrb at the gun every 0.4 s and
 * whose EX fires a single OrbComet from the EX position.
 */
using UnityEngine;

namespace CupheadArsenal
{
    // Hold shoot, and a tracker orb spawns at the gun every 0.4s.
    //
    // EX: a single aimed comet that pops when it dies.
    public class TrackerOrbWeapon : ModWeapon
    {
        protected override bool rapidFire { get { return true; } }
        /// <summary>
        /// The manager gets the interval, 1 / 2.5 = 0.4 s between shots.
        /// </summary>
        protected override float rapidFireRate { get { return 1f / FireRate; } }

        public const float FireRate = 2.5f;     // 0.4s

        public const float Damage = 45f;
        public const float ExDamage = 50f;
        public const float ExSpeed = 750f;
        public const float ExRange = 1500f;

        protected override AbstractProjectile FireBasic()
        {
            AudioManager.Play("player_weapon_charge_start");
            TrackerOrb.Spawn(this, BulletPos);
            // The orb is not returned, so the caller receives no projectile.
            return null;
        }

        protected override AbstractProjectile FireEx()
        {
            AudioManager.Play("player_weapon_charge_full_fireball");

            OrbComet o = ModProjectile.Spawn<OrbComet>("orbex_fly", ExPos, BulletRot, BulletScale, 40f);
            o.Setup(player, ExDamage, 10000f);
            o.DeathSheet = "orbex_pop";
            o.speed = ExSpeed;
            o.range = ExRange;

            // The comet is marked as EX and hooked to the weapon's damage event.
            TrackEx(o);
            Hook(o);
            return o;
        }
    }
}

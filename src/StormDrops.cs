/*
 * Maps the held weapon to the StormDrop the storm cloud rains down, building a new object on every
 * call so the caller owns it. Unlisted weapons get a plain pea.
 */
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>How each weapon's bullets look and fly, and how much of them there are.</summary>
    public static class StormDrops
    {
        /// <summary>
        /// Raw weapon values, kept as ints so they can be used as case labels in a switch on the
        /// weapon cast to int.
        /// </summary>
        const int Spread = 1456773649;
        const int Chaser = 1460621839;
        const int Lobber = 1467024095;
        const int Charge = 1466416941;
        const int Roundabout = 1466518900;
        const int Crackshot = 1614768724;
        const int Converge = 1487081743;
        const int Twistup = 1568276855;
        /// <summary>
        /// The mod's own weapons, taken from ArsenalIds.
        /// </summary>
        const int BoomerangGun = (int)ArsenalIds.Boomerang;
        const int FlameGun = (int)ArsenalIds.Flame;
        const int InkGun = (int)ArsenalIds.Ink;
        const int CorkGun = (int)ArsenalIds.Cork;
        const int OrbGun = (int)ArsenalIds.Orb;

        public static StormDrop For(Weapon w)
        {
            switch ((int)w)
            {
                // three small pellets in one bunch, tap damage
                case Spread:
                    return new StormDrop { sheet = "altex_pellet", death = "altex_pellet_pop",
                        count = 3, fan = 14f, damage = 1.6f, scale = 0.9f };
                // a star that reaches for a shape
                case Chaser:
                    return new StormDrop { sheet = "altex_star", death = "altex_star_pop",
                        homing = 260f, face = false, spin = 500f, speed = 800f, scale = 0.6f };
                // bombs: each one pops where it lands
                case Lobber:
                    // Direct hits deal nothing; the cloud gives exploding drops a blast of 8.4
                    // damage and radius 80 when they die. The drop lands after one bounce.
                    return new StormDrop { sheet = "altex_bomb", interval = 0.24f, damage = 0f,
                        explode = true, gravity = 1800f, speed = 300f, bounces = 1,
                        face = false, spin = -300f, scale = 0.45f, radius = 26f };
                // heavy lances, half as often
                case Charge:
                    // An interval of 0.24 drops a lance half as often as the default 0.12. Its hit
                    // radius becomes 26 × 0.45 / 0.7 ≈ 16.7.
                    return new StormDrop { sheet = "altex_lance_start", death = "altex_lance_hit",
                        interval = 0.24f, damage = 8.4f, scale = 0.45f, radius = 26f };
                // the boomerang keeps spinning end over end on its way down
                case Roundabout:
                    return new StormDrop { sheet = "altex_rang", death = "boomerang_catch",
                        face = false, spin = 900f, scale = 0.75f };
                case Crackshot:
                    return new StormDrop { sheet = "altex_crystal", death = "altex_shard_pop",
                        scale = 0.7f };
                case Converge:
                    return new StormDrop { sheet = "altex_shard", death = "altex_laser_hit",
                        tint = new Color(0.9f, 1f, 0.35f), scale = 1.1f, speed = 1600f };
                case Twistup:
                    return new StormDrop { sheet = "altex_pea", death = "altex_pea_pop",
                        tint = new Color(0.55f, 1f, 0.75f), scale = 0.6f };
                case BoomerangGun:
                    return new StormDrop { sheet = "boomerang_fly", death = "boomerang_hit",
                        face = false, spin = 900f, scale = 0.6f };
                case FlameGun:
                    return new StormDrop { sheet = "flame_nozzle", death = "flame_hit",
                        scale = 0.8f, speed = 1000f };
                case InkGun:
                    return new StormDrop { sheet = "altex_pea", death = "ink_splat",
                        tint = new Color(0.45f, 0.4f, 1f), scale = 0.65f };
                case CorkGun:
                    // Falls under gravity and bounces once, much like a lobbed cork.
                    return new StormDrop { sheet = "cork_fly", death = "cork_pop",
                        bounces = 1, gravity = 1400f, speed = 700f, scale = 0.8f };
                case OrbGun:
                    return new StormDrop { sheet = "orb_idle", death = "orb_pop",
                        face = false, scale = 0.8f };
                // Covers the peashot and any weapon not listed above.
                default:
                    return new StormDrop { sheet = "altex_pea", death = "altex_pea_pop", scale = 0.6f };
            }
        }
    }
}

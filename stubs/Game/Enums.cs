// Plain stand-in for the game's own enums and small value types (ids of players, weapons, charms,
// supers, levels and scenes). Only the names the plug-in uses are the game's; the rest are plain.

public enum PlayerId
{
    PlayerOne = 0,
    PlayerTwo = 1,
    // 2 is left free: the plug-in's partner takes it.
    Any = 3,
    None = 4,
}

public enum PlayerMode
{
    Level,
    Map,
    Plane,
}

public enum Weapon
{
    level_weapon_peashot = 1456773641,
    weapon_spread = 1456773649,
    weapon_homing = 1460621839,
    weapon_bouncer = 1467024095,
    weapon_charge = 1466416941,
    weapon_boomerang = 1466518900,
    weapon_crackshot = 1614768724,
    weapon_wideshot = 1487081743,
    weapon_upshot = 1568276855,
    None = int.MaxValue,
}

public enum Charm
{
    charm_health_up_1 = 1460832742,
    charm_health_up_2 = 1460880866,
    charm_base_3 = 1461001046,
    charm_base_4 = 1487051212,
    charm_base_5 = 1500641115,
    charm_base_6 = 1500621999,
    charm_chalice = 1522153206,
    charm_dlc_2 = 1569309672,
    charm_dlc_3 = 1568891766,
    charm_dlc_4 = 1569242756,
    None = int.MaxValue,
}

public enum Super
{
    super_beam = 1456815409,
    super_invincible = 1495012282,
    super_blast = 1467617939,
    super_chalice_1 = 1550226058,
    super_chalice_2 = 1550562928,
    super_chalice_3 = 1529501404,
    None = int.MaxValue,
}

public enum Levels
{
    Test = 0,
    Mausoleum = 1,
    // The one level the plug-in names by number.
    Chalice = 1573044456,
}

public enum Scenes
{
    scene_title,
    scene_slot_select,
    scene_map_world_1,
    scene_map_world_2,
    scene_map_world_3,
    scene_map_world_4,
    scene_level,
    scene_shop,
}

public enum ItemType
{
    Weapon,
    Charm,
}

public enum CollisionPhase
{
    Enter,
    Stay,
    Exit,
}

// A direction of -1, 0 or 1 on each axis.
public struct Trilean2
{
    public int x;
    public int y;

    public Trilean2(int x, int y)
    {
        this.x = x < 0 ? -1 : x > 0 ? 1 : 0;
        this.y = y < 0 ? -1 : y > 0 ? 1 : 0;
    }

    public override string ToString() => "(" + x + ", " + y + ")";
}

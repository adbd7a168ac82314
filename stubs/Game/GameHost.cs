// Plain stand-in-only entry points for a host or test driving the game: reset the world, open a
// level (the arena, its enemy, HUD and players), press the pads, cause a parry.
// Tags the arena uses: "Ground", "Wall", "Ceiling", "Enemy", "Player".
using UnityEngine;

public static partial class GameHost
{
    public static readonly Vector2 PlayerOneStart = new Vector2(-400f, 0f);
    public static readonly Vector2 PlayerTwoStart = new Vector2(-500f, 0f);
    public static readonly Vector2 EnemySize = new Vector2(200f, 300f);
    public const float EnemyX = 400f;

    // What the level being opened is; Level.Awake reads them before PartialInit.
    internal static Levels PendingLevel = Levels.Test;
    internal static Level.Mode PendingMode = Level.Mode.Normal;

    // The enemy of the open level.
    public static DamageReceiver Enemy { get; private set; }

    // G2's part: the save data and the other meta classes.
    static partial void ResetMeta();

    // A clean world: the engine's, every static of the game, a fresh save.
    public static void Reset()
    {
        Engine.Reset();
        Level.ClearStatics();
        PlayerManager.Reset();
        PauseManager.state = PauseManager.State.Unpaused;
        AudioManager.Clear();
        Vibrator.Calls.Clear();
        CupheadLevelCamera.Clear();
        LevelHUD.Clear();
        MeterScoreTracker.Clear();
        Enemy = null;
        PendingLevel = Levels.Test;
        PendingMode = Level.Mode.Normal;
        ResetMeta();
    }

    public static Level OpenLevel(Levels level = Levels.Test, Level.Mode mode = Level.Mode.Normal)
    {
        return OpenLevel<Level>(level, mode);
    }

    // Leaves the scene (objects not kept with DontDestroyOnLoad go), then builds the arena:
    // camera, level of type T, floor, walls and ceiling, one enemy, the HUD and the players from
    // the save's loadouts, and starts the level.
    public static T OpenLevel<T>(Levels level, Level.Mode mode) where T : Level
    {
        LeaveScene();
        PauseManager.state = PauseManager.State.Unpaused;
        Level.ScoringData = new LevelScoringData();

        var cam = new GameObject("Main Camera");
        cam.transform.position = new Vector3(0f, 0f, -10f);
        var camera = cam.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = CupheadLevelCamera.HalfHeight;
        cam.AddComponent<CupheadLevelCamera>();

        PendingLevel = level;
        PendingMode = mode;
        var levelGo = new GameObject("Level");
        T lvl = levelGo.AddComponent<T>();

        // Floor, walls and ceiling, each 200 thick, just outside the playing field.
        Solid("Ground", "Ground", new Vector2(0f, lvl.Ground - 100f), new Vector2(lvl.Right - lvl.Left + 800f, 200f));
        Solid("Wall_Left", "Wall", new Vector2(lvl.Left - 100f, 0f), new Vector2(200f, 2000f));
        Solid("Wall_Right", "Wall", new Vector2(lvl.Right + 100f, 0f), new Vector2(200f, 2000f));
        Solid("Ceiling", "Ceiling", new Vector2(0f, lvl.Ceiling + 100f), new Vector2(lvl.Right - lvl.Left + 800f, 200f));

        var enemy = new GameObject("Enemy");
        enemy.tag = "Enemy";
        enemy.transform.position = new Vector3(EnemyX, lvl.Ground + EnemySize.y * 0.5f, 0f);
        var box = enemy.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = EnemySize;
        enemy.AddComponent<SpriteRenderer>();
        Enemy = enemy.AddComponent<DamageReceiver>();
        Enemy.type = DamageReceiver.Type.Enemy;

        LevelHUD hud = LevelHUD.Build();

        AbstractPlayerController.Create(PlayerId.PlayerOne, new Vector2(PlayerOneStart.x, lvl.Ground), lvl.playerMode);
        if (PlayerManager.Multiplayer)
            AbstractPlayerController.Create(PlayerId.PlayerTwo, new Vector2(PlayerTwoStart.x, lvl.Ground), lvl.playerMode);

        hud.LevelInit();
        lvl.StartLevel();
        return lvl;
    }

    private static void Solid(string name, string tag, Vector2 center, Vector2 size)
    {
        var go = new GameObject(name);
        go.tag = tag;
        go.transform.position = center;
        go.AddComponent<BoxCollider2D>().size = size;
    }

    // ---- pads ----

    public static void Press(PlayerId player, int action)
    {
        Rewired.Player p = PlayerManager.GetPlayerInput(player);
        if (p != null) p.Press(action);
    }

    public static void Release(PlayerId player, int action)
    {
        Rewired.Player p = PlayerManager.GetPlayerInput(player);
        if (p != null) p.Release(action);
    }

    public static void SetAxis(PlayerId player, int axis, float value)
    {
        Rewired.Player p = PlayerManager.GetPlayerInput(player);
        if (p != null) p.SetAxis(axis, value);
    }

    // ---- what the game's own flow would cause ----

    // The player parries a pink object.
    public static void Parry(PlayerId player)
    {
        AbstractPlayerController p = PlayerManager.GetPlayer(player);
        if (p != null && p.stats != null) p.stats.SuperChangedFromParry(1f);
    }
}

// Plain stand-in for the game's level: the current level, its mode and bounds, the timeline that
// counts damage dealt to the enemy (reaching its health wins), the win (results screen) and the
// loss when every human player is down.
using UnityEngine;

// What the results screen scores.
public class LevelScoringData
{
    public int superMeterUsed;
    public int numTimesHit;
    public int numParries;
    public float time;
}

public class Level : MonoBehaviour
{
    public enum Mode { Easy, Normal, Hard }

    // The enemy's health and the damage dealt to it so far.
    public class Timeline
    {
        public float health;
        public float damage;

        public Timeline(float health) { this.health = health; }
    }

    public const float EnemyHealth = 100000f;

    public static Level Current { get; private set; }
    public static bool IsTowerOfPower { get; set; }
    public static bool IsChessBoss { get; set; }
    public static LevelScoringData ScoringData { get; set; }

    public Mode mode { get; set; } = Mode.Normal;
    public bool[] BlockChaliceCharm { get; set; } = new bool[2];
    public Levels CurrentLevel { get; set; }
    public PlayerMode playerMode { get; set; } = PlayerMode.Level;
    public Timeline timeline { get; set; }

    public bool Started { get; private set; }
    public bool Ending { get; protected set; }
    public bool Won { get; private set; }

    // The arena: walls at Left and Right, the floor's top at Ground, the ceiling's bottom at Ceiling.
    public float Left { get; set; } = -640f;
    public float Right { get; set; } = 640f;
    public float Ground { get; set; } = -280f;
    public float Ceiling { get; set; } = 360f;

    protected virtual void Awake()
    {
        Current = this;
        mode = GameHost.PendingMode;
        CurrentLevel = GameHost.PendingLevel;
        PartialInit();
    }

    protected virtual void Start() { }

    protected virtual void PartialInit()
    {
        timeline = new Timeline(EnemyHealth);
    }

    private void FixedUpdate()
    {
        if (Started && !Ending && ScoringData != null) ScoringData.time += CupheadTime.FixedDelta;
    }

    // The players take control.
    public void StartLevel()
    {
        Started = true;
        foreach (AbstractPlayerController p in PlayerManager.GetAllPlayers())
        {
            var lp = p as LevelPlayerController;
            if (lp != null) lp.LevelStart();
        }
    }

    // The enemy's receiver reports each hit here.
    internal void OnEnemyDamaged(float damage)
    {
        if (timeline == null) return;
        timeline.damage += damage;
        if (!Ending && timeline.damage >= timeline.health) zHack_OnWin();
    }

    public bool AllowDjimmi()
    {
        return !IsTowerOfPower && !IsChessBoss;
    }

    // The win: the level ends and the results screen comes up.
    public void zHack_OnWin()
    {
        if (Won) return;
        Ending = true;
        Won = true;
        OnWin();
        new GameObject("WinScreen").AddComponent<WinScreen>();
    }

    protected virtual void OnWin() { }

    // A human player is down; with none left standing the level is lost.
    public void OnPlayerDeath(PlayerStatsManager.DeathEvent e)
    {
        if (Ending) return;
        foreach (PlayerId id in new[] { PlayerId.PlayerOne, PlayerId.PlayerTwo })
        {
            AbstractPlayerController p = PlayerManager.GetPlayer(id);
            if (p != null && !p.IsDead) return;
        }
        Ending = true;
        AudioManager.Play("level_lose");
    }

    protected virtual void OnDestroy()
    {
        if (Current == this) Current = null;
    }

    internal static void ClearStatics()
    {
        Current = null;
        IsTowerOfPower = false;
        IsChessBoss = false;
        ScoringData = null;
    }
}

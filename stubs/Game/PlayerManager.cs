// Plain stand-in for the game's player registry: the players in play by id, each human player's
// pad (a Rewired player), co-op and character flags, and the global damage multiplier.
using System.Collections.Generic;

public static class PlayerManager
{
    private static Dictionary<int, AbstractPlayerController> players = new Dictionary<int, AbstractPlayerController>();
    private static readonly Dictionary<int, Rewired.Player> inputs = new Dictionary<int, Rewired.Player>();

    public static bool Multiplayer { get; set; }
    public static bool player1IsMugman { get; set; }
    public static bool[] playerWasChalice { get; set; } = new bool[2];
    public static float DamageMultiplier { get; set; } = 1f;

    // Players in play.
    public static int Count
    {
        get
        {
            int n = 0;
            foreach (AbstractPlayerController p in players.Values)
                if (p != null) n++;
            return n;
        }
    }

    internal static void Register(AbstractPlayerController p)
    {
        players[(int)p.id] = p;
    }

    public static AbstractPlayerController GetPlayer(PlayerId id)
    {
        AbstractPlayerController p;
        if (id == PlayerId.Any)
        {
            foreach (AbstractPlayerController q in players.Values)
                if (q != null && !q.IsDead) return q;
            return null;
        }
        return players.TryGetValue((int)id, out p) && p != null ? p : null;
    }

    public static IEnumerable<AbstractPlayerController> GetAllPlayers()
    {
        foreach (AbstractPlayerController p in new List<AbstractPlayerController>(players.Values))
            if (p != null) yield return p;
    }

    public static bool DoesPlayerExist(PlayerId id)
    {
        return GetPlayer(id) != null;
    }

    // The pad of a human player; one per id, kept across levels.
    public static Rewired.Player GetPlayerInput(PlayerId id)
    {
        if (id != PlayerId.PlayerOne && id != PlayerId.PlayerTwo) return null;
        Rewired.Player input;
        if (!inputs.TryGetValue((int)id, out input))
        {
            input = NewInput(id);
            inputs[(int)id] = input;
        }
        return input;
    }

    public static void ClearPlayers()
    {
        players.Clear();
    }

    internal static void Reset()
    {
        players.Clear();
        inputs.Clear();
        Multiplayer = false;
        player1IsMugman = false;
        // The plug-in may have widened the flags for its partner: keep the length.
        if (playerWasChalice == null) playerWasChalice = new bool[2];
        else System.Array.Clear(playerWasChalice, 0, playerWasChalice.Length);
        DamageMultiplier = 1f;
    }

    private static Rewired.Player NewInput(PlayerId id)
    {
        return new Rewired.Player((int)id);
    }
}

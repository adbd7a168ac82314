// Plain stand-in for the game's small services: its scaled clock (CupheadTime), the pause switch,
// the audio and rumble calls (recorded, nothing plays), the animation-pause helper and the
// EX/super damage score tracker.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PauseManager
{
    public enum State { Unpaused, Paused }

    public static State state = State.Unpaused;

    public static void Pause() { state = State.Paused; }
    public static void Unpause() { state = State.Unpaused; }
}

// The game's clock: the engine's time, stopped while the game is paused.
public static class CupheadTime
{
    public static float Delta => PauseManager.state == PauseManager.State.Paused ? 0f : Time.deltaTime;
    public static float FixedDelta => PauseManager.state == PauseManager.State.Paused ? 0f : Time.fixedDeltaTime;

    // Waits the given seconds of game time (stands still while paused).
    public static IEnumerator WaitForSeconds(MonoBehaviour owner, float seconds)
    {
        float t = 0f;
        while (t < seconds)
        {
            yield return null;
            t += Delta;
        }
    }
}

public static class AudioManager
{
    public enum Snapshots { player_super_beam, player_super_beam_dark }

    // Every sound name asked for, in order; loops that are running now.
    public static readonly List<string> Played = new List<string>();
    public static readonly HashSet<string> Loops = new HashSet<string>();
    public static string Snapshot;
    public static float BGMPitch = 1f;

    public static void Play(string key) { Played.Add(key); }
    public static void PlayLoop(string key) { Played.Add(key); Loops.Add(key); }
    public static void Stop(string key) { Loops.Remove(key); }
    public static void HandleSnapshot(string snapshot, float time) { Snapshot = snapshot; }
    public static void SnapshotReset(string sceneName, float time) { Snapshot = null; }
    public static void ChangeBGMPitch(float pitch, float time) { BGMPitch = pitch; }

    internal static void Clear()
    {
        Played.Clear();
        Loops.Clear();
        Snapshot = null;
        BGMPitch = 1f;
    }
}

// Pad rumble: nothing shakes, each call is recorded.
public static class Vibrator
{
    public struct Call
    {
        public PlayerId player;
        public float amount;
        public float time;
        public bool stop;
    }

    public static readonly List<Call> Calls = new List<Call>();

    public static void Vibrate(float amount, float time, PlayerId player)
    {
        Calls.Add(new Call { player = player, amount = amount, time = time });
    }

    public static void StopVibrating(PlayerId player)
    {
        Calls.Add(new Call { player = player, stop = true });
    }
}

// Stops an object's animator while the game (or just this object) is paused; IgnoreGlobal keeps
// it playing through both.
public class AnimationHelper : MonoBehaviour
{
    public bool IgnoreGlobal;
    public bool LocalPaused;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (animator != null)
            animator.enabled = IgnoreGlobal || (PauseManager.state != PauseManager.State.Paused && !LocalPaused);
    }
}

// Counts the damage that EX and super attacks deal, for the results screen.
public class MeterScoreTracker
{
    public enum Type { Ex, Super }

    private static readonly Dictionary<Type, float> totals = new Dictionary<Type, float>();

    private readonly Type type;

    public MeterScoreTracker(Type type)
    {
        this.type = type;
    }

    public static float Total(Type type)
    {
        float v;
        return totals.TryGetValue(type, out v) ? v : 0f;
    }

    public void Add(AbstractProjectile projectile)
    {
        if (projectile != null) projectile.OnDealDamageEvent += Count;
    }

    public void Add(DamageDealer dealer)
    {
        if (dealer != null) dealer.OnDealDamage += Count;
    }

    private void Count(float damage, DamageReceiver receiver, DamageDealer dealer)
    {
        totals[type] = Total(type) + damage;
    }

    internal static void Clear() { totals.Clear(); }
}

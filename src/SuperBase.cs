using System;
using System.Collections;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Base for playable supers: a coroutine that poses the player (BeginPose), lets the
    /// level run again (Unfreeze) and restores everything on the way out (Release).
    /// </summary>
    public abstract class ModSuper : MonoBehaviour
    {
        public LevelPlayerController player;
        public LevelPlayerWeaponManager wm;

        protected Animator anim;
        protected AnimationHelper animHelper;
        protected SpriteRenderer playerSprite;

        /// <summary>
        /// Maps each player to the super now running for them; a new Start for the same player
        /// overwrites the entry, and OnDestroy removes it only if it still points at itself.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<LevelPlayerController, ModSuper> running =
            new System.Collections.Generic.Dictionary<LevelPlayerController, ModSuper>();

        /// <summary>
        /// Filled elsewhere; StartSuperPatch runs a mod super only when its id has an entry here,
        /// and Start throws on an id without one.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<Super, Type> Types =
            new System.Collections.Generic.Dictionary<Super, Type>();

        private bool released;

        protected abstract IEnumerator Run();

        /// <summary>
        /// True from Start until Release, so the EX patches stop blocking as soon as the pose is
        /// undone, even before the object is destroyed.
        /// </summary>
        public static bool IsPosing(LevelPlayerController p)
            => p != null && running.TryGetValue(p, out var s) && s != null && !s.released;

        public static void Start(Super super, LevelPlayerController player, LevelPlayerWeaponManager wm)
        {
            var go = new GameObject($"super_{super}");
            var s = (ModSuper)go.AddComponent(Types[super]);
            s.player = player;
            s.wm = wm;
            s.anim = player.animator;
            s.animHelper = player.GetComponent<AnimationHelper>();
            s.playerSprite = player.animationController.spriteRenderer;
            // Registered before the coroutine starts, so IsPosing is already true during the first
            // frame of Run.
            running[player] = s;
            s.StartCoroutine(s.Run());
        }

        // ----- lifecycle -----

        /// <summary>Freeze the level, keep the player animating, play the first given state it has.</summary>
        protected void BeginPose(params string[] states)
        {
            // Pausing first freezes the level; clearing IgnoreGlobal below then lets the player's
            // own animation keep running through the pause.
            PauseManager.Pause();
            AudioManager.HandleSnapshot(AudioManager.Snapshots.player_super_beam.ToString(), 0.2f);
            AudioManager.ChangeBGMPitch(1.3f, 1.5f);
            if (animHelper != null) animHelper.IgnoreGlobal = true;
            if (playerSprite != null) playerSprite.enabled = true;
            // Falls through the names in order, so a state missing from this animator is skipped
            // rather than played.
            Play(states);
        }

        /// <summary>Play the first of the given states that any animator layer has.</summary>
        protected void Play(params string[] states)
        {
            if (anim == null) return;
            foreach (var state in states)
            {
                int hash = Animator.StringToHash(state);
                for (int layer = 0; layer < anim.layerCount; layer++)
                {
                    if (anim.HasState(layer, hash))
                    {
                        anim.Play(hash, layer, 0f);
                        // Stops at the first state any layer has; later names and layers are never
                        // tried.
                        return;
                    }
                }
            }
        }

        /// <summary>Start the level again but keep the player paused.</summary>
        protected void Unfreeze()
        {
            PauseManager.Unpause();
            AudioManager.HandleSnapshot(AudioManager.Snapshots.player_super_beam_dark.ToString(), 0.2f);
            // Order matters: Unpause starts everything, then PauseAll stops this player again so
            // only the level moves.
            player.PauseAll();
            if (playerSprite != null) playerSprite.enabled = true;
        }

        /// <summary>Undo the pose and end the super; runs once.</summary>
        protected void Release()
        {
            // Run calls Release and then Destroy, whose OnDestroy calls it again; this flag makes
            // the second call do nothing.
            if (released) return;
            released = true;

            // Unpauses only if the pose is still frozen, so a super released after Unfreeze
            // doesn't unpause a pause menu or start one.
            if (PauseManager.state == PauseManager.State.Paused) PauseManager.Unpause();
            AudioManager.SnapshotReset(SceneLoader.SceneName, 1f);
            AudioManager.ChangeBGMPitch(1f, 2f);
            if (animHelper != null) animHelper.IgnoreGlobal = false;

            if (player != null)
            {
                // Only this player, not every player in the level.
                player.UnpauseAll(false);
                // Hands control back to the weapon manager so its own super-ending state is
                // cleared; skipped with the player if the player was destroyed.
                wm.EndSuperFromSuper();
                Play("Idle");
            }
        }

        protected virtual void OnDestroy()
        {
            Release();
            // Removes the entry only if it is still this instance, so a newer super started for
            // the same player stays registered.
            if (player != null && running.TryGetValue(player, out var s) && s == this) running.Remove(player);
        }

        // ----- helpers -----

        protected static IEnumerator Wait(float seconds)
        {
            float t = 0;
            while (t < seconds)
            {
                // Counts scaled time, so the wait stands still while Time.timeScale is zero.
                t += Time.deltaTime;
                yield return null;
            }
        }

        protected IEnumerator Move(Vector3 to, float seconds, Func<float, float> ease)
        {
            Vector3 from = player.transform.position;
            float t = 0;
            while (t < seconds)
            {
                t += Time.deltaTime;
                // Ease gets a 0..1 fraction; LerpUnclamped lets an ease overshoot, and the last
                // line lands exactly on the target.
                player.transform.position = Vector3.LerpUnclamped(from, to, ease(Mathf.Clamp01(t / seconds)));
                yield return null;
            }
            player.transform.position = to;
        }

        /// <summary>
        /// Highest ground surface under (or at) p. Walks RaycastAll rather than trusting the
        /// first hit, so a surface above p doesn't count.
        /// </summary>
        public static float GroundBelow(Vector2 p, float maxDown = 900f)
        {
            float best = float.NegativeInfinity;
            // Starts 5 units above p so ground level with p is still hit by the ray.
            foreach (var h in Physics2D.RaycastAll(p + Vector2.up * 5f, Vector2.down, maxDown))
            {
                if (h.collider == null || !h.collider.CompareTag("Ground")) continue;
                // Keeps the highest ground hit at or up to 5 above p; for p.y 100, hits at 40 and
                // 90 give 90, and one at 200 is ignored.
                if (h.point.y > best && h.point.y <= p.y + 5f) best = h.point.y;
            }
            // Nothing hit: fall back to the level's floor.
            if (float.IsNegativeInfinity(best) && Level.Current != null) best = Level.Current.Ground;
            // Still negative infinity when nothing is hit and no level is loaded.
            return best;
        }
    }

    /// <summary>
    /// Runs a mod super in place of the game's own. A blocked summon spends nothing and
    /// fires EX instead when it can.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(LevelPlayerWeaponManager), "StartSuper")]
    internal static class StartSuperPatch
    {
        static bool Prefix(LevelPlayerWeaponManager __instance)
        {
            var p = __instance.GetComponent<LevelPlayerController>();
            var loadout = p.stats.Loadout;
            // Returns true to let the game's own StartSuper run for anything that isn't a
            // registered mod super.
            if (loadout == null || !Ids.IsMod(loadout.super) || !ModSuper.Types.ContainsKey(loadout.super))
                return true;

            var t = HarmonyLib.Traverse.Create(__instance);

            if (SummonGate.Blocked(p, loadout.super))
            {
                // Refused: don't eat the meter for nothing, and if she can afford EX
                // instead, fire that.
                if (p.stats.CanUseEx && t.Field("ex").Property("Able").GetValue<bool>())
                    t.Method("StartEx").GetValue();
                // Skipping the original keeps the meter full; OnSuper below, which spends it,
                // never runs on this path.
                return false;
            }

            // Start the super as the game does, then run ours.
            t.Method("EndBasic").GetValue();
            __instance.UpdateAim();
            p.stats.OnSuper();
            // Adds to the level's super-meter score as the game's super does.
            if (Level.ScoringData != null) Level.ScoringData.superMeterUsed += 5;
            t.Field("OnSuperStart").GetValue<Action>()?.Invoke();

            // Runs after OnSuperStart so listeners see the super begin before the pose freezes the
            // level.
            ModSuper.Start(loadout.super, p, __instance);
            return false;
        }
    }

    /// <summary>No EX fires while a mod super poses.</summary>
    [HarmonyLib.HarmonyPatch(typeof(LevelPlayerWeaponManager), "_WeaponFireEx")]
    internal static class NoExDuringSuperFire
    {
        static bool Prefix(LevelPlayerWeaponManager __instance)
            => !ModSuper.IsPosing(__instance.GetComponent<LevelPlayerController>());
    }

    /// <summary>No EX ends while a mod super poses.</summary>
    [HarmonyLib.HarmonyPatch(typeof(LevelPlayerWeaponManager), "_WeaponEndEx")]
    internal static class NoExDuringSuperEnd
    {
        static bool Prefix(LevelPlayerWeaponManager __instance)
            => !ModSuper.IsPosing(__instance.GetComponent<LevelPlayerController>());
    }
}

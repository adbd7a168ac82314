using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Button and axis input for a Rewired player that we feed ourselves.
    /// </summary>
    public interface IInputSource
    {
        bool? Button(int action);
        bool? ButtonDown(int action);
        bool? ButtonUp(int action);
        float? Axis(int action);
    }

    internal static class Actions
    {
        public const int MoveX = 0, MoveY = 1, Jump = 2, Shoot = 3, Super = 4,
                         Lock = 6, Dash = 7;
    }

    /// <summary>Buttons held from code, with their press and release edges.</summary>
    public class VirtualPad : IInputSource
    {
        private class ButtonState { public bool held, seen, tap; public float seenFixed, upAt = -1; public int seenFrame; }
        private readonly Dictionary<int, ButtonState> buttons = new Dictionary<int, ButtonState>();
        public float x, y;

        public void Set(int action, bool held)
        {
            if (!buttons.TryGetValue(action, out var s)) buttons[action] = s = new ButtonState();
            // A new press clears the old release and readies a fresh down edge.
            if (held && !s.held) { s.seen = false; s.upAt = -1; }
            // A release is stamped with the fixed time it happened at.
            if (!held && s.held) { s.upAt = Time.fixedTime; }
            s.held = held;
            s.tap = false;
        }

        // A tap is a press that lets go by itself once the fixed step after the one that read it begins.
        public void Tap(int action) { Set(action, true); buttons[action].tap = true; }

        private bool Find(int a, out ButtonState s)
        {
            if (buttons.TryGetValue(a, out s) && s.tap && s.seen && Time.fixedTime > s.seenFixed) Set(a, false);
            return s != null;
        }

        public bool? Button(int a) => Find(a, out var s) && s.held;

        public bool? ButtonDown(int a)
        {
            // A button that was never set or is released never reports down.
            if (!Find(a, out var s) || !s.held) return false;
            if (!s.seen)
            {
                s.seen = true;
                s.seenFixed = Time.fixedTime;
                s.seenFrame = Time.frameCount;
                return true;
            }
            // A press stays "down" for every read within the step or frame it was first seen in.
            return Time.inFixedTimeStep
                ? Time.fixedTime == s.seenFixed
                : !Time.inFixedTimeStep && Time.frameCount == s.seenFrame;
        }

        public bool? ButtonUp(int a)
            => Find(a, out var s) && s.upAt >= 0
               // A release counts for about one fixed step.
               && Time.fixedTime - s.upAt < 0.021f;

        public float? Axis(int a)
        {
            switch (a)
            {
                case Actions.MoveX: return x;
                case Actions.MoveY: return y;
                // Every axis but the two movement axes reads as zero.
                default: return 0;
            }
        }
    }

    /// <summary>
    /// Answers the Rewired player's reads from a source of ours: a source mapped to that player
    /// first, then, in the test profile, the scripted VirtualInput for the human players. A null
    /// answer leaves the read to Rewired.
    /// </summary>
    public static class InputPatches
    {
        public static readonly Dictionary<Rewired.Player, IInputSource> Sources = new Dictionary<Rewired.Player, IInputSource>();

        private static bool Answer<T>(T? value, ref T result) where T : struct
        {
            if (value == null) return true;
            result = value.Value;
            return false;
        }

        private static IInputSource Source(Rewired.Player p)
            => Sources.TryGetValue(p, out var s) ? s : null;

        // The partner's input is never a human's, so scripted input leaves her alone.
        private static bool Scripted(Rewired.Player p)
            => Plugin.TestCommands && !ReferenceEquals(p, Helper.Input);

        [HarmonyPatch(typeof(Rewired.Player), nameof(Rewired.Player.GetButton))]
        private static class ButtonPatch
        {
            static bool Prefix(Rewired.Player __instance, int actionId, ref bool __result)
                => Answer(Source(__instance)?.Button(actionId) ?? (Scripted(__instance) ? VirtualInput.GetButton(actionId) : null), ref __result);
        }

        [HarmonyPatch(typeof(Rewired.Player), nameof(Rewired.Player.GetButtonDown))]
        private static class ButtonDownPatch
        {
            static bool Prefix(Rewired.Player __instance, int actionId, ref bool __result)
                => Answer(Source(__instance)?.ButtonDown(actionId) ?? (Scripted(__instance) ? VirtualInput.GetButtonDown(actionId) : null), ref __result);
        }

        [HarmonyPatch(typeof(Rewired.Player), nameof(Rewired.Player.GetButtonUp))]
        private static class ButtonUpPatch
        {
            static bool Prefix(Rewired.Player __instance, int actionId, ref bool __result)
                => Answer(Source(__instance)?.ButtonUp(actionId) ?? (Scripted(__instance) ? VirtualInput.GetButtonUp(actionId) : null), ref __result);
        }

        [HarmonyPatch(typeof(Rewired.Player), nameof(Rewired.Player.GetAxis))]
        private static class AxisPatch
        {
            static bool Prefix(Rewired.Player __instance, int actionId, ref float __result)
                => Answer(Source(__instance)?.Axis(actionId) ?? (Scripted(__instance) ? VirtualInput.GetAxis(actionId) : null), ref __result);
        }

        [HarmonyPatch(typeof(Rewired.Player), nameof(Rewired.Player.GetAnyButtonDown))]
        private static class AnyButtonPatch
        {
            static bool Prefix(Rewired.Player __instance, ref bool __result)
                => Answer(Scripted(__instance) && VirtualInput.AnyPressed ? true : (bool?)null, ref __result);
        }
    }
}

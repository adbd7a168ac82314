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
        private class B { public bool held, seen; public float seenFixed, upAt = -1; public int seenFrame; }
        private readonly Dictionary<int, B> b = new Dictionary<int, B>();
        public float x, y;

        public void Set(int action, bool held)
        {
            if (!b.TryGetValue(action, out var s)) b[action] = s = new B();
            // A new press clears the old release and readies a fresh down edge.
            if (held && !s.held) { s.seen = false; s.upAt = -1; }
            // A release is stamped with the fixed time it happened at.
            if (!held && s.held) { s.upAt = Time.fixedTime; }
            s.held = held;
        }

        public void Tap(int action) => Set(action, true);

        public bool? Button(int a) => b.TryGetValue(a, out var s) && s.held;

        public bool? ButtonDown(int a)
        {
            // A button that was never set or is released never reports down.
            if (!b.TryGetValue(a, out var s) || !s.held) return false;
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
            => b.TryGetValue(a, out var s) && s.upAt >= 0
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
}

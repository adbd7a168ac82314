// Plain stand-in for the input library's Player: per-action pad state fed by the host through
// the stand-in-only Press/Release/SetAxis.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        class Pad { public bool held; public int pressFrame = int.MinValue, releaseFrame = int.MinValue; public float axis; }

        public int id;
        public string name;
        // Null on a Player made without its constructor; only the reads below touch it.
        readonly Dictionary<int, Pad> pads = new Dictionary<int, Pad>();

        public Player() { }
        public Player(int id, string name = null) { this.id = id; this.name = name ?? ("Player" + id); }

        Pad Get(int actionId)
        {
            if (!pads.TryGetValue(actionId, out var p)) pads[actionId] = p = new Pad();
            return p;
        }

        // A press or release counts as "down"/"up" for the frame it happened in and the next.
        static bool Fresh(int frame) => frame != int.MinValue && Time.frameCount <= frame + 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetButton(int actionId) => pads.TryGetValue(actionId, out var p) && p.held;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetButtonDown(int actionId) => pads.TryGetValue(actionId, out var p) && p.held && Fresh(p.pressFrame);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetButtonUp(int actionId) => pads.TryGetValue(actionId, out var p) && !p.held && Fresh(p.releaseFrame);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetAxis(int actionId) => pads.TryGetValue(actionId, out var p) ? p.axis : 0f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetAnyButtonDown()
        {
            foreach (var kv in pads) if (kv.Value.held && Fresh(kv.Value.pressFrame)) return true;
            return false;
        }

        // ---- stand-in-only: the host's pad ----
        public void Press(int actionId)
        {
            var p = Get(actionId);
            if (p.held) return;
            p.held = true;
            p.pressFrame = Time.frameCount;
        }

        public void Release(int actionId)
        {
            var p = Get(actionId);
            if (!p.held) return;
            p.held = false;
            p.releaseFrame = Time.frameCount;
        }

        public void SetAxis(int actionId, float value) => Get(actionId).axis = Mathf.Clamp(value, -1f, 1f);
    }
}

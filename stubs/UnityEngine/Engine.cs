// Plain stand-in for the engine's player loop. Engine is a stand-in-only entry point: a host
// or test calls Step/RunSeconds to run frames and Reset to clear the world between runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> monos = new List<MonoBehaviour>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> pending = new List<KeyValuePair<Object, double>>();

        /// <summary>Runs whole frames: fixed step (FixedUpdate, triggers), Start, Update,
        /// coroutines, LateUpdate, then due destroys.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs ceil(seconds / 0.02) frames.</summary>
        public static void RunSeconds(float seconds) => Step((int)Math.Ceiling(seconds / Time.Step - 1e-4));

        /// <summary>Destroys every object at once without callbacks and resets the clock.</summary>
        public static void Reset()
        {
            foreach (var o in new List<Object>(Object.registry)) o.MarkDestroyed();
            Object.registry.Clear();
            monos.Clear(); colliders.Clear(); bodies.Clear(); coroutines.Clear(); pending.Clear();
            Physics2D.contacts.Clear();
            RenderTexture.active = null;
            Time.Reset();
        }

        static void Frame()
        {
            Time.frameCount++;
            // Every frame moves the clock by exactly 0.02 seconds (times timeScale), whereas
            // Unity's frame time follows real elapsed time and its fixed step is a separate
            // setting.
            Time.timeD += 0.02 * Time.timeScale;
            Time.unscaledD += 0.02;
            try
            {
                var snap = monos.ToArray();
                RunStarts(snap);
                Time.inFixedTimeStep = true;
                // FixedUpdate and the physics step run exactly once per frame, before Update,
                // whereas Unity may run zero or several fixed steps in one frame depending on how
                // much time has passed.
                foreach (var b in snap) if (Live(b) && b.started) Call(b, Hooks.Of(b).FixedUpdate);
                Physics2D.Simulate();
                Time.inFixedTimeStep = false;

                snap = monos.ToArray();
                RunStarts(snap);
                foreach (var b in snap) if (Live(b) && b.started) Call(b, Hooks.Of(b).Update);
                RunCoroutines();
                foreach (var b in snap) if (Live(b) && b.started) Call(b, Hooks.Of(b).LateUpdate);
                ProcessDestroys();
            }
            finally
            {
                Time.inFixedTimeStep = false;
            }
            monos.RemoveAll(m => m.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enableSent;

        static void RunStarts(MonoBehaviour[] snap)
        {
            foreach (var b in snap)
                if (Live(b) && !b.started) { b.started = true; Call(b, Hooks.Of(b).Start); }
        }

        // ---- lifecycle ----
        internal sealed class Hooks
        {
            public MethodInfo Awake, OnEnable, OnDisable, Start, FixedUpdate, Update, LateUpdate, OnDestroy;
            public MethodInfo Enter, Stay, Exit;
            static readonly Dictionary<Type, Hooks> cache = new Dictionary<Type, Hooks>();

            public static Hooks Of(Component c)
            {
                var t = c.GetType();
                if (cache.TryGetValue(t, out var h)) return h;
                h = new Hooks();
                if (c is MonoBehaviour)
                {
                    h.Awake = Find(t, "Awake", false); h.OnEnable = Find(t, "OnEnable", false);
                    h.OnDisable = Find(t, "OnDisable", false); h.Start = Find(t, "Start", false);
                    h.FixedUpdate = Find(t, "FixedUpdate", false); h.Update = Find(t, "Update", false);
                    h.LateUpdate = Find(t, "LateUpdate", false); h.OnDestroy = Find(t, "OnDestroy", false);
                    h.Enter = Find(t, "OnTriggerEnter2D", true); h.Stay = Find(t, "OnTriggerStay2D", true);
                    h.Exit = Find(t, "OnTriggerExit2D", true);
                }
                return cache[t] = h;
            }

            // The most derived instance method of that name, any visibility; no parameters, or one
            // Collider2D for the trigger messages. Static methods and other signatures do not count.
            static MethodInfo Find(Type t, string name, bool collider)
            {
                for (var x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
                    foreach (var m in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        var ps = m.GetParameters();
                        if (collider ? ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(Collider2D)) : ps.Length == 0)
                            return m;
                    }
                return null;
            }
        }

        internal static void Call(Component c, MethodInfo m, object arg = null)
        {
            if (m == null || c.destroyed) return;
            try
            {
                // Unity runs only some messages as coroutines: Start can be one, but Awake and
                // Update cannot. Here an IEnumerator returned by any hook starts a coroutine.
                var r = m.Invoke(c, arg == null ? null : new[] { arg });
                // An IEnumerator Start (or other hook) runs as a coroutine, as in the engine.
                if (r is IEnumerator e && c is MonoBehaviour mb && mb.go != null && mb.go.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Track(Component c)
        {
            if (c is MonoBehaviour m) monos.Add(m);
            else if (c is Collider2D col) colliders.Add(col);
            else if (c is Rigidbody2D rb) bodies.Add(rb);
        }

        // Awake once, then OnEnable if enabled; the object is active in hierarchy.
        internal static void Activate(Component c)
        {
            if (c.destroyed) return;
            if (!c.awakened)
            {
                c.awakened = true;
                Call(c, Hooks.Of(c).Awake);
                if (c.destroyed || !c.go.activeInHierarchy) return;
            }
            if (c is Behaviour b && b.enabledRaw && !b.enableSent) SendEnable(b);
        }

        internal static void SendEnable(Behaviour b)
        {
            if (b.enableSent) return;
            b.enableSent = true;
            Call(b, Hooks.Of(b).OnEnable);
        }

        internal static void SendDisable(Behaviour b)
        {
            if (!b.enableSent) return;
            b.enableSent = false;
            Call(b, Hooks.Of(b).OnDisable);
        }

        internal static void ActivateTree(GameObject g)
        {
            if (g.destroyed || !g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray()) if (!c.destroyed && g.activeInHierarchy) Activate(c);
            foreach (var ch in g.transform.children.ToArray()) if (ch.go.activeSelfRaw) ActivateTree(ch.go);
        }

        // Called after the object stopped being active in hierarchy: OnDisable and coroutines stop.
        internal static void DeactivateTree(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (c is Behaviour b) SendDisable(b);
                if (c is MonoBehaviour m) StopCoroutines(m);
            }
            foreach (var ch in g.transform.children.ToArray()) if (ch.go.activeSelfRaw) DeactivateTree(ch.go);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object o, float delay) =>
            pending.Add(new KeyValuePair<Object, double>(o, Time.timeD + Math.Max(0f, delay)));

        // Waits are given in float seconds; a small tolerance lets 0.1f land on the fifth frame.
        const double Eps = 1e-5;

        static void ProcessDestroys()
        {
            var due = new List<Object>();
            for (int i = 0; i < pending.Count; i++)
                if (Time.timeD >= pending[i].Value - Eps) { due.Add(pending[i].Key); pending.RemoveAt(i--); }
            foreach (var o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            switch (o)
            {
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                    return;
                case GameObject g:
                    if (g.transform != null && g.transform.dying) return;
                    MarkDying(g);
                    if (g.activeInHierarchy) DeactivateTree(g);
                    CallOnDestroy(g);
                    g.transform.AttachTo(null);
                    MarkTree(g);
                    return;
                case Component c:
                    if (c.dying) return;
                    c.dying = true;
                    if (c is Behaviour b) SendDisable(b);
                    if (c is MonoBehaviour m) StopCoroutines(m);
                    if (c.awakened) Call(c, Hooks.Of(c).OnDestroy);
                    c.go?.components.Remove(c);
                    c.MarkDestroyed();
                    return;
                default:
                    o.MarkDestroyed();
                    return;
            }
        }

        static void MarkDying(GameObject g)
        {
            foreach (var c in g.components) c.dying = true;
            foreach (var ch in g.transform.children) MarkDying(ch.go);
        }

        static void CallOnDestroy(GameObject g)
        {
            foreach (var c in g.components.ToArray()) if (c.awakened) Call(c, Hooks.Of(c).OnDestroy);
            foreach (var ch in g.transform.children.ToArray()) CallOnDestroy(ch.go);
        }

        static void MarkTree(GameObject g)
        {
            foreach (var ch in g.transform.children.ToArray()) MarkTree(ch.go);
            foreach (var c in g.components)
            {
                if (c is MonoBehaviour m) StopCoroutines(m);
                c.MarkDestroyed();
            }
            g.MarkDestroyed();
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner) c.done = true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.owner.destroyed || co.owner.go == null || !co.owner.go.activeInHierarchy) { co.done = true; return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        // Coroutines waiting on this one resume at once, as in the engine.
                        foreach (var w in coroutines.ToArray())
                            if (!w.done && w.kind == 3 && w.waitFor == co) { w.kind = 0; Advance(w); }
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other: co.kind = 3; co.waitFor = other; return;
                    // Any other yielded value, null included, resumes on the next frame, whereas
                    // Unity gives its YieldInstruction types, such as WaitForSeconds or
                    // WaitForEndOfFrame, their own timing.
                    default: co.kind = 0; co.readyFrame = Time.frameCount + 1; return;
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                bool ready;
                switch (co.kind)
                    {
                        case 0: ready = Time.frameCount >= co.readyFrame; break;
                        case 3: ready = co.waitFor == null || co.waitFor.done; break;
                        default: ready = false; break;
                    }
                if (ready) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}

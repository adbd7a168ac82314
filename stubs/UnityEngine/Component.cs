// Plain stand-in for the engine's Component, Behaviour and MonoBehaviour (the scripting base
// whose lifecycle methods the frame loop in Engine.cs calls by name).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each component reaches its GameObject through go and hands every component lookup to it.
    /// Behaviour sends the enable and disable callbacks through Engine only after Awake and while
    /// the object is active in the hierarchy. MonoBehaviour adds StartCoroutine but, unlike
    /// Unity's, has no StopCoroutine or StopAllCoroutines.
    /// </summary>
    public class Component : Object
    {
        internal GameObject go;
        // Lifecycle bookkeeping, read by Engine.
        internal bool awakened, enableSent, started, dying;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledRaw = true;

        public bool enabled
        {
            get => enabledRaw;
            set
            {
                if (enabledRaw == value) return;
                enabledRaw = value;
                if (destroyed || go == null || !awakened || !go.activeInHierarchy) return;
                if (value) Engine.SendEnable(this); else Engine.SendDisable(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
    }

    // ---- coroutine waits ----
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        // What it waits for: 0 next frame, 3 another coroutine.
        internal int kind;
        internal int readyFrame;
        internal Coroutine waitFor;
        internal Coroutine() { }
    }
}

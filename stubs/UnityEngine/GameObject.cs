// Plain stand-in for the engine's GameObject: a named, tagged, layered holder of components
// with one Transform, active state and component lookups.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true;
        string tagValue = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            AddTransform(rect);
            if (components != null)
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        GameObject(bool bare) { }

        // A GameObject with a transform and nothing else, no callbacks (used by Instantiate).
        internal static GameObject CreateBare(string name, bool rect)
        {
            var g = new GameObject(true) { name = name };
            g.AddTransform(rect);
            return g;
        }

        void AddTransform(bool rect)
        {
            var t = rect ? new RectTransform() : new Transform();
            t.go = this;
            components.Insert(0, t);
        }

        public Transform transform => components.Count > 0 ? (Transform)components[0] : null;
        public string tag { get => tagValue; set => tagValue = value ?? "Untagged"; }
        /// <summary>
        /// Compares the strings without checking that the tag is defined, whereas Unity logs an
        /// error for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) => tagValue == tag;
        public Scene scene => new Scene(persistent ? "DontDestroyOnLoad" : SceneManager.GetActiveScene().name, !destroyed);

        public bool activeSelf => activeSelfRaw;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parentRaw)
                    if (!t.go.activeSelfRaw) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores SetActive here, whereas Unity throws
            // MissingReferenceException for it.
            if (activeSelfRaw == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfRaw = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.ActivateTree(this);
            else if (was && !now) Engine.DeactivateTree(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a concrete component type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform();
                return transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            Engine.Track(c);
            if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        // The engine turns a Transform into a RectTransform in place when one is added.
        void ReplaceTransform()
        {
            var old = transform;
            var n = new RectTransform { go = this };
            n.CopyLocal(old);
            n.parentRaw = old.parentRaw;
            if (old.parentRaw != null) old.parentRaw.children[old.parentRaw.children.IndexOf(old)] = n;
            foreach (var c in old.children) { c.parentRaw = n; n.children.Add(c); }
            old.children.Clear();
            components[0] = n;
            old.MarkDestroyed();
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l);
            return l.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> l)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (!c.destroyed && c is T t) l.Add(t);
            foreach (var ch in g.transform.children) if (!ch.destroyed) Collect(ch.go, includeInactive, l);
        }
        /// <summary>
        /// Searches the parent chain whether or not each object is active, whereas Unity's default
        /// GetComponentInParent skips components on inactive GameObjects.
        /// </summary>
        internal T GetComponentInParent<T>() where T : Component
        {
            for (var t = transform; t != null; t = t.parentRaw)
            {
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }
}

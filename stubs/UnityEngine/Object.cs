// Plain stand-in for the engine's base object: identity, "fake null" after destroy, Instantiate
// (deep clone of a hierarchy with references remapped), Destroy and the object finders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        // Every live object, in creation order, so FindObjectsOfTypeAll can see sprites and textures.
        internal static readonly LinkedList<Object> registry = new LinkedList<Object>();
        LinkedListNode<Object> node;
        int id;
        string objName = "";
        internal bool destroyed;
        internal bool persistent;

        public Object() { Register(); }

        internal void Register()
        {
            id = ++nextId;
            destroyed = false;
            node = registry.AddLast(this);
        }

        internal void MarkDestroyed()
        {
            if (destroyed) return;
            destroyed = true;
            if (node != null && node.List != null) registry.Remove(node);
            node = null;
        }

        // A component shares its object's name, as in the engine.
        public string name
        {
            get => this is Component c && !ReferenceEquals(c.go, null) ? c.go.objName : objName;
            set { if (this is Component c && !ReferenceEquals(c.go, null)) c.go.objName = value; else objName = value; }
        }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other == null ? destroyed : other is Object o && this == o;

        // ---- destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, so assets are destroyed either
        /// way; Unity refuses to destroy an asset and logs an error unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            target.persistent = true;
            GameObject go = target as GameObject ?? (target as Component)?.go;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        // ---- finders ----
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in registry)
            {
                if (o.destroyed || !(o is T t)) continue;
                if (o is GameObject g && !g.activeInHierarchy) continue;
                if (o is Component c && (ReferenceEquals(c.go, null) || !c.go.activeInHierarchy)) continue;
                list.Add(t);
            }
            return list.ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // ---- instantiate ----
        public static T Instantiate<T>(T original) where T : Object
        {
            var t = TransformOf(original);
            return t == null ? Clone(original, null, false, null, null)
                : Clone(original, null, true, t.position, t.rotation);
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var t = TransformOf(original);
            if (worldPositionStays && t != null) return Clone(original, parent, true, t.position, t.rotation, true);
            return Clone(original, parent, false, null, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, parent, true, position, rotation);

        static Transform TransformOf(Object o) => o is GameObject g ? g.transform : o is Component c && !ReferenceEquals(c.go, null) ? c.go.transform : null;

        // Plain objects (sprites, textures, assets) are copied field by field.
        protected internal virtual Object CloneObject()
        {
            var o = (Object)MemberwiseClone();
            o.Register();
            o.persistent = false;
            return o;
        }

        static T Clone<T>(T original, Transform parent, bool setWorld, Vector3? worldPos, Quaternion? worldRot, bool keepWorldScale = false) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo == null)
            {
                var o = original.CloneObject();
                o.name = original.name + "(Clone)";
                return (T)o;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneTree(srcGo, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            root.name = srcGo.name + "(Clone)";
            var rt = root.transform;
            rt.AttachTo(parent);
            if (setWorld && worldPos.HasValue) { rt.position = worldPos.Value; rt.rotation = worldRot.Value; }
            if (keepWorldScale && parent != null)
            {
                // Keep the original's world scale when the world transform is kept under a new parent.
                var ls = srcGo.transform.lossyScale; var ps = parent.lossyScale;
                rt.localScale = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
            }
            if (root.activeInHierarchy) Engine.ActivateTree(root);
            return (T)map[original];
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = GameObject.CreateBare(s.name, s.transform is RectTransform);
            g.activeSelfRaw = s.activeSelfRaw;
            g.tag = s.tag;
            g.layer = s.layer;
            map[s] = g;
            var st = s.transform; var gt = g.transform;
            map[st] = gt;
            gt.CopyLocal(st);
            for (int i = 1; i < s.components.Count; i++)
            {
                var c = s.components[i];
                if (c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                Engine.Track(n);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var child in st.children.ToArray())
            {
                if (child.destroyed) continue;
                var cg = CloneTree(child.go, map, pairs);
                cg.transform.AttachTo(gt);
            }
            return g;
        }

        // Copies the fields the engine would serialize: not readonly, not [NonSerialized], not
        // delegates. Arrays and lists are copied; references into the clone are remapped.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledRaw = sb.enabledRaw;
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized] is still the engine's marker for "not copied"
                    // Private fields are copied here even without [SerializeField], and fields of
                    // any type are taken, unlike Unity's Instantiate, which copies only public or
                    // [SerializeField] fields of types it can serialize.
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
#pragma warning restore SYSLIB0050
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case Array a:
                    {
                        var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                        return copy;
                    }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var e in l) copy.Add(Remap(e, map));
                        return copy;
                    }
                // Instances of plain classes come back as the same reference, so the original and
                // the clone share them; Unity deep-copies fields of [Serializable] classes into
                // the clone.
                default: return v;
            }
        }
    }

    public static class Resources
    {
        // Every live object of T, active or not, scene object or asset.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Object.registry) if (!o.destroyed && o is T t) list.Add(t);
            return list.ToArray();
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard output with a text prefix; Unity sends them to its console and
        /// log file instead.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }
}

// Plain stand-in for the engine's Transform and RectTransform: a 2D hierarchy (rotation about z
// only, positions keep z) with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a 2D parent-child tree in which world position, rotation and scale are worked out by
    /// walking up through the parents, and re-parenting can switch whole subtrees on or off. Unlike
    /// Unity, a transform with no parent always reports sibling index 0 and ignores
    /// SetSiblingIndex, where Unity orders it among the scene's root objects.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRaw;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal float lrot;
        internal Vector3 ls = Vector3.one;

        internal Transform() { }

        internal void CopyLocal(Transform s)
        {
            lp = s.lp; lrot = s.lrot; ls = s.ls;
            if (this is RectTransform r && s is RectTransform o) r.sizeDelta = o.sizeDelta;
        }

        // Re-parents without keeping the world transform and without activation callbacks.
        internal void AttachTo(Transform p)
        {
            if (parentRaw != null) parentRaw.children.Remove(this);
            parentRaw = p;
            if (p != null) p.children.Add(this);
        }

        // ---- hierarchy ----
        public Transform parent { get => parentRaw; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentRaw != null) t = t.parentRaw; return t; } }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRaw) return;
            for (var t = p; t != null; t = t.parentRaw) if (t == this) return; // no cycles
            bool was = go.activeInHierarchy;
            Vector3 wp = position, sc = lossyScale; float wr = WorldRot;
            AttachTo(p);
            if (worldPositionStays)
            {
                position = wp;
                lrot = wr - (p != null ? p.WorldRot : 0f);
                var ps = p != null ? p.lossyScale : Vector3.one;
                ls = new Vector3(Div(sc.x, ps.x), Div(sc.y, ps.y), Div(sc.z, ps.z));
            }
            bool now = go.activeInHierarchy;
            if (!was && now) Engine.ActivateTree(go);
            else if (was && !now) Engine.DeactivateTree(go);
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public int GetSiblingIndex() => parentRaw == null ? 0 : parentRaw.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentRaw == null) return;
            var l = parentRaw.children;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }

        // A direct child by name, or a path "a/b" of names.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (!c.destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        // ---- local ----
        public Vector3 localPosition { get => lp; set => lp = value; }
        public Vector3 localScale { get => ls; set => ls = value; }

        // ---- world ----
        internal float WorldRot => parentRaw == null ? lrot : parentRaw.WorldRot + lrot;
        public Vector3 position
        {
            get => parentRaw == null ? lp : parentRaw.TransformPoint(lp);
            set => lp = parentRaw == null ? value : parentRaw.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => new Quaternion(WorldRot);
            set => lrot = value.z - (parentRaw != null ? parentRaw.WorldRot : 0f);
        }
        public Vector3 eulerAngles
        {
            get => new Vector3(0, 0, Mathf.Repeat(WorldRot, 360f));
            // Only z is kept, so setting x or y tilts nothing and reading them always gives 0,
            // unlike Unity's full 3D angles.
            set => rotation = new Quaternion(value.z);
        }
        public Vector3 lossyScale
        {
            get
            {
                var s = ls;
                for (var t = parentRaw; t != null; t = t.parentRaw) s = Vector3.Scale(s, t.ls);
                return s;
            }
        }
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// The x and y angles are ignored and z is added to the local angle, where Unity rotates
        /// about all three axes.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => lrot += zAngle;

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = lp + new Quaternion(lrot) * Vector3.Scale(ls, p);
            return parentRaw == null ? q : parentRaw.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = (parentRaw == null ? p : parentRaw.InverseTransformPoint(p)) - lp;
            q = new Quaternion(-lrot) * q;
            return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
        }
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition
        {
            get => new Vector2(lp.x, lp.y);
            set => lp = new Vector3(value.x, value.y, lp.z);
        }
    }
}

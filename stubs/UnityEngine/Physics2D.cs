// Plain stand-in for the engine's 2D physics: circle, box (axis-aligned) and edge colliders
// scaled by their transforms, overlap and cast queries with real geometry, and trigger
// messages (Enter/Stay/Exit) sent each fixed step for objects that carry a Rigidbody2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 WorldCenter => transform.TransformPoint(offset);
        internal Vector3 Scale { get { var s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
        internal bool Usable => !destroyed && enabledRaw && go != null && go.activeInHierarchy;

        public Bounds bounds
        {
            get
            {
                Physics2D.Box(this, out var mn, out var mx);
                return new Bounds(new Vector3((mn.x + mx.x) / 2f, (mn.y + mx.y) / 2f, transform.position.z), new Vector3(mx.x - mn.x, mx.y - mn.y, 0f));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius { get { var s = Scale; return radius * Math.Max(s.x, s.y); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        /// <summary>
        /// The transform's rotation is ignored, so the box stays axis-aligned; in Unity a
        /// BoxCollider2D turns with its transform.
        /// </summary>
        internal void WorldBox(out Vector2 min, out Vector2 max)
        {
            var c = WorldCenter; var s = Scale;
            var h = new Vector2(size.x * s.x / 2f, size.y * s.y / 2f);
            h = new Vector2(Math.Abs(h.x), Math.Abs(h.y));
            min = c - h; max = c + h;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        internal Vector2[] WorldPoints
        {
            get
            {
                var p = points ?? new Vector2[0];
                var w = new Vector2[p.Length];
                for (int i = 0; i < p.Length; i++) w[i] = transform.TransformPoint(offset + p[i]);
                return w;
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public float gravityScale = 1f;
        public Vector2 velocity;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        // Pairs touching at the end of the last fixed step, keyed by the two instance ids.
        internal static readonly Dictionary<(int, int), (Collider2D a, Collider2D b)> contacts = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            var l = new List<Collider2D>();
            foreach (var c in Engine.colliders)
                if (c.Usable && Distance(c, point) <= radius) l.Add(c);
            return l.ToArray();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) =>
            CircleCastAll(origin, 0f, direction, distance);

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            var d = direction.normalized;
            if (float.IsInfinity(distance) || distance > 1e7f) distance = 1e7f;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Engine.colliders)
            {
                if (!c.Usable) continue;
                if (Cast(c, origin, d, radius, distance, out float t))
                {
                    var centroid = origin + d * t;
                    var p = Closest(c, centroid);
                    hits.Add(new RaycastHit2D { collider = c, point = p, distance = t });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // ---- geometry ----
        internal static void Box(Collider2D c, out Vector2 min, out Vector2 max)
        {
            switch (c)
            {
                case CircleCollider2D cc:
                    var r = cc.WorldRadius; var ctr = cc.WorldCenter;
                    min = ctr - new Vector2(r, r); max = ctr + new Vector2(r, r); return;
                case BoxCollider2D bc: bc.WorldBox(out min, out max); return;
                case EdgeCollider2D ec:
                    var pts = ec.WorldPoints;
                    if (pts.Length == 0) { min = max = ec.WorldCenter; return; }
                    min = max = pts[0];
                    foreach (var p in pts)
                    {
                        min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                        max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
                    }
                    return;
                default: min = max = c.WorldCenter; return;
            }
        }

        // The point of the collider's shape nearest to p (p itself when inside).
        internal static Vector2 Closest(Collider2D c, Vector2 p)
        {
            switch (c)
            {
                case CircleCollider2D cc:
                    {
                        var ctr = cc.WorldCenter; float r = cc.WorldRadius; var d = p - ctr;
                        return d.magnitude <= r ? p : ctr + d.normalized * r;
                    }
                case EdgeCollider2D ec:
                    {
                        var pts = ec.WorldPoints;
                        if (pts.Length == 0) return ec.WorldCenter;
                        Vector2 best = pts[0]; float bd = float.MaxValue;
                        for (int i = 0; i + 1 < pts.Length; i++)
                        {
                            var q = ClosestOnSegment(pts[i], pts[i + 1], p); float dd = (q - p).sqrMagnitude;
                            if (dd < bd) { bd = dd; best = q; }
                        }
                        return best;
                    }
                default:
                    {
                        Box(c, out var mn, out var mx);
                        return new Vector2(Mathf.Clamp(p.x, mn.x, mx.x), Mathf.Clamp(p.y, mn.y, mx.y));
                    }
            }
        }

        internal static float Distance(Collider2D c, Vector2 p) => (Closest(c, p) - p).magnitude;

        static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            var ab = b - a; float l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / l);
        }

        // First distance t in [0, max] at which a circle of radius r moving from o along d touches c.
        static bool Cast(Collider2D c, Vector2 o, Vector2 d, float r, float max, out float t)
        {
            t = 0f;
            if (Distance(c, o) <= r) return true; // starts overlapping
            float best = float.MaxValue, h;
            switch (c)
            {
                case CircleCollider2D cc:
                    if (RayCircle(o, d, cc.WorldCenter, cc.WorldRadius + r, out h)) best = h;
                    break;
                case EdgeCollider2D ec:
                    {
                        var pts = ec.WorldPoints;
                        for (int i = 0; i + 1 < pts.Length; i++)
                        {
                            var a = pts[i]; var b = pts[i + 1];
                            if (RayCircle(o, d, a, r, out h)) best = Math.Min(best, h);
                            if (RayCircle(o, d, b, r, out h)) best = Math.Min(best, h);
                            var e = b - a; var n = new Vector2(-e.y, e.x).normalized * r;
                            if (RaySegment(o, d, a + n, b + n, out h)) best = Math.Min(best, h);
                            if (RaySegment(o, d, a - n, b - n, out h)) best = Math.Min(best, h);
                        }
                        break;
                    }
                default:
                    {
                        // Box inflated by r: two stretched boxes plus four corner circles.
                        Box(c, out var mn, out var mx);
                        if (RayBox(o, d, mn - new Vector2(r, 0), mx + new Vector2(r, 0), out h)) best = Math.Min(best, h);
                        if (RayBox(o, d, mn - new Vector2(0, r), mx + new Vector2(0, r), out h)) best = Math.Min(best, h);
                        if (r > 0f)
                            foreach (var k in new[] { mn, mx, new Vector2(mn.x, mx.y), new Vector2(mx.x, mn.y) })
                                if (RayCircle(o, d, k, r, out h)) best = Math.Min(best, h);
                        break;
                    }
            }
            if (best > max) return false;
            t = best;
            return true;
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f;
            var m = o - c;
            float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc <= 0f) return true;
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        static bool RayBox(Vector2 o, Vector2 d, Vector2 mn, Vector2 mx, out float t)
        {
            float tmin = 0f, tmax = float.MaxValue; t = 0f;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = i == 0 ? mn.x : mn.y, hi = i == 0 ? mx.x : mx.y;
                if (Math.Abs(di) < 1e-12f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return true;
        }

        static bool RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            var e = b - a; float den = d.x * e.y - d.y * e.x;
            if (Math.Abs(den) < 1e-12f) return false;
            var w = a - o;
            float tt = (w.x * e.y - w.y * e.x) / den, u = (w.x * d.y - w.y * d.x) / den;
            if (tt < 0f || u < 0f || u > 1f) return false;
            t = tt;
            return true;
        }

        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            var e = b - a; float len = e.magnitude;
            return len < 1e-9f ? (ClosestOnSegment(c, d, a) - a).sqrMagnitude < 1e-10f : RaySegment(a, e / len, c, d, out float t) && t <= len;
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (b is EdgeCollider2D && !(a is EdgeCollider2D)) { var s = a; a = b; b = s; }
            switch (a)
            {
                case CircleCollider2D ca:
                    return Distance(b, ca.WorldCenter) <= ca.WorldRadius;
                case EdgeCollider2D ea:
                    {
                        var pts = ea.WorldPoints;
                        for (int i = 0; i + 1 < pts.Length; i++)
                        {
                            var p = pts[i]; var q = pts[i + 1];
                            switch (b)
                            {
                                case CircleCollider2D cb:
                                    if ((ClosestOnSegment(p, q, cb.WorldCenter) - cb.WorldCenter).magnitude <= cb.WorldRadius) return true;
                                    break;
                                case EdgeCollider2D eb:
                                    var o = eb.WorldPoints;
                                    for (int j = 0; j + 1 < o.Length; j++) if (SegmentsCross(p, q, o[j], o[j + 1])) return true;
                                    break;
                                default:
                                    Box(b, out var mn, out var mx);
                                    var e = q - p; float len = e.magnitude;
                                    if (len < 1e-9f) { if (Distance(b, p) <= 0f) return true; }
                                    else if (RayBox(p, e / len, mn, mx, out float t) && t <= len) return true;
                                    break;
                            }
                        }
                        return false;
                    }
                default:
                    if (b is CircleCollider2D cb2) return Distance(a, cb2.WorldCenter) <= cb2.WorldRadius;
                    Box(a, out var amn, out var amx); Box(b, out var bmn, out var bmx);
                    return amn.x <= bmx.x && amx.x >= bmn.x && amn.y <= bmx.y && amx.y >= bmn.y;
            }
        }

        // ---- the fixed step ----
        internal static void Simulate()
        {
            // Bodies move only by their velocity: gravityScale is never applied and no contacts
            // are resolved. In Unity, dynamic bodies fall under gravity and are pushed apart by
            // solid colliders.
            foreach (var rb in Engine.bodies.ToArray())
                if (!rb.destroyed && !rb.isKinematic && rb.go.activeInHierarchy && rb.velocity.sqrMagnitude > 0f)
                    rb.transform.position += (Vector3)(rb.velocity * Time.fixedDeltaTime);

            var usable = new List<Collider2D>();
            var body = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (var c in Engine.colliders)
                if (c.Usable) { usable.Add(c); body[c] = c.go.GetComponentInParent<Rigidbody2D>(); }

            var now = new Dictionary<(int, int), (Collider2D a, Collider2D b)>();
            foreach (var a in usable)
            {
                var ra = body[a];
                if (ra == null) continue;
                foreach (var b in usable)
                {
                    if (a == b || body[b] == ra) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    // isTrigger is never checked, so every overlapping pair gets OnTrigger
                    // messages. Unity sends OnTrigger messages only when one of the colliders is a
                    // trigger, and OnCollision messages for two solid colliders.
                    if (now.ContainsKey(key) || !Overlap(a, b)) continue;
                    now[key] = (a, b);
                }
            }
            var old = new Dictionary<(int, int), (Collider2D a, Collider2D b)>(contacts);
            contacts.Clear();
            foreach (var kv in now) contacts[kv.Key] = kv.Value;
            foreach (var kv in now)
                Send(kv.Value.a, kv.Value.b, old.ContainsKey(kv.Key) ? 1 : 0);
            foreach (var kv in old)
                if (!now.ContainsKey(kv.Key) && !kv.Value.a.destroyed && !kv.Value.b.destroyed) Send(kv.Value.a, kv.Value.b, 2);
        }

        // kind: 0 enter, 1 stay, 2 exit; each side gets the other's collider.
        static void Send(Collider2D a, Collider2D b, int kind)
        {
            SendSide(a, b, kind);
            SendSide(b, a, kind);
        }

        static void SendSide(Collider2D self, Collider2D other, int kind)
        {
            if (self.destroyed || self.go == null) return;
            var targets = new List<GameObject> { self.go };
            var rb = self.go.GetComponentInParent<Rigidbody2D>();
            if (rb != null && rb.go != self.go) targets.Add(rb.go);
            foreach (var g in targets)
                foreach (var c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour m) || m.destroyed) continue;
                    var h = Engine.Hooks.Of(m);
                    Engine.Call(m, kind == 0 ? h.Enter : kind == 1 ? h.Stay : h.Exit, other);
                }
        }
    }
}

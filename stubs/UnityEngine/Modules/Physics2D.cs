// Stand-in for Unity's Physics2D (+RaycastHit2D, ContactFilter2D, Collision2D): box/circle/ray tests over the scene's active colliders, and on each fixed step Rigidbody2D motion and trigger/collision enter/exit messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Holds only point, distance and collider; Unity's RaycastHit2D also reports normal, fraction,
    /// centroid and rigidbody, and converts to bool.
    /// </summary>
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        /// <summary>
        /// Triggers are always rejected here, whereas Unity's ContactFilter2D has a useTriggers
        /// field that decides this.
        /// </summary>
        internal bool Accepts(Collider2D c) => !c.isTrigger && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    /// <summary>
    /// Carries only the two colliders; Unity's Collision2D also gives contact points,
    /// relativeVelocity and otherRigidbody.
    /// </summary>
    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Collider2D otherCollider) { this.collider = collider; this.otherCollider = otherCollider; }
        // The incoming collider and its object (the body's object when it has a Rigidbody2D).
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public static class Physics2D
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = -5;

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            float r = angle * Mathf.Deg2Rad;
            var q = new Box(point, new Vector2(Mathf.Cos(r), Mathf.Sin(r)), new Vector2(Mathf.Abs(size.x) / 2f, Mathf.Abs(size.y) / 2f));
            return Collect(c => Box.Overlap(q, c.WorldBox()), results, layerMask);
        }

        // The capsule is tested as its bounding box.
        public static int OverlapCapsuleNonAlloc(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => OverlapBoxNonAlloc(point, size, angle, results, layerMask);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            if (radius < 0) return 0;
            return Collect(c => c.WorldBox().TouchesCircle(point, radius), results, layerMask);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var list = new List<Collider2D>();
            if (radius >= 0)
                foreach (Collider2D c in ActiveColliders())
                    if (InMask(c, layerMask) && c.WorldBox().TouchesCircle(point, radius)) list.Add(c);
            return list.ToArray();
        }

        // Hits sorted by distance; a ray that starts inside a collider hits it at the origin; a negative distance casts the other way.
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, Vector2.zero, direction, results, distance, layerMask, null);

        // The box is swept along the direction (the angle is not applied to the sweep).
        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, new Vector2(Mathf.Abs(size.x) / 2f, Mathf.Abs(size.y) / 2f), direction, results, distance, layerMask, null);

        static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        static int Collect(Func<Collider2D, bool> test, Collider2D[] results, int layerMask)
        {
            int n = 0;
            foreach (Collider2D c in ActiveColliders())
            {
                if (n >= results.Length) break;
                if (InMask(c, layerMask) && test(c)) results[n++] = c;
            }
            return n;
        }

        internal static int Cast(Vector2 origin, Vector2 half, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, Collider2D ignore)
        {
            if (results.Length == 0) return 0;
            // as Unity's, the cast runs from the origin to origin + direction * distance
            Vector2 d = distance < 0 ? -direction.normalized : direction.normalized;
            distance = Mathf.Abs(distance);
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in ActiveColliders())
            {
                if (c == ignore || !InMask(c, layerMask)) continue;
                if (c.WorldBox().Sweep(origin, half, d, distance, out float t, out Vector2 p))
                    hits.Add(new RaycastHit2D { point = p, distance = t, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // Active, enabled colliders of live scene objects, depth-first in scene order (callers finish the walk before running any script code).
        internal static IEnumerable<Collider2D> ActiveColliders()
        {
            foreach (Component c in ActiveComponents())
                if (c is Collider2D col && col.isActiveAndEnabled) yield return col;
        }

        internal static IEnumerable<Component> ActiveComponents()
        {
            foreach (GameObject root in GameObject.sceneRoots.ToArray())
                foreach (GameObject go in root.DepthFirst(false))
                    if (!go.isAsset)
                        for (int i = 0; i < go.components.Count; i++)
                            if (go.components[i] != null) yield return go.components[i];
        }

        // ---- fixed step: bodies and contact messages ----

        static bool hooked;
        static Dictionary<(Collider2D, Collider2D), bool> touching = new Dictionary<(Collider2D, Collider2D), bool>();

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.FixedStep += FixedStep;
        }

        static void FixedStep()
        {
            var cols = new List<Collider2D>();
            var bodies = new List<Rigidbody2D>();
            foreach (Component c in ActiveComponents())
            {
                if (c is Collider2D col && col.isActiveAndEnabled) cols.Add(col);
                else if (c is Rigidbody2D rb) bodies.Add(rb);
            }

            float dt = Time.fixedDeltaTime;
            // Bodies move by velocity alone, with no gravity, drag, forces or collision response
            // as in Unity, and kinematic bodies stay put here even with a velocity, while Unity
            // moves them by it.
            foreach (Rigidbody2D rb in bodies)
                if (!rb.isKinematic && rb.velocity != Vector2.zero)
                    rb.transform.position += new Vector3(rb.velocity.x * dt, rb.velocity.y * dt, 0);

            var boxes = new Box[cols.Count];
            var owners = new Rigidbody2D[cols.Count];
            for (int i = 0; i < cols.Count; i++) { boxes[i] = cols[i].WorldBox(); owners[i] = cols[i].attachedRigidbody; }

            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < cols.Count; i++)
            {
                if (owners[i] == null) continue;
                for (int j = 0; j < cols.Count; j++)
                {
                    if (j == i || owners[j] == owners[i] || (owners[j] != null && j < i)) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    if (!trigger && owners[i].isKinematic && (owners[j] == null || owners[j].isKinematic)) continue;
                    if (!Box.Overlap(boxes[i], boxes[j])) continue;
                    var key = cols[i].GetInstanceID() < cols[j].GetInstanceID() ? (cols[i], cols[j]) : (cols[j], cols[i]);
                    now[key] = trigger;
                }
            }

            var prev = touching;
            touching = now;
            // Only Enter and Exit messages are sent; Unity also sends OnTriggerStay2D and
            // OnCollisionStay2D on each step a pair stays in contact.
            foreach (var kv in now)
                if (!prev.ContainsKey(kv.Key)) Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, "Enter");
            foreach (var kv in prev)
                if (!now.ContainsKey(kv.Key)) Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit");
        }

        static void Notify(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            Send(a, b, trigger, phase);
            Send(b, a, trigger, phase);
        }

        // OnTriggerEnter2D/Exit2D(Collider2D other) or OnCollisionEnter2D/Exit2D(Collision2D) to the MonoBehaviours of the collider's object and of its body's object.
        static void Send(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (self == null || (object)other == null) return;
            string method = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            object arg = trigger ? other : new Collision2D(other, self);
            GameObject go = self.gameObject;
            Rigidbody2D rb = self.attachedRigidbody;
            foreach (MonoBehaviour m in go.GetComponents<MonoBehaviour>()) SendIfDeclared(m, method, arg);
            if (rb != null && rb.gameObject != go)
                foreach (MonoBehaviour m in rb.gameObject.GetComponents<MonoBehaviour>()) SendIfDeclared(m, method, arg);
        }

        static void SendIfDeclared(MonoBehaviour m, string method, object arg)
        {
            if (m == null) return;
            for (Type t = m.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                if (t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null)
                {
                    EngineLoop.SendMessageTo(m, method, arg);
                    return;
                }
        }

        // An oriented box in world space: centre, unit x axis, half extents.
        internal readonly struct Box
        {
            public readonly Vector2 c, u, v, h;
            public Box(Vector2 center, Vector2 axis, Vector2 half) { c = center; u = axis; v = new Vector2(-axis.y, axis.x); h = half; }

            float Radius(Vector2 axis) => h.x * Mathf.Abs(Vector2.Dot(u, axis)) + h.y * Mathf.Abs(Vector2.Dot(v, axis));

            // Separating-axis test; touching counts as overlapping.
            public static bool Overlap(Box a, Box b)
            {
                Vector2 d = b.c - a.c;
                foreach (Vector2 axis in new[] { a.u, a.v, b.u, b.v })
                    if (Mathf.Abs(Vector2.Dot(d, axis)) > a.Radius(axis) + b.Radius(axis)) return false;
                return true;
            }

            public bool TouchesCircle(Vector2 p, float r)
            {
                Vector2 l = p - c;
                float x = Mathf.Clamp(Vector2.Dot(l, u), -h.x, h.x) - Vector2.Dot(l, u);
                float y = Mathf.Clamp(Vector2.Dot(l, v), -h.y, h.y) - Vector2.Dot(l, v);
                return x * x + y * y <= r * r;
            }

            // Sweeps an axis-aligned box (half extents q, zero for a ray) from o along unit direction d up to dist.
            // t is the travelled distance (0 when it starts overlapping); p is the middle of the contact region.
            public bool Sweep(Vector2 o, Vector2 q, Vector2 d, float dist, out float t, out Vector2 p)
            {
                t = 0; p = default;
                Vector2 lo = new Vector2(Vector2.Dot(o - c, u), Vector2.Dot(o - c, v));
                Vector2 ld = new Vector2(Vector2.Dot(d, u), Vector2.Dot(d, v));
                // The query box's extents in this box's frame.
                Vector2 lq = new Vector2(q.x * Mathf.Abs(u.x) + q.y * Mathf.Abs(u.y), q.x * Mathf.Abs(v.x) + q.y * Mathf.Abs(v.y));
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                for (int i = 0; i < 2; i++)
                {
                    float e = h[i] + lq[i], oi = lo[i], di = ld[i];
                    if (Mathf.Abs(di) < 1e-9f)
                    {
                        if (Mathf.Abs(oi) > e) return false;
                        continue;
                    }
                    float t1 = (-e - oi) / di, t2 = (e - oi) / di;
                    tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                    tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                }
                if (tMax < Mathf.Max(tMin, 0f) || tMin > dist) return false;
                t = Mathf.Max(tMin, 0f);
                Vector2 at = lo + ld * t;
                float mx = (Mathf.Max(at.x - lq.x, -h.x) + Mathf.Min(at.x + lq.x, h.x)) / 2f;
                float my = (Mathf.Max(at.y - lq.y, -h.y) + Mathf.Min(at.y + lq.y, h.y)) / 2f;
                p = c + u * mx + v * my;
                return true;
            }
        }
    }
}

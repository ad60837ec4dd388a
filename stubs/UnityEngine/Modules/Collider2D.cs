// Stand-in for Unity's 2D colliders and bodies: Collider2D, BoxCollider2D, CapsuleCollider2D, PlatformEffector2D, Rigidbody2D, PhysicsMaterial2D (plain shapes for Physics2D's tests).
namespace UnityEngine
{
    public enum CapsuleDirection2D { Vertical = 0, Horizontal = 1 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public class PhysicsMaterial2D : Object
    {
        public float friction { get; set; } = 0.4f;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public abstract class Collider2D : Behaviour
    {
        protected Collider2D() { Physics2D.Hook(); }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public bool usedByEffector { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        // Local size of the shape (before the transform's scale).
        internal abstract Vector2 ShapeSize { get; }

        // The shape in world space: an oriented box (centre, unit axes, half extents).
        internal Physics2D.Box WorldBox()
        {
            Transform t = transform;
            Vector3 c = t.TransformPoint(new Vector3(offset.x, offset.y, 0));
            Vector3 s = t.lossyScale;
            Vector3 u = t.rotation * Vector3.right;
            Vector2 ax = new Vector2(u.x, u.y).normalized;
            if (ax == Vector2.zero) ax = Vector2.right;
            return new Physics2D.Box(new Vector2(c.x, c.y), ax,
                new Vector2(Mathf.Abs(ShapeSize.x * s.x) / 2f, Mathf.Abs(ShapeSize.y * s.y) / 2f));
        }

        // Casts a ray from the collider's position, ignoring this collider.
        public int Raycast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = Physics2D.AllLayers)
        {
            Vector3 p = transform.position;
            return Physics2D.Cast(new Vector2(p.x, p.y), Vector2.zero, direction, results, distance, layerMask, this);
        }

        // Colliders that overlap this one, filtered by the contact filter.
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            Physics2D.Box me = WorldBox();
            int n = 0;
            foreach (Collider2D c in Physics2D.ActiveColliders())
            {
                if (n >= results.Length) break;
                if (c == this || !contactFilter.Accepts(c)) continue;
                if (Physics2D.Box.Overlap(me, c.WorldBox())) results[n++] = c;
            }
            return n;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 ShapeSize => size;
    }

    // Tested as its bounding box.
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public CapsuleDirection2D direction { get; set; }
        internal override Vector2 ShapeSize => size;
    }

    // One-way platform marker; the plain tests do not filter by it.
    public class PlatformEffector2D : Behaviour { }

    // Moves its transform by velocity on each fixed step unless kinematic (no gravity, no collision response).
    public class Rigidbody2D : Component
    {
        public Rigidbody2D() { Physics2D.Hook(); }

        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
    }
}

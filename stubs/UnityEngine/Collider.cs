// Stand-in for the Unity engine's Collider: the base of the box, sphere and capsule colliders (enabled, isTrigger,
// bounds, Raycast). Each collider hands Physics its world shape: an oriented box, or a core point
// or segment with a radius.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public Collider()
        {
            Physics.colliders.Add(this);
        }

        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public Bounds bounds => new Bounds(Shape().c);

        // Its own rigidbody or its nearest parent's.
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return Live && Physics.Sweep(Shape(), ray.origin, ray.origin, 0, ray.direction.normalized, maxDistance, false,
                ref hitInfo) > 0;
        }

        internal bool Live => this && enabled && gameObject.inScene;

        internal abstract Shape Shape();

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    // A collider's shape in world space, taken once a query.
    internal sealed class Shape
    {
        internal Collider col;
        internal bool box;
        internal Vector3 c, h, x, y, z;   // box: centre, half extents, unit axes; core shapes: c the centre
        internal Vector3 a, b;            // core segment (a point for a sphere)
        internal float r, bound;          // core radius; bounding sphere radius about c

        internal static Shape Box(Collider col, Vector3 c, Quaternion q, Vector3 h)
        {
            return new Shape { col = col, box = true, c = c, h = h, x = q * Vector3.right, y = q * Vector3.up,
                z = q * Vector3.forward, bound = h.magnitude };
        }

        internal static Shape Core(Collider col, Vector3 a, Vector3 b, float r)
        {
            return new Shape { col = col, a = a, b = b, r = r, c = (a + b) * 0.5f, bound = (b - a).magnitude * 0.5f + r };
        }

        Vector3 Local(Vector3 p)
        {
            Vector3 d = p - c;
            return new Vector3(Vector3.Dot(d, x), Vector3.Dot(d, y), Vector3.Dot(d, z));
        }

        Vector3 World(Vector3 l) => c + x * l.x + y * l.y + z * l.z;

        Vector3 OnCore(Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len > 1e-12f ? a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len, 0f, 1f) : a;
        }

        // Signed distance from p to the shape, negative inside.
        internal float Dist(Vector3 p)
        {
            if (!box)
            {
                return (p - OnCore(p)).magnitude - r;
            }
            Vector3 l = Local(p);
            float dx = Math.Abs(l.x) - h.x, dy = Math.Abs(l.y) - h.y, dz = Math.Abs(l.z) - h.z;
            float outside = new Vector3(Math.Max(dx, 0), Math.Max(dy, 0), Math.Max(dz, 0)).magnitude;
            return outside + Math.Min(Math.Max(dx, Math.Max(dy, dz)), 0);
        }

        // The point of the solid shape nearest to p (p itself when inside).
        internal Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                Vector3 l = Local(p);
                return World(new Vector3(Math.Clamp(l.x, -h.x, h.x), Math.Clamp(l.y, -h.y, h.y), Math.Clamp(l.z, -h.z, h.z)));
            }
            Vector3 q = OnCore(p), v = p - q;
            float m = v.magnitude;
            return m <= r ? p : q + v * (r / m);
        }

        // Outward unit normal of the surface nearest to p.
        internal Vector3 Normal(Vector3 p)
        {
            Vector3 v = p - Closest(p);
            float m = v.magnitude;
            if (m > 1e-5f)
            {
                return v / m;
            }
            if (!box)
            {
                v = p - OnCore(p);
                m = v.magnitude;
                return m > 1e-9f ? v / m : Vector3.up;
            }
            // On or inside a box: the face it is least deep behind.
            Vector3 l = Local(p);
            float dx = Math.Abs(l.x) - h.x, dy = Math.Abs(l.y) - h.y, dz = Math.Abs(l.z) - h.z;
            if (dx >= dy && dx >= dz)
            {
                return l.x < 0 ? -x : x;
            }
            if (dy >= dz)
            {
                return l.y < 0 ? -y : y;
            }
            return l.z < 0 ? -z : z;
        }

        // Least signed distance over the segment p-q, and the segment point where it is.
        internal float SegDist(Vector3 p, Vector3 q, out Vector3 at)
        {
            Vector3 pq = q - p;
            if (pq.sqrMagnitude < 1e-12f)
            {
                at = p;
                return Dist(p);
            }
            float fm, s = Physics.Minimum(u => Dist(p + pq * u), 0, 1, 34, out fm);
            at = p + pq * s;
            return fm;
        }

        // Whether two shapes overlap (touching is not overlapping).
        internal static bool Overlap(Shape s, Shape t)
        {
            if ((s.c - t.c).magnitude >= s.bound + t.bound)
            {
                return false;
            }
            if (!s.box)
            {
                return t.SegDist(s.a, s.b, out _) < s.r;
            }
            if (!t.box)
            {
                return s.SegDist(t.a, t.b, out _) < t.r;
            }
            // Two boxes: separating axis test over the 3 + 3 face axes and the 9 edge cross products.
            Vector3[] ax = { s.x, s.y, s.z }, bx = { t.x, t.y, t.z };
            Vector3 d = t.c - s.c;
            for (int i = 0; i < 15; i++)
            {
                Vector3 n = i < 3 ? ax[i] : i < 6 ? bx[i - 3] : Vector3.Cross(ax[(i - 6) / 3], bx[(i - 6) % 3]);
                if (n.sqrMagnitude < 1e-10f)
                {
                    continue;
                }
                if (Math.Abs(Vector3.Dot(d, n)) >= s.Reach(n) + t.Reach(n))
                {
                    return false;
                }
            }
            return true;
        }

        // Half the box's extent along n.
        float Reach(Vector3 n) =>
            h.x * Math.Abs(Vector3.Dot(x, n)) + h.y * Math.Abs(Vector3.Dot(y, n)) + h.z * Math.Abs(Vector3.Dot(z, n));
    }
}

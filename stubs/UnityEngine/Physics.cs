// Stand-in for the Unity engine's Physics: ray, sphere and capsule casts and sphere overlaps against the enabled
// colliders of active scene objects (triggers included), and the physics step: move the rigidbodies, then send
// OnTrigger*/OnCollision* to the pairs that overlap. Casts find the first contact numerically: the gap between the
// moving shape and a collider is convex along the path, so a golden-section search for its least value and a
// bisection for where it reaches zero give the contact to well within 1e-3.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2); // all but "Ignore Raycast"
        const float Eps = 1e-5f;                    // grazes shallower than this are no contact

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static Dictionary<(Collider, Collider), bool> touching = NewPairs();

        internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers) =>
            First(ray.origin, ray.origin, 0, ray.direction, distance, layerMask, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            First(origin, origin, radius, direction, distance, layerMask, out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, origin, radius, direction, distance, layerMask, true).ToArray();

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction,
            out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            First(point1, point2, radius, direction, distance, layerMask, out hitInfo);

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(point1, point2, radius, direction, distance, layerMask, true).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Collider> found = new List<Collider>();
            foreach (Shape s in Shapes(layerMask))
            {
                if (s.Dist(position) < radius)
                {
                    found.Add(s.col);
                }
            }
            return found.ToArray();
        }

        // The shapes of the live colliders on the mask's layers.
        static List<Shape> Shapes(int mask)
        {
            colliders.RemoveAll(c => !c);
            List<Shape> shapes = new List<Shape>();
            foreach (Collider c in colliders)
            {
                if (c.Live && (mask & (1 << c.gameObject.layer)) != 0)
                {
                    shapes.Add(c.Shape());
                }
            }
            return shapes;
        }

        static bool First(Vector3 a, Vector3 b, float r, Vector3 dir, float max, int mask, out RaycastHit hit)
        {
            hit = default;
            bool found = false;
            foreach (RaycastHit h in Cast(a, b, r, dir, max, mask, false))
            {
                if (!found || h.distance < hit.distance)
                {
                    hit = h;
                    found = true;
                }
            }
            return found;
        }

        // Sweeps the core a-b with radius r along dir; starts: report colliders overlapped at the start.
        static List<RaycastHit> Cast(Vector3 a, Vector3 b, float r, Vector3 dir, float max, int mask, bool starts)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float len = dir.magnitude;
            if (!(len > 1e-9f) || !(max >= 0) || !(r >= 0))
            {
                return hits;
            }
            dir /= len;
            foreach (Shape s in Shapes(mask))
            {
                RaycastHit h = default;
                if (Sweep(s, a, b, r, dir, max, starts, ref h) != 0)
                {
                    hits.Add(h);
                }
            }
            return hits;
        }

        // First contact of the core a-b (radius r) moving along the unit dir up to max against s: 1 a hit, -1 an
        // overlap at the start (reported only if starts), 0 none.
        internal static int Sweep(Shape s, Vector3 a, Vector3 b, float r, Vector3 dir, float max, bool starts,
            ref RaycastHit hit)
        {
            // Only the stretch of the path where the bounding spheres meet can touch.
            Vector3 m = (a + b) * 0.5f - s.c;
            float reach = s.bound + r + (b - a).magnitude * 0.5f + Eps;
            float pm = Vector3.Dot(m, dir), disc = pm * pm - m.sqrMagnitude + reach * reach;
            if (disc < 0)
            {
                return 0;
            }
            float sq = (float)Math.Sqrt(disc), t0 = Math.Max(-pm - sq, 0), t1 = Math.Min(-pm + sq, max);
            if (t0 > t1)
            {
                return 0;
            }
            Func<float, float> gap = t => s.SegDist(a + dir * t, b + dir * t, out _) - r;
            float g0 = gap(t0), lo = t0, hi = t1;
            Vector3 at;
            if (g0 < -Eps)
            {
                if (!starts || t0 > 0)
                {
                    return 0;
                }
                s.SegDist(a, b, out at);
                hit = new RaycastHit { point = s.Closest(at), normal = -dir, distance = 0, collider = s.col };
                return -1;
            }
            if (gap(t1) >= -Eps && (hi = Dip(gap, t0, t1)) < 0)
            {
                return 0;
            }
            // Bisection between a point outside (lo) and one inside (hi).
            for (int i = 0; i < 60 && g0 > 0 && hi - lo > 1e-6f + 1e-7f * hi; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (gap(mid) > 0)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            s.SegDist(a + dir * lo, b + dir * lo, out at);
            hit = new RaycastHit { point = s.Closest(at), normal = s.Normal(at), distance = lo, collider = s.col };
            return 1;
        }

        // A point of [lo, hi] where the convex f, which changes no faster than t, is below -Eps; -1 if there is
        // none. Golden-section steps keep the least point bracketed; once the best value less the bracket's width
        // stays above -Eps, there is none.
        static float Dip(Func<float, float> f, float lo, float hi)
        {
            float x1 = lo + G * (hi - lo), x2 = hi - G * (hi - lo), f1 = f(x1), f2 = f(x2);
            for (int n = 0; n < 80; n++)
            {
                if (f1 < -Eps || f2 < -Eps)
                {
                    return f1 < f2 ? x1 : x2;
                }
                if (Math.Min(f1, f2) - (hi - lo) >= -Eps)
                {
                    break;
                }
                Golden(f, ref lo, ref hi, ref x1, ref x2, ref f1, ref f2);
            }
            return -1;
        }

        const float G = 0.381966f;

        // Narrows [lo, hi] about the least of f, keeping x1 < x2 inside it with their values f1, f2.
        static void Golden(Func<float, float> f, ref float lo, ref float hi, ref float x1, ref float x2, ref float f1,
            ref float f2)
        {
            if (f1 <= f2)
            {
                hi = x2;
                x2 = x1;
                f2 = f1;
                x1 = lo + G * (hi - lo);
                f1 = f(x1);
            }
            else
            {
                lo = x1;
                x1 = x2;
                f1 = f2;
                x2 = hi - G * (hi - lo);
                f2 = f(x2);
            }
        }

        // Golden-section search for the least value of a convex f on [lo, hi]; returns where, fm the value.
        internal static float Minimum(Func<float, float> f, float lo, float hi, int n, out float fm)
        {
            float l0 = lo, h0 = hi, x1 = lo + G * (hi - lo), x2 = hi - G * (hi - lo), f1 = f(x1), f2 = f(x2);
            while (n-- > 0)
            {
                Golden(f, ref lo, ref hi, ref x1, ref x2, ref f1, ref f2);
            }
            float x = f1 <= f2 ? x1 : x2, fl = f(l0), fh = f(h0);
            fm = Math.Min(f1, f2);
            if (fl < fm)
            {
                x = l0;
                fm = fl;
            }
            if (fh < fm)
            {
                x = h0;
                fm = fh;
            }
            return x;
        }

        internal static void Step(float dt)
        {
            bodies.RemoveAll(rb => !rb);
            foreach (Rigidbody rb in bodies.ToArray())
            {
                if (rb && rb.gameObject.inScene)
                {
                    rb.Step(dt);
                }
            }
            Contacts();
        }

        // Pairs that overlap with a rigidbody on at least one side (not the same one) get Enter, then Stay each
        // step, and Exit once they stop overlapping while both are still there; a destroyed or disabled collider's
        // pairs end without Exit.
        static void Contacts()
        {
            List<Shape> live = Shapes(~0);
            Rigidbody[] rbs = live.ConvertAll(s => s.col.attachedRigidbody).ToArray();
            Dictionary<(Collider, Collider), bool> now = NewPairs();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    if (((bool)rbs[i] || (bool)rbs[j]) && !ReferenceEquals(rbs[i], rbs[j]) && Shape.Overlap(live[i], live[j]))
                    {
                        now[(live[i].col, live[j].col)] = live[i].col.isTrigger || live[j].col.isTrigger;
                    }
                }
            }
            List<(Collider, Collider, bool, string)> sends = new List<(Collider, Collider, bool, string)>();
            foreach (KeyValuePair<(Collider, Collider), bool> p in touching)
            {
                if (!now.ContainsKey(p.Key) && p.Key.Item1.Live && p.Key.Item2.Live)
                {
                    sends.Add((p.Key.Item1, p.Key.Item2, p.Value, "Exit"));
                }
            }
            foreach (KeyValuePair<(Collider, Collider), bool> p in now)
            {
                sends.Add((p.Key.Item1, p.Key.Item2, p.Value, touching.ContainsKey(p.Key) ? "Stay" : "Enter"));
            }
            touching = now;
            foreach ((Collider x, Collider y, bool trigger, string phase) in sends)
            {
                Send(x, y, trigger, phase);
                Send(y, x, trigger, phase);
            }
        }

        // To the collider's object, and to its rigidbody's object where that is another one.
        static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            if (!self)
            {
                return;
            }
            string name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            object arg = trigger ? other : new Collision();
            GameObject go = self.gameObject;
            go.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.attachedRigidbody;
            if (rb && !ReferenceEquals(rb.gameObject, go))
            {
                rb.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        static Dictionary<(Collider, Collider), bool> NewPairs() =>
            new Dictionary<(Collider, Collider), bool>(new SamePair());

        sealed class SamePair : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) p, (Collider, Collider) q) =>
                ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2);

            public int GetHashCode((Collider, Collider) p) =>
                RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2);
        }

        internal static void Reset()
        {
            colliders.Clear();
            bodies.Clear();
            touching = NewPairs();
        }
    }
}

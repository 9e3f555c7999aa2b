// Stand-in for the Unity engine's CapsuleCollider: a capsule about center along the local axis direction (0 x, 1 y,
// 2 z), height end to end; the radius scales by the larger of the other two scale components, the height by its
// axis's.
using System;

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;

        internal override Shape Shape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, c = t.TransformPoint(center);
            int k = direction;
            float r = radius * (k == 0 ? MaxAbs(s.y, s.z) : k == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y));
            float half = Math.Max(height * Math.Abs(k == 0 ? s.x : k == 1 ? s.y : s.z) * 0.5f - r, 0);
            Vector3 axis = t.rotation * (k == 0 ? Vector3.right : k == 1 ? Vector3.up : Vector3.forward) * half;
            return UnityEngine.Shape.Core(this, c - axis, c + axis, r);
        }
    }
}

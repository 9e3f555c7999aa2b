// Stand-in for the Unity engine's CapsuleCollider: a capsule about its transform's position along the local y axis,
// height end to end; the radius scales by the larger of the x and z scale components, the height by y's.
using System;

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;

        internal override Shape Shape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, c = t.position;
            float r = radius * MaxAbs(s.x, s.z);
            Vector3 axis = t.up * Math.Max(height * Math.Abs(s.y) * 0.5f - r, 0);
            return UnityEngine.Shape.Core(this, c - axis, c + axis, r);
        }
    }
}

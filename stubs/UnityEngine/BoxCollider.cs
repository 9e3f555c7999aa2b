// Stand-in for the Unity engine's BoxCollider: a box of size about center in its transform (position, rotation,
// scale).
using System;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape Shape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, z = size;
            return UnityEngine.Shape.Box(this, t.TransformPoint(center), t.rotation,
                new Vector3(Math.Abs(z.x * s.x), Math.Abs(z.y * s.y), Math.Abs(z.z * s.z)) * 0.5f);
        }
    }
}

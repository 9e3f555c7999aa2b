// Stand-in for the Unity engine's SphereCollider: a sphere of radius about center in its transform; the radius
// scales by the largest scale component.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape Shape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, c = t.TransformPoint(center);
            return UnityEngine.Shape.Core(this, c, c, radius * MaxAbs(s.x, MaxAbs(s.y, s.z)));
        }
    }
}

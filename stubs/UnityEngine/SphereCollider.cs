// Stand-in for the Unity engine's SphereCollider: a sphere of radius about its transform's position; the radius
// scales by the largest scale component.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape Shape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, c = t.position;
            return UnityEngine.Shape.Core(this, c, c, radius * MaxAbs(s.x, MaxAbs(s.y, s.z)));
        }
    }
}

// Stand-in for the Unity engine's RaycastHit: what a ray or shape cast reports about one collider it met.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        // Unit, from the surface toward the cast shape.
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
}

// Stand-in for the Unity engine's Camera: a perspective view along its transform's forward over the whole screen
// (vertical field of view in degrees); screen pixels from the bottom left, viewport 0..1, z the depth along forward.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fov = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        // The first enabled camera on an active scene object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (GameObject g in Host.Objects())
                    if (g.tag == "MainCamera" && !g.destroyed && g.GetComponent<Camera>() is Camera c && c.enabled)
                        return c;
                return null;
            }
        }

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public float aspect => (float)Screen.width / Screen.height;
        float halfHeight => Mathf.Tan(fov * Mathf.Deg2Rad / 2f);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = halfHeight * c.z;
            return new Vector3(0.5f + c.x / (2 * h * aspect), 0.5f + c.y / (2 * h), c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = halfHeight * v.z;
            Vector3 c = new Vector3((v.x - 0.5f) * 2 * h * aspect, (v.y - 0.5f) * 2 * h, v.z);
            return transform.position + transform.rotation * c;
        }

        static Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));

        // From the near plane, away from the camera through the pixel.
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}

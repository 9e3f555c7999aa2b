// Stand-in for the Unity engine's Transform: local position, rotation and scale under an optional parent,
// world values derived through the parent chain, and the children (foreach gives them).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();

        public Vector3 localEulerAngles
        {
            // This can only be set here, while Unity's localEulerAngles can also be read back.
            set => lr = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        internal Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(lp, lr, ls);
                return parentT == null ? m : parentT.localToWorldMatrix * m;
            }
        }


        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = lp + lr * Vector3.Scale(ls, p);
            return parentT == null ? q : parentT.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        // Rotates by Euler angles about the local axes.
        public void Rotate(Vector3 eulerAngles) => lr = lr * Quaternion.Euler(eulerAngles);

        // Reparenting keeps the world position, rotation and scale.
        public Transform parent
        {
            get => parentT;
            set
            {
                for (Transform t = value; t != null; t = t.parentT)
                    if (t == this) return;
                if (value == parentT) return;
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                parentT?.kids.Remove(this);
                parentT = value;
                value?.kids.Add(this);
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                position = p;
                rotation = r;
                ls = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
            }
        }

        /// <summary>
        /// This matches only a direct child by its whole name, unlike Unity, which follows a name
        /// containing slashes down the hierarchy as a path.
        /// </summary>
        public Transform FindChild(string name) => kids.Find(k => k.name == name);
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
    }
}

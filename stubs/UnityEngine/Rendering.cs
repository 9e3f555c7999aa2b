// Stand-in for the Unity engine's rendering state: Renderer/MeshRenderer, Material, Texture, MeshFilter, Mesh,
// CombineInstance, and the GUI pieces (GUIElement, GUIText, GUILayer, GUI, ScaleMode). Nothing is drawn; they
// hold what the scripts set, and meshes combine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;

        internal Material Copy()
        {
            Material m = (Material)MemberwiseClone();
            m.objName = objName + " (Instance)";
            return m;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material shared;
        [NonSerialized] bool own;

        // This renderer's own material: a copy of the one it shares, made at the first use.
        public Material material
        {
            get
            {
                if (!own) shared = shared == null ? new Material() : shared.Copy();
                own = true;
                return shared;
            }
            set
            {
                shared = value;
                own = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] bool own;

        // This filter's own mesh: a copy of the one it shares (or a new one), made at the first use.
        public Mesh mesh
        {
            get
            {
                if (!own) shared = shared == null ? new Mesh() : shared.Copy();
                own = true;
                return shared;
            }
            set
            {
                shared = value;
                own = true;
            }
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0], uvs2 = new Vector2[0];
        int[] tris = new int[0];

        // Arrays go in and out as copies.
        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set => verts = (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])uvs.Clone();
            set => uvs = (Vector2[])value.Clone();
        }

        public Vector2[] uv2
        {
            get => (Vector2[])uvs2.Clone();
            set => uvs2 = (Vector2[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])tris.Clone();
            set => tris = (int[])value.Clone();
        }

        internal Mesh Copy()
        {
            Mesh m = (Mesh)MemberwiseClone();
            m.objName = objName + " Instance";
            return m;
        }

        public void Clear()
        {
            verts = new Vector3[0];
            uvs = uvs2 = new Vector2[0];
            tris = new int[0];
        }

        // Normals are only drawn, and nothing is drawn.
        public void RecalculateNormals()
        {
        }

        // One mesh of all the parts, each moved by its matrix.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>();
            List<Vector2> u = new List<Vector2>(), u2 = new List<Vector2>();
            List<int> t = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                foreach (int i in m.tris)
                    t.Add(i + v.Count);
                foreach (Vector3 p in m.verts)
                    v.Add(ci.transform.MultiplyPoint3x4(p));
                u.AddRange(m.uvs.Length == m.verts.Length ? m.uvs : new Vector2[m.verts.Length]);
                u2.AddRange(m.uvs2.Length == m.verts.Length ? m.uvs2 : new Vector2[m.verts.Length]);
            }
            verts = v.ToArray();
            uvs = u.ToArray();
            uvs2 = u2.ToArray();
            tris = t.ToArray();
        }
    }

    public class GUIElement : Behaviour { }

    public class GUIText : GUIElement
    {
        public string text = "";
    }

    // No GUI elements are drawn, so no hit.
    public class GUILayer : Behaviour
    {
        public GUIElement HitTest(Vector3 screenPosition) => null;
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class GUI
    {
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
    }
}

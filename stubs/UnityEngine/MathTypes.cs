// Stand-in for the Unity engine's Mathf, Color, Rect, Ray, Bounds and Random: plain value maths.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Acos(float f) => (float)Math.Acos(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1) { }

        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color white => new Color(1, 1, 1);
        public static Color green => new Color(0, 1, 0);
        public static Color cyan => new Color(0, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        /// <summary>
        /// Unity compares colours approximately, within a small epsilon, through Vector4; here the
        /// four channels must match exactly.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        // Edges at the minimum are inside, those at the maximum outside.
        public bool Contains(Vector2 p)
        {
            // A negative width or height is treated here as the same rectangle flipped, while
            // Unity's one-argument Contains then gives false unless allowInverse is passed.
            return p.x >= Math.Min(x, x + width) && p.x < Math.Max(x, x + width) && p.y >= Math.Min(y, y + height) && p.y < Math.Max(y, y + height);
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct Bounds
    {
        public Vector3 center;

        /// <summary>
        /// Unity's Bounds also has a size and extents; here it carries only a centre.
        /// </summary>
        public Bounds(Vector3 center)
        {
            this.center = center;
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        // max exclusive; an empty range gives min.
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        // max inclusive.
        public static float Range(float min, float max) => min + (float)(rng.Next() / (double)(int.MaxValue - 1)) * (max - min);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double r = Math.Sqrt(rng.NextDouble()), t = rng.NextDouble() * 2 * Math.PI;
                return new Vector2((float)(r * Math.Cos(t)), (float)(r * Math.Sin(t)));
            }
        }
    }
}

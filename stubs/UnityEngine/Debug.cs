// Stand-in for the Unity engine's Debug (logs print to the console; DrawRay/DrawLine are recorded in
// Host.DebugLines) and LayerMask (the built-in layers plus the user layers of ProjectSettings/TagManager.txt).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct DebugLine
    {
        public Vector3 start, end;
        public Color color;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);

        /// <summary>
        /// Lines pile up in Host.DebugLines until Host.Reset clears them; Unity's DrawLine with no
        /// duration shows a line for a single frame.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            Host.DebugLines.Add(new DebugLine { start = start, end = end, color = color });
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) => DrawLine(start, start + dir, color);
    }

    public struct LayerMask
    {
        int mask;
        static Dictionary<string, int> layers;

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        // -1 for a name no layer has.
        public static int NameToLayer(string layerName)
        {
            if (layers == null)
            {
                Dictionary<string, int> d = new Dictionary<string, int> { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
                string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.txt");
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int colon = line.IndexOf(':');
                        if (!line.TrimStart().StartsWith("#") && colon > 0 && int.TryParse(line.Substring(0, colon), out int n))
                            d[line.Substring(colon + 1).Trim()] = n;
                    }
                layers = d;
            }
            return layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }
}

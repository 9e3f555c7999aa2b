// Stand-in for the Unity engine's Input, KeyCode, TouchPhase and Screen: the state the host sets through Host.SetKey,
// SetMouseButton and SetMousePosition; Down/Up edges last one frame. No touch screen: touchCount is 0. The screen is
// 1024 by 768.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space = 32,
        A = 97,
        B = 98,
        D = 100,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public static class Input
    {
        internal sealed class Switches
        {
            public readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
        }

        internal static Switches keys = new Switches(), buttons = new Switches();

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => 0;

        public static bool GetKey(KeyCode key) => keys.held.Contains((int)key);
        public static bool GetKeyDown(KeyCode key) => keys.down.Contains((int)key);
        public static bool GetMouseButton(int button) => buttons.held.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttons.down.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttons.up.Contains(button);

        // "Horizontal": the arrows or A/D, -1, 0 or 1.
        public static float GetAxis(string axisName)
        {
            if (axisName != "Horizontal") throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            // Unity's default "Horizontal" axis is smoothed and ramps toward -1 or 1 over several
            // frames; here the value jumps to -1, 0 or 1 in the same frame the keys change.
            return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1 : 0);
        }

        // "Jump": Space.
        public static bool GetButtonDown(string buttonName)
        {
            if (buttonName != "Jump") throw new ArgumentException("Input Button " + buttonName + " is not setup.");
            return GetKeyDown(KeyCode.Space);
        }

        internal static void Set(Switches s, int code, bool down)
        {
            if (down ? s.held.Add(code) : s.held.Remove(code)) (down ? s.down : s.up).Add(code);
        }

        internal static void EndFrame()
        {
            foreach (Switches s in new[] { keys, buttons })
            {
                s.down.Clear();
                s.up.Clear();
            }
        }

        internal static void Reset()
        {
            keys = new Switches();
            buttons = new Switches();
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width => 1024;
        public static int height => 768;
    }
}

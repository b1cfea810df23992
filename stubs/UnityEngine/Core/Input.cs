// Stands in for UnityEngine.Input, KeyCode, Touch and TouchPhase; the host's console feeds it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27, P = 112 }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public static class Input
    {
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static bool[] s_Button = new bool[3], s_ButtonDown = new bool[3], s_ButtonUp = new bool[3];

        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetMouseButton(int button) { return s_Button[button]; }
        public static bool GetMouseButtonDown(int button) { return s_ButtonDown[button]; }
        public static bool GetMouseButtonUp(int button) { return s_ButtonUp[button]; }

        /// <summary>Host feed: the key is down during the next frame.</summary>
        public static void PressKey(KeyCode key) { s_Down.Add(key); }

        /// <summary>Host feed: presses or releases a mouse button from the next frame on.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (s_Button[button] == pressed) return;
            s_Button[button] = pressed;
            (pressed ? s_ButtonDown : s_ButtonUp)[button] = true;
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            for (int i = 0; i < 3; i++) s_ButtonDown[i] = s_ButtonUp[i] = false;
        }
    }
}

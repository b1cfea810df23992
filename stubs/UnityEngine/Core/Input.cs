// Stands in for UnityEngine.Input, KeyCode, Touch and TouchPhase; the host's console feeds it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>(), s_Held = new HashSet<KeyCode>();
        static bool[] s_Button = new bool[3], s_ButtonDown = new bool[3], s_ButtonUp = new bool[3];

        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButton(int button) { return s_Button[button]; }
        public static bool GetMouseButtonDown(int button) { return s_ButtonDown[button]; }
        public static bool GetMouseButtonUp(int button) { return s_ButtonUp[button]; }

        /// <summary>Host feed: the key is down during the next frame and up the frame after.</summary>
        public static void PressKey(KeyCode key) { s_Down.Add(key); s_Held.Add(key); }

        /// <summary>Host feed: presses or releases a mouse button from the next frame on.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (s_Button[button] == pressed) return;
            s_Button[button] = pressed;
            (pressed ? s_ButtonDown : s_ButtonUp)[button] = true;
        }

        internal static void EndFrame()
        {
            s_Up.Clear();
            s_Up.UnionWith(s_Held);
            s_Held.Clear();
            s_Down.Clear();
            for (int i = 0; i < 3; i++) s_ButtonDown[i] = s_ButtonUp[i] = false;
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): Input, as the host sets it (mouse, keys, touches).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306 }
    public enum TouchPhase { Began, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public class Gyroscope
    {
        public Vector3 gravity;
    }

    public static class Input
    {
        static readonly HashSet<object> held = new HashSet<object>(), down = new HashSet<object>(), up = new HashSet<object>();
        public static Vector3 mousePosition;
        public static Vector3 acceleration;
        public static Touch[] touches = new Touch[0];
        public static readonly Gyroscope gyro = new Gyroscope();

        public static bool GetMouseButton(int button) { return held.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(button); }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static void Press(object buttonOrKey) { if (held.Add(buttonOrKey)) down.Add(buttonOrKey); }
        public static void Release(object buttonOrKey) { if (held.Remove(buttonOrKey)) up.Add(buttonOrKey); }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); mousePosition = acceleration = Vector3.zero; touches = new Touch[0]; }
    }
}

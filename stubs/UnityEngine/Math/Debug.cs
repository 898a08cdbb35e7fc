// Stand-in for the Unity engine (UnityEngine): Debug, logging to the console; line drawing is not shown.
using System;

namespace UnityEngine
{
    public enum LogType { }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }
}

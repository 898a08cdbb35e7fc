// Stand-in for the Unity engine (UnityEngine): Time, Application, Screen and SystemInfo, as the host sets them.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal static float levelStart;
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad { get { return time - levelStart; } }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum DeviceType { Desktop = 3 }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        public static int loadedLevel { get; internal set; } = -1;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
        }
        public static void LoadLevel(string name) { UnityPlayer.LoadLevel(name); }
        public static void LoadLevel(int index) { UnityPlayer.LoadLevel(index); }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
        public static void Quit() { UnityPlayer.Quit(); }
    }

    public static class Screen
    {
        public static int width = 1024, height = 768;
        public static float dpi = 96;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static int graphicsMemorySize = 0;
        public static int graphicsShaderLevel = 0;
        public static bool supports3DTextures = true;
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
    }
}

// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file (PlayerPrefs.File, or env TOPOPT_PREFS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public static string File = Environment.GetEnvironmentVariable("TOPOPT_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".topopt-playerprefs.json");
        static Dictionary<string, string[]> prefs;
        static string loadedFrom;

        static Dictionary<string, string[]> Prefs
        {
            get
            {
                if (loadedFrom != File)
                {
                    loadedFrom = File;
                    var json = System.IO.File.Exists(File) ? System.IO.File.ReadAllText(File) : "";
                    prefs = json.Trim() == "" ? new Dictionary<string, string[]>() : JsonSerializer.Deserialize<Dictionary<string, string[]>>(json);
                }
                return prefs;
            }
        }

        static string Get(string key, string kind) { return Prefs.TryGetValue(key, out var v) && v[0] == kind ? v[1] : null; }
        static void Set(string key, string kind, string value) { Prefs[key] = new[] { kind, value }; }

        public static string GetString(string key, string defaultValue = "") { return Get(key, "s") ?? defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v); }
        public static void SetString(string key, string value) { Set(key, "s", value); }
        public static void SetInt(string key, int value) { Set(key, "i", value.ToString()); }
        public static void Save() { System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Prefs)); }
    }
}

// Stand-in for the Unity engine (UnityEngine): Resources.Load and TextAsset, read from 002_Assets/src/Assets/Resources.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public readonly byte[] bytes;
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public static class Resources
    {
        public static string Root = Find(Directory.GetCurrentDirectory()) ?? Find(AppContext.BaseDirectory);

        static string Find(string dir)
        {
            for (; dir != null; dir = Path.GetDirectoryName(dir))
            {
                var r = Path.Combine(dir, "002_Assets", "src", "Assets", "Resources");
                if (Directory.Exists(r)) return r;
            }
            return null;
        }

        public static Object Load(string path)
        {
            var dir = Path.Combine(Root ?? "", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI. Nothing is drawn: controls answer from the host's presses, and GUIHost lists what the last OnGUI pass showed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUIHost
    {
        static List<string> pending = new List<string>(), pressed = new List<string>();
        public static IList<string> Controls = new List<string>();

        public static void BeginFrame()
        {
            Controls = new List<string>();
            pressed = pending;
            pending = new List<string>();
        }

        public static void Press(string text) { pending.Add(text); }

        internal static bool Show(string kind, string text)
        {
            Controls.Add(kind + ": " + text);
            return pressed.Remove(text);
        }
    }

    public class Font : Object { }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public string name = "";
        public Font font;
        public int fontSize;

        float Size { get { return fontSize > 0 ? fontSize : 13f; } }
        float LineWidth(string line) { return line.Length * Size * 0.6f; }

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = content.text.Split('\n');
            float w = 0f;
            foreach (string l in lines) w = Mathf.Max(w, LineWidth(l));
            return new Vector2(w, lines.Length * Size * 1.2f);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            int n = 0;
            foreach (string l in content.text.Split('\n')) n += Mathf.Max(1, Mathf.CeilToInt(LineWidth(l) / width));
            return n * Size * 1.2f;
        }

        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
        {
            minWidth = maxWidth = CalcSize(content).x;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle box = new GUIStyle(), button = new GUIStyle(), label = new GUIStyle(), toggle = new GUIStyle();
        public GUIStyle[] customStyles = new GUIStyle[0];

        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle s in customStyles) if (s.name == styleName) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }

    public static class GUI
    {
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }

        public static void Box(Rect position, string text, GUIStyle style = null) { if (text != "") GUIHost.Show("box", text); }
        public static void Label(Rect position, string text, GUIStyle style = null) { GUIHost.Show("label", text); }
        public static void Label(Rect position, GUIContent content, GUIStyle style = null) { GUIHost.Show("label", content.text); }
        public static bool Button(Rect position, string text, GUIStyle style = null) { return GUIHost.Show("button", text); }
        public static void DrawTexture(Rect position, Texture image)
        {
            if (image == null) Debug.LogWarning("null texture passed to GUI.DrawTexture");
            else GUIHost.Show("texture", image.name);
        }
    }
}

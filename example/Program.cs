// The host: loads a scene and runs frames, one typed command per line on standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = null;
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--server" && i + 1 < args.Length) DB.SERVER = args[++i];
            else if (args[i] == "--redirect" && i + 1 < args.Length) WWW.Redirect = args[++i];
            else scene = args[i];
        Scenes.Register();
        if (scene == null)
        {
            Console.Error.WriteLine("usage: example SCENE [--server URL] [--redirect URL]");
            return 1;
        }
        UnityPlayer.LoadLevel(scene);
        UnityPlayer.Frame();
        for (string line; !UnityPlayer.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            try { Host.Run(line.Trim()); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        if (!UnityPlayer.QuitRequested) Application.Quit();
        UnityPlayer.Reset();
        PlayerPrefs.Save();
        return 0;
    }
}

public static class Host
{
    public static void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ')).Trim() : "";
        switch (words[0])
        {
            case "click": Act(rest, NGUIHost.Click); break;
            case "drag": Act(words[1], go => NGUIHost.Drag(go, new Vector2(Number(words[2]), Number(words[3])))); break;
            case "type": Act(words.Length > 1 ? words[1] : "", go => NGUIHost.Type(go, words.Length > 2 ? rest.Substring(words[1].Length).Trim() : "")); break;
            case "gui": GUIHost.Press(rest); UnityPlayer.Frame(); break;
            case "mouse":
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                if (words.Length > 3 && words[3] == "down") Input.Press(0);
                if (words.Length > 3 && words[3] == "up") Input.Release(0);
                UnityPlayer.Frame();
                break;
            case "key":
                var key = Enum.Parse<KeyCode>(words[1], true);
                if (words.Length < 3 || words[2] == "down") Input.Press(key);
                if (words.Length < 3) UnityPlayer.Frame();
                if (words.Length < 3 || words[2] == "up") Input.Release(key);
                UnityPlayer.Frame();
                break;
            case "frames": UnityPlayer.Frames(int.Parse(words[1])); break;
            case "wait": UnityPlayer.Wait(Number(words[1])); break;
            case "show": Show(); break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
    }

    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static void Act(string name, Action<GameObject> act)
    {
        int hash = name.LastIndexOf('#');
        var go = hash < 0 ? GameObject.Find(name) : UnityPlayer.Objects().Where(g => g.name == name.Substring(0, hash) && g.activeInHierarchy).ElementAtOrDefault(int.Parse(name.Substring(hash + 1)) - 1);
        if (go == null) Console.WriteLine("no active object " + name);
        else act(go);
        UnityPlayer.Frame();
    }

    public static void Show()
    {
        foreach (var go in UnityPlayer.Objects().Where(g => g.transform.parent == null && g.activeInHierarchy).ToList()) Show(go.transform, "");
        foreach (var c in GUIHost.Controls) Console.WriteLine("gui " + c);
    }

    static void Show(Transform t, string indent)
    {
        string said = NGUIHost.Describe(t.gameObject);
        Console.WriteLine(indent + t.name + (said != null ? ": " + said : ""));
        var shown = t.Cast<Transform>().Where(c => c.gameObject.activeSelf).ToList();
        for (int i = 0; i < shown.Count; i++)
        {
            int same = 1;
            while (i + same < shown.Count && shown[i + same].name == shown[i].name && shown[i + same].childCount == 0 && NGUIHost.Describe(shown[i + same].gameObject) == null) same++;
            Show(shown[i], indent + "  ");
            if (same > 1) Console.WriteLine(indent + "  ... and " + (same - 1) + " more " + shown[i].name);
            i += same - 1;
        }
    }
}

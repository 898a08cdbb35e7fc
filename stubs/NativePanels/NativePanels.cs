// Stand-in for the NativePanels native dialog plugin: each dialog reads the user's answer as a typed line on the console.
using System;
using System.IO;

public static class NativePanels
{
    public enum MessageButtons { OK, YESNO }

    static string Ask(string prompt)
    {
        Console.WriteLine(prompt);
        return (Console.In.ReadLine() ?? "").Trim();
    }

    public static int SetWarningMessage(string message, MessageButtons buttons)
    {
        if (buttons == MessageButtons.OK)
            return Ask("[Warning] " + message + " (ok; empty line closes)") == "" ? -1 : 1;
        while (true)
        {
            string answer = Ask("[Warning] " + message + " (yes/no; empty line cancels)").ToLowerInvariant();
            if (answer == "") return -1;
            if (answer == "yes" || answer == "y") return 1;
            if (answer == "no" || answer == "n") return 0;
        }
    }

    public static string OpenFileDialog(string[] extensions)
    {
        while (true)
        {
            string path = Ask("[Open file] path to a file (" + string.Join(", ", extensions) + "; empty line cancels)");
            if (path == "") return "";
            if (File.Exists(path) && Array.Exists(extensions, e => path.EndsWith("." + e.TrimStart('.'), StringComparison.OrdinalIgnoreCase)))
                return Path.GetFullPath(path);
            Console.WriteLine("No such file with one of those extensions: " + path);
        }
    }

    public static string SaveFileDialog(string name, string extension)
    {
        while (true)
        {
            string path = Ask("[Save file] path to save " + name + "." + extension + " as (a folder keeps that name; empty line cancels)");
            if (path == "") return "";
            if (Directory.Exists(path)) path = Path.Combine(path, name);
            if (Path.GetExtension(path) == "") path += "." + extension;
            path = Path.GetFullPath(path);
            if (Directory.Exists(Path.GetDirectoryName(path))) return path;
            Console.WriteLine("No such folder: " + Path.GetDirectoryName(path));
        }
    }
}

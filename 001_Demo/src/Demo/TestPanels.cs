/*
 * Draws a centred 180x160 box of four immediate-mode buttons on every GUI event; each button calls
 * NativePanels to show an open-file dialog, a save-file dialog or a warning message, and the
 * outcome is logged to the Unity console.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TestPanels : MonoBehaviour
{
    public TestPanels() { }

    public virtual void Start() { }

    public virtual void OnGUI()
    {
        // Centring subtracts half the group size, so a 1920x1080 screen puts the group at (870,
        // 460); the child rects below are relative to this origin.
        GUI.BeginGroup(new Rect(Screen.width * 0.5f - 90, Screen.height * 0.5f - 80, 180, 160));
        GUI.Box(new Rect(0, 0, 180, 160), string.Empty);
        if (GUI.Button(new Rect(20, 20, 140, 30), "Open File")) OpenFile();
        if (GUI.Button(new Rect(20, 50, 140, 30), "Save File")) SaveFile();
        if (GUI.Button(new Rect(20, 80, 140, 30), "Show Warning")) NativePanels.SetWarningMessage("This is a hello world! warning", NativePanels.MessageButtons.OK);
        if (GUI.Button(new Rect(20, 110, 140, 30), "Show Warning 2"))
        {
            int option = NativePanels.SetWarningMessage("This is a hello world! warning with two options", NativePanels.MessageButtons.YESNO);
            Debug.Log("Ths optionReturned was: " + (option).ToString());
        }

        GUI.EndGroup();
    }

    public virtual void OpenFile()
    {
        string path = NativePanels.OpenFileDialog(new string[] { ".txt", ".doc", ".asm" });
        // Any returned path shorter than four characters is logged as cancelled or failed;
        // anything longer is logged as ready.
        if (path.Length < 4) Debug.Log("open process has ben canceled or has failed"); else Debug.Log("file ready to open: " + path);
    }

    public virtual void SaveFile()
    {
        string path = NativePanels.SaveFileDialog("TestFileName", "txt");
        if (path.Length < 4) Debug.Log("save process has ben canceled or has failed"); else Debug.Log("file ready to Save: " + path);
    }

    public virtual void Main() { }
}

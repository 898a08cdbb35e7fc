// The scene builders: what each scene file holds (objects, components, wired fields), one method per scene name.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        UnityPlayer.RegisterScene("NativePanelsDemo", NativePanelsDemo);
    }

    public static void NativePanelsDemo()
    {
        new GameObject("TestPanels").AddComponent<TestPanels>();
    }
}

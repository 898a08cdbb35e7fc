// The scene builders: what each scene file holds (objects, components, wired fields), one method per scene name.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        UnityPlayer.RegisterScene("NativePanelsDemo", NativePanelsDemo);
        UnityPlayer.RegisterScene("InitGame", InitGame);
        UnityPlayer.RegisterScene("MainMenu", MainMenu);
        UnityPlayer.RegisterScene("OfflineMode", OfflineMode);
        UnityPlayer.RegisterScene("MainMenuCategories", MainMenuCategories);
        UnityPlayer.RegisterScene("GameScene", GameScene);
        UnityPlayer.RegisterScene("EditorMenu", EditorMenu);
        UnityPlayer.RegisterScene("EditorLevelsMenu", EditorLevelsMenu);
        UnityPlayer.RegisterScene("Editor", Editor);
        UnityPlayer.RegisterScene("App25", App25);
        UnityPlayer.RegisterScene("App3D", App3D);
    }

    public static void NativePanelsDemo()
    {
        new GameObject("TestPanels").AddComponent<TestPanels>();
    }
}

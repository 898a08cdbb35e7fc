// The 2D game's start scenes: InitGame, the main menu (OfflineMode is the same scene, run offline) and the category and level lists.
using UnityEngine;

public static partial class Scenes
{
    public static void InitGame()
    {
        new GameObject("GlobalValues").AddComponent<GlobalValues>();
        new GameObject("LoadScene").AddComponent<LoadScene>().sceneName = "MainMenu";
    }

    public static void MainMenu()
    {
        var menu = new GameObject("MainMenu").AddComponent<MainMenuGUI>();
        var login = menu.gameObject.AddComponent<Login>();
        login.mainMenuGUI = menu;
        menu.mainGUI = login.mainGUI = Ngui<UIPanel>("MainGUI", menu);
        menu.playButton = Ngui<UIButton>("PlayButton", menu.mainGUI);
        menu.editorButton = Ngui<UIButton>("EditorButton", menu.mainGUI);
        menu.adminButton = login.adminMenu = Ngui<UIButton>("AdminButton", menu.mainGUI, false);
        menu.adminEditLevelsButton = login.adminEditLevelsMenu = Ngui<UIButton>("AdminEditLevelsButton", menu.mainGUI, false);
        menu.helpButton = Ngui<UIButton>("HelpButton", menu.mainGUI);
        menu.aboutButton = Ngui<UIButton>("AboutButton", menu.mainGUI);
        menu.helpPanel = Ngui<UIPanel>("HelpPanel", menu, false);
        Ngui<UIButton>("HelpBackButton", menu.helpPanel);
        menu.aboutPanel = Ngui<UIPanel>("AboutPanel", menu, false);
        Ngui<UIButton>("AboutBackButton", menu.aboutPanel);
        menu.loginPanel = login.onlineMenuAnchor = Ngui<UIAnchor>("LoginPanel", menu);
        login.loginButton = Ngui<UIButton>("LoginButton", menu.loginPanel);
        Ngui<UILabel>("Label", login.loginButton);
        login.loginLabel = Ngui<UILabel>("LoginLabel", menu.loginPanel);
        login.showAnimation = menu.loginPanel.gameObject.AddComponent<TweenPosition>();
        login.showAnimation2 = menu.mainGUI.gameObject.AddComponent<TweenPosition>();
        login.showAnimation.enabled = login.showAnimation2.enabled = false;
        login.enterEmailPanel = Ngui<UIPanel>("EnterEmailPanel", menu, false);
        login.emailInput = Ngui<UIInput>("EmailInput", login.enterEmailPanel);
        Ngui<UILabel>("Label", login.emailInput);
        login.submitEmailButton = Ngui<UIButton>("SubmitEmailButton", login.enterEmailPanel);
        login.cancelEmailButton = Ngui<UIButton>("CancelEmailButton", login.enterEmailPanel);
        login.invalidEmailLabel = Ngui<UILabel>("InvalidEmailLabel", login.enterEmailPanel);
        login.invalidEmailLabel.enabled = false;
        login.msgboxPanel = Ngui<UIPanel>("MsgboxPanel", menu, false);
        login.msgboxTitle = Ngui<UILabel>("MsgboxTitle", login.msgboxPanel);
        login.msgboxBody = Ngui<UILabel>("MsgboxBody", login.msgboxPanel);
        login.msgboxButton = Ngui<UIButton>("MsgboxButton", login.msgboxPanel);
    }

    public static void OfflineMode()
    {
        MainMenu();
    }

    public static void MainMenuCategories()
    {
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("LoadingBar").AddComponent<LoadingBar>();
        var select = new GameObject("SelectCategory").AddComponent<SelectCategoryGUI>();
        var list = select.gameObject.AddComponent<LevelListGUI>();
        list.levelList = select;
        select.categoryLabel = Ngui<UILabel>("CategoryLabel", select);
        select.buttonLeft = Ngui<UIButton>("LeftButton", select);
        select.buttonRight = Ngui<UIButton>("RightButton", select);
        select.back = Ngui<UIButton>("BackButton", select);
        select.noLevelsFoundLabel = Ngui<UILabel>("NoLevelsFoundLabel", select);
        select.globalLevelButton = Ngui<UIButton>("GlobalLevelButton", select);
        select.localLevelButton = Ngui<UIButton>("LocalLevelButton", select);
        select.globalLevelButton.gameObject.AddComponent<UIToggle>().group = select.localLevelButton.gameObject.AddComponent<UIToggle>().group = 1;
        LevelGrid(list, select);
    }

    static void LevelGrid(LevelListGUI list, Component parent)
    {
        list.categoriesPanel = Ngui<UIPanel>("CategoriesPanel", parent);
        list.categoriesPanel.gameObject.AddComponent<UIScrollView>();
        list.grid = Ngui<UIGrid>("Grid", list.categoriesPanel);
        list.LevelButtonPrefab = UnityPlayer.Prefab("LevelButton");
        Ngui<UILabel>("Label", list.LevelButtonPrefab.transform);
        Ngui<UILabel>("LevelId", list.LevelButtonPrefab.transform);
        Ngui<UISprite>("StarLabel", list.LevelButtonPrefab.transform);
    }

    static T Ngui<T>(string name, Component parent, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.SetActive(active);
        return go.AddComponent<T>();
    }
}

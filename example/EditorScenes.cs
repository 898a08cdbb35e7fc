// The 2D game's play and editor scenes: GameScene, EditorMenu, EditorLevelsMenu and Editor.
using UnityEngine;

public static partial class Scenes
{
    public static void GameScene()
    {
        new GameObject("GameController").AddComponent<GameController>();
        Kit.MainCamera();
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<MeshRenderer>().sharedMaterial = Kit.Mat("Canvas");
        canvas.AddComponent<PainterCanvas>();
        canvas.AddComponent<CanvasBorder>();
        canvas.AddComponent<GUIPaintHandler>();
        new GameObject("DestroyParticles").AddComponent<ParticleSystem>().gameObject.AddComponent<DestroyParticleSystem>();
        new GameObject("BuildParticles").AddComponent<ParticleSystem>().gameObject.AddComponent<BuildParticleSystem>();

        var gui = new GameObject("GameGUI").AddComponent<GameGUI>();
        gui.submitButton = Ngui<UIButton>("SubmitButton", gui);
        Ngui<UILabel>("Label", gui.submitButton);
        gui.scoreLabel = Ngui<UILabel>("ScoreLabel", gui);
        gui.highscoreLabel = Ngui<UILabel>("HighscoreLabel", gui);
        gui.complianceLabel = Ngui<UILabel>("ComplianceLabel", gui);
        gui.materialLabel = Ngui<UILabel>("MaterialLabel", gui);
        gui.maxMaterialLabel = Ngui<UILabel>("MaxMaterialLabel", gui);
        gui.levelName = Ngui<UILabel>("LevelNameLabel", gui);

        var clock = Ngui<CountDownClock>("Clock", gui);
        clock.timerLabel = Ngui<UILabel>("TimerLabel", clock);
        clock.gui = new GUISkin { customStyles = new[] { new GUIStyle { name = "LabelAlignMiddleRight" } } };
        var face = Ngui<MeshRenderer>("ClockFace", clock);
        face.sharedMaterial = Kit.Mat("Clock");
        face.sharedMaterial.SetFloat("_TimeFrac", 1);

        var menu = gui.gameObject.AddComponent<GameMenuGUI>();
        menu.toolPanel = Ngui<UIPanel>("ToolPanel", gui);
        menu.addMaterialButton = Kit.Image("AddMaterialButton", menu.toolPanel);
        menu.removeMaterialButton = Kit.Image("RemoveMaterialButton", menu.toolPanel);
        menu.thickeningButton = Kit.Image("ThickeningButton", menu.toolPanel);
        menu.thinningButton = Kit.Image("ThinningButton", menu.toolPanel);
        menu.brushPanel = Ngui<UIPanel>("BrushPanel", gui);
        menu.brushRound1Button = Kit.Image("BrushRound1Button", menu.brushPanel);
        menu.brushRound2Button = Kit.Image("BrushRound2Button", menu.brushPanel);
        menu.brushRound3Button = Kit.Image("BrushRound3Button", menu.brushPanel);
        menu.brushSquare1Button = Kit.Image("BrushSquare1Button", menu.brushPanel);
        menu.brushSquare2Button = Kit.Image("BrushSquare2Button", menu.brushPanel);
        menu.brushSquare3Button = Kit.Image("BrushSquare3Button", menu.brushPanel);

        var board = Ngui<ScoreboardGUI>("Scoreboard", gui);
        board.enabled = false;
        board.panel = Ngui<UIPanel>("ScoreboardPanel", board);
        board.menuButton = Ngui<UIButton>("MenuButton", board.panel);
        board.replayButton = Ngui<UIButton>("ReplayButton", board.panel);
        Ngui<UILabel>("Label", board.replayButton);
        board.continueButton = Ngui<UIButton>("ContinueButton", board.panel);
        board.star1 = Kit.Star("Star1", board.panel);
        board.star2 = Kit.Star("Star2", board.panel);
        board.star3 = Kit.Star("Star3", board.panel);
        board.scoreLabel = Ngui<UILabel>("FinalScoreLabel", board.panel);
        board.highscoreTxt = Ngui<UILabel>("HighscoreTxt", board.panel);
        board.highscoreLabel = Ngui<UILabel>("FinalHighscoreLabel", board.panel);
        board.panel.gameObject.SetActive(false);
    }

    public static void EditorMenu()
    {
        var menu = new GameObject("EditorMenuCategories").AddComponent<EditorMenuCategories>();
        menu.titleLabel = Ngui<UILabel>("TitleLabel", menu);
        menu.categoriesPanel = Ngui<UIPanel>("CategoriesPanel", menu);
        menu.backButton = Ngui<UIButton>("BackButton", menu);
        menu.LevelButtonPrefab = UnityPlayer.Prefab("CategoryButton");
        Ngui<UILabel>("Label", menu.LevelButtonPrefab.transform);
    }

    public static void EditorLevelsMenu()
    {
        var list = new GameObject("LevelListEditor").AddComponent<LevelListGUI>();
        list.levelList = list.gameObject.AddComponent<LevelListEditor>();
        list.titleLabel = Ngui<UILabel>("TitleLabel", list);
        list.backButton = Ngui<UIButton>("BackButton", list);
        LevelGrid(list, list);
    }

    public static void Editor()
    {
        var controller = new GameObject("GameEditorController").AddComponent<GameEditorController>();
        controller.logger = controller.gameObject.AddComponent<ThreadedLogger>();
        controller.loadPrefab = Kit.TopologyPrefab("Load", TopologyComponent.TopologyComponentType.Load);
        controller.fixedSupportPrefab = Kit.TopologyPrefab("FixedSupport", TopologyComponent.TopologyComponentType.FixedSupport);
        controller.slidingSupportPrefab = Kit.TopologyPrefab("SlidingSupport", TopologyComponent.TopologyComponentType.Support);
        Kit.MainCamera();
        var domain = new GameObject("Domain");
        domain.AddComponent<MeshRenderer>().sharedMaterial = Kit.Mat("Domain");
        domain.AddComponent<TextureUpdater>();
        domain.AddComponent<CanvasBorder>();

        controller.uiCamera = new GameObject("UICamera").AddComponent<UICamera>();
        controller.messageBoxAnchor = Ngui<UIAnchor>("MessageBox", controller.uiCamera);
        controller.messageBoxTitle = Ngui<UILabel>("MessageBoxTitle", controller.messageBoxAnchor);
        controller.messageBoxLabel = Ngui<UILabel>("MessageBoxLabel", controller.messageBoxAnchor);
        controller.messageBoxAnchor.gameObject.SetActive(false);
        var gui = Kit.Child("EditorGUI", controller.uiCamera).transform;

        var config = gui.gameObject.AddComponent<LevelEditorConfigGUI>();
        var panel = (config.panel = Kit.Child("ConfigPanel", gui)).transform;
        config.levelNameInput = Ngui<UIInput>("LevelNameInput", panel);
        config.timeSlider = Ngui<UISlider>("TimeSlider", panel);
        config.timeSliderLabel = Ngui<UILabel>("TimeLabel", panel);
        config.volumeConstraint = Ngui<UISlider>("VolumeSlider", panel);
        config.volumeConstraintLabel = Ngui<UILabel>("VolumeLabel", panel);
        config.initialMaterialCheckbox = Ngui<UIToggle>("InitialMaterialCheckbox", panel);
        config.domainWidthSlider = Ngui<UISlider>("WidthSlider", panel);
        config.domainWidthSliderLabel = Ngui<UILabel>("WidthLabel", panel);
        config.domainHeightSlider = Ngui<UISlider>("HeightSlider", panel);
        config.domainHeightSliderLabel = Ngui<UILabel>("HeightLabel", panel);
        config.domainWidthSlider.value = config.domainHeightSlider.value = 0;
        config.difficultySlider = Ngui<UISlider>("SortKeySlider", panel);
        config.difficultySliderLabel = Ngui<UILabel>("SortKeyLabel", panel);
        config.submitButton = Ngui<UIButton>("ShareButton", panel);
        Ngui<UILabel>("Label", config.submitButton);
        config.submissionStatusText = Ngui<UILabel>("SubmissionStatusText", panel);
        config.submissionStatusLabel = Ngui<UILabel>("SubmissionStatusLabel", panel);
        config.deleteButton = Ngui<UIButton>("DeleteLevelButton", panel);
        Ngui<UILabel>("Label", config.deleteButton);
        config.categoryList = Ngui<UIPopupList>("CategoryList", panel);

        var domainGUI = gui.gameObject.AddComponent<LevelEditorDesignDomainGUI>();
        panel = (domainGUI.panel = Kit.Child("DomainPanel", gui)).transform;
        domainGUI.addDomain = Kit.Image("AddDomainButton", panel);
        domainGUI.removeDomain = Kit.Image("RemoveDomainButton", panel);
        domainGUI.brushSmall = Kit.Image("BrushSmallButton", panel);
        domainGUI.brushLarge = Kit.Image("BrushLargeButton", panel);

        var loadSupport = gui.gameObject.AddComponent<LevelEditorLoadSupportGUI>();
        panel = (loadSupport.panel = Kit.Child("LoadSupportPanel", gui)).transform;
        loadSupport.moveButton = Kit.Image("MoveButton", panel);
        loadSupport.rotateButton = Kit.Image("RotateButton", panel);
        loadSupport.distributeButton = Kit.Image("DistributeButton", panel);
        loadSupport.deleteButton = Kit.Image("DeleteComponentButton", panel);
        loadSupport.loadButton = Kit.Image("LoadButton", panel);
        loadSupport.supportButton = Kit.Image("FixedSupportButton", panel);
        loadSupport.slidingSupportButton = Kit.Image("SlidingSupportButton", panel);
        loadSupport.loadCaseButton = Kit.Image("LoadCaseButton", panel);

        var menu = gui.gameObject.AddComponent<LevelEditorMenuGUI>();
        panel = (menu.editorMenu = Kit.Child("EditorMenu", gui)).transform;
        menu.saveAndExitButton = Ngui<UIButton>("SaveAndExitButton", panel);
        menu.discardAndExitButton = Ngui<UIButton>("DiscardAndExitButton", panel);
        menu.testLevelButton = Ngui<UIButton>("TestLevelButton", panel);
        panel = (menu.adminMenu = Kit.Child("AdminMenu", gui)).transform;
        menu.adminApproveButton = Ngui<UIButton>("AdminApproveButton", panel);
        menu.adminRejectButton = Ngui<UIButton>("AdminRejectButton", panel);
        menu.adminExitButton = Ngui<UIButton>("AdminExitButton", panel);
        menu.adminTestLevelButton = Ngui<UIButton>("AdminTestLevelButton", panel);

        var editor = gui.gameObject.AddComponent<LevelEditorGUI>();
        panel = (editor.panel = Kit.Child("ModePanel", gui)).transform;
        editor.loadsSupportsButton = Kit.Image("LoadsSupportsButton", panel);
        editor.domainButton = Kit.Image("DomainButton", panel);
        editor.configButton = Kit.Image("ConfigButton", panel);
        editor.designDomain = domainGUI;
        editor.loadSupports = loadSupport;
        editor.config = config;
        editor.menu = menu;
    }

    static class Kit
    {
        public static Material Mat(string name) { return new Material(Shader.Find("Diffuse")) { name = name }; }

        public static void MainCamera()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            camera.orthographic = true;
            camera.transform.position = new Vector3(0, 0, -10);
            camera.gameObject.AddComponent<ScreenSizeListener>();
            camera.gameObject.AddComponent<CameraTracker>();
        }

        public static GameObject Child(string name, Component parent)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        public static UIImageButton Image(string name, Component parent)
        {
            var button = Ngui<UIImageButton>(name, parent);
            button.normalSprite = name;
            return button;
        }

        public static UISprite Star(string name, Component parent)
        {
            var star = Ngui<UISprite>(name, parent);
            star.spriteName = "star-empty";
            Ngui<ParticleSystem>("Particles", star);
            return star;
        }

        public static GameObject TopologyPrefab(string name, TopologyComponent.TopologyComponentType type)
        {
            var prefab = UnityPlayer.Prefab(name);
            prefab.layer = 9;
            var component = prefab.AddComponent<TopologyComponent>();
            component.topologyComponentType = type;
            component.material = Mat(name);
            component.hatchingMaterial = Mat("Hatching");
            component.selectorComponent = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
            component.selectorComponent.RecalculateBounds();
            return prefab;
        }
    }
}

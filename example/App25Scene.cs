// The 2.5 app's one scene: App25 (the app, its selector, the texture quads, and the Export 3D and help panels).
using UnityEngine;

public static partial class Scenes
{
    public static void App25()
    {
        Kit.MainCamera();
        new GameObject("Gravity").AddComponent<Gravity>().eulerRotationZ = 90;

        var passive = Quad<PassiveTextureUpdater>("PassiveTexture", 0);
        passive.topLayer = Quad<MeshRenderer>("PassiveTopLayer", -1);
        passive.topLayer.transform.parent = passive.transform;

        var app = new GameObject("TopologyApplication").AddComponent<TopologyApplication>();
        app.textureUpdater = Quad<TextureUpdater>("Texture", 1);
        app.passiveTextureUpdater = passive;
        var selector = app.gameObject.AddComponent<TopologySelector>();
        selector.topologyApplication = app;
        selector.loadPrefab = Kit.TopologyPrefab("Load", TopologyComponent.TopologyComponentType.Load);
        selector.slidingSupportPrefab = Kit.TopologyPrefab("SlidingSupport", TopologyComponent.TopologyComponentType.Support);
        selector.fixedSupportPrefab = Kit.TopologyPrefab("FixedSupport", TopologyComponent.TopologyComponentType.FixedSupport);
        selector.grid = new GameObject("Grid");
        selector.grid.SetActive(false);
        app.gameObject.AddComponent<ScaledLoad>();

        var help = new GameObject("HelpPanel").AddComponent<HelpPanel>();
        help.helpDefault = new Texture2D(600, 400) { name = "help" };
        help.helpSmallScreen = new Texture2D(300, 200) { name = "help (small screen)" };
        help.aboutSkin = new GUISkin();
        help.popupSkin = new GUISkin();
        var fonts = help.gameObject.AddComponent<FontChange>();
        fonts.guiSkins = new[] { help.aboutSkin, help.popupSkin };
        fonts.fontSmall = fonts.fontMedium = fonts.fontLarge = new Font();

        var export = new GameObject("Export3D").AddComponent<Export3DPanel>();
        var preview = export.gameObject.AddComponent<Export3DPreview>();
        preview.materials = new[] { Kit.Mat("Preview"), Kit.Mat("PreviewShadow") };
        var atlas = new GameObject("PreviewAtlas").AddComponent<UIAtlas>();
        atlas.spriteList.Add(new UISpriteData { name = "preview" });
        export.exportPanel = Ngui<UIPanel>("ExportPanel", export);
        preview.previewObject = PreviewSprite("Preview", export.exportPanel, atlas);
        preview.previewObjectMirror = PreviewSprite("PreviewMirror", export.exportPanel, atlas);
        export.uiMirrorLeft = Ngui<UIToggle>("MirrorLeft", export.exportPanel);
        export.uiMirrorRight = Ngui<UIToggle>("MirrorRight", export.exportPanel);
        export.uiMirrorTop = Ngui<UIToggle>("MirrorTop", export.exportPanel);
        export.uiMirrorBottom = Ngui<UIToggle>("MirrorBottom", export.exportPanel);
        export.uiMirrorLeft.group = export.uiMirrorRight.group = export.uiMirrorTop.group = export.uiMirrorBottom.group = 1;
        export.uiMirrorLeft.optionCanBeNone = export.uiMirrorRight.optionCanBeNone = export.uiMirrorTop.optionCanBeNone = export.uiMirrorBottom.optionCanBeNone = true;
        export.thicknessLabel = Ngui<UILabel>("ThicknessLabel", export.exportPanel);
        export.thicknessSlider = Ngui<UISlider>("Thickness", export.exportPanel);
        export.emailTopLabel = Ngui<UILabel>("EmailLabel", export.exportPanel);
        export.emailTopLabel.text = "Email";
        export.emailLabel = Ngui<UIInput>("Email", export.exportPanel);
        export.submitButton = Ngui<UIButton>("Export", export.exportPanel);
        export.messagePanel = Ngui<UIPanel>("MessagePanel", export);
        export.messageSprite = Ngui<UISprite>("Message", export.messagePanel);
        export.messageTitle = Ngui<UILabel>("MessageTitle", export.messagePanel);
        export.messageLabel = Ngui<UILabel>("MessageText", export.messagePanel);
    }

    static T Quad<T>(string name, float z) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(0, 0, z);
        go.AddComponent<MeshRenderer>().sharedMaterial = Kit.Mat(name);
        T component = go.GetComponent<T>();
        return component != null ? component : go.AddComponent<T>();
    }

    static GameObject PreviewSprite(string name, Component parent, UIAtlas atlas)
    {
        var sprite = Ngui<UISpriteFlipable>(name, parent);
        for (int i = 0; i < 4; i++) Ngui<UISpriteFlipable>("Layer", sprite);
        foreach (var s in sprite.GetComponentsInChildren<UISpriteFlipable>())
        {
            s.atlas = atlas;
            s.spriteName = "preview";
        }
        return sprite.gameObject;
    }
}

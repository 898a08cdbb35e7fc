// The 3D app's scene: the camera rig, the tools, the panels and menus (NGUI), the prefabs and TopOpt3DApplication.
using UnityEngine;

public static partial class Scenes
{
    public static void App3D()
    {
        UIButton Button(string name, Component parent, EventDelegate.Callback onClick)
        {
            var button = Ngui<UIButton>(name, parent);
            button.onClick.Add(new EventDelegate(onClick));
            return button;
        }
        UIToggle Radio(string name, Component parent, int group, EventDelegate.Callback onClick)
        {
            var toggle = Button(name, parent, onClick).gameObject.AddComponent<UIToggle>();
            toggle.group = group;
            return toggle;
        }
        UIToggle Check(string name, Component parent, EventDelegate.Callback onChange)
        {
            var toggle = Ngui<UIToggle>(name, parent);
            toggle.onChange.Add(new EventDelegate(onChange));
            return toggle;
        }
        GameObject Prefab<T>(string name, int layer = 0) where T : Component
        {
            var prefab = UnityPlayer.Prefab(name);
            prefab.layer = layer;
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, Vector3.one) };
            prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
            prefab.AddComponent<T>();
            return prefab;
        }

        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var rig = camera.gameObject.AddComponent<RotateAroundTarget>();
        rig.targetTransform = new GameObject("CameraTarget").transform;
        var postRender = Ngui<Camera>("PostRenderCamera", camera);
        var viewCube = new GameObject("ViewCube").AddComponent<ViewCube>();
        viewCube.animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        viewCube.rotationSpeed = 180;
        viewCube.transformVector = new Vector3(1, -1, -1);
        for (int f = 0; f < 6; f++)
        {
            var face = Ngui<ViewCubePart>("Face" + "XYZ"[f / 2] + (f % 2 == 0 ? "+" : "-"), viewCube);
            face.direction[f / 2] = f % 2 == 0 ? 1 : -1;
            face.transform.localPosition = face.direction * 0.5f;
            face.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        }
        var perspective = Ngui<ViewCubePerspective>("Perspective", viewCube);
        perspective.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        perspective.mainCamera = camera;
        perspective.postRenderCamera = postRender;
        perspective.perspectiveTexture = new Texture2D(64, 64) { name = "perspective" };
        perspective.orthoTexture = new Texture2D(64, 64) { name = "ortho" };
        var ui = new GameObject("UI Root").AddComponent<UIRoot>();
        var uiCamera = Ngui<Camera>("UICamera", ui);
        uiCamera.orthographic = true;
        uiCamera.cullingMask = 1 << 5;
        var deselect = Ngui<BoxCollider>("DeselectLayer", ui);
        deselect.gameObject.layer = 5;
        deselect.center = Vector3.forward * 10;
        deselect.size = new Vector3(10000, 10000, 1);
        deselect.gameObject.AddComponent<DeselectLayer>();
        var message = Ngui<MessagePanel>("MessagePanel", ui);
        message.label = Ngui<UILabel>("Message", message, false);

        var hint = new GameObject("HintLine").AddComponent<LineRenderer>();
        hint.sharedMaterial = new Material(Shader.Find("Diffuse"));
        hint.gameObject.AddComponent<HintLineRenderer>();
        var box = new GameObject("BoundingBox").AddComponent<LineRenderer>();
        box.sharedMaterial = new Material(Shader.Find("Diffuse"));
        box.gameObject.AddComponent<BoundingBoxRenderer>();
        var result = new GameObject("Visualize3DResult").AddComponent<Visualize3DResult>();
        result.material = new Material(Shader.Find("Diffuse"));
        result.prefab = UnityPlayer.Prefab("Voxel");
        var voxels = result.gameObject.AddComponent<SymmetryVoxels>();
        voxels.sourceMesh = result.prefab.AddComponent<MeshFilter>().sharedMesh = VoxelMesh();
        voxels.meshR = result.prefab.AddComponent<MeshRenderer>();
        voxels.meshR.sharedMaterial = result.voxelMaterial = new Material(Shader.Find("Diffuse"));

        var config = Ngui<ConfigPanel>("ConfigPanel", ui);
        config.panel = Ngui<UIPanel>("ConfigWindow", config).gameObject;
        config.mcMappingVal = new[] { 0.05f, 0.95f };
        config.rminMappingVal = new[] { 1.1f, 3f };
        config.mcSlider = Ngui<UISlider>("Threshold", config.panel.transform);
        config.mcSlider.onChange.Add(new EventDelegate(config.MarchingCubesThresholdChanged));
        config.mcValue = Ngui<UILabel>("ThresholdValue", config.panel.transform);
        config.rminSlider = Ngui<UISlider>("FilterRadius", config.panel.transform);
        config.rminSlider.onChange.Add(new EventDelegate(config.RminChanged));
        config.rminLabel = Ngui<UILabel>("FilterRadiusValue", config.panel.transform);
        config.domainAspect = new UIToggle[6];
        string[] aspects = { "1 x 1 x 1", "2 x 1 x 1", "1 x 2 x 1", "2 x 2 x 1", "2 x 1 x 2", "3 x 1 x 1" };
        for (int i = 0; i < aspects.Length; i++)
        {
            config.domainAspect[i] = Check("Aspect" + aspects[i].Replace(" x ", ""), config.panel.transform, config.DomainAspectChanged);
            config.domainAspect[i].group = 3;
            Ngui<UILabel>("Label", config.domainAspect[i]).text = aspects[i];
        }
        config.domainSizeButtons = new[] { Check("LowRes", config.panel.transform, config.DomainSizeChanged), Check("HighRes", config.panel.transform, config.DomainSizeChanged) };
        config.domainSizeButtons[0].group = config.domainSizeButtons[1].group = 4;
        var resize = Ngui<ResizeConfirmPanel>("ResizeConfirmPanel", ui);
        resize.enabled = false;
        resize.panel = Ngui<UIPanel>("ResizeWindow", resize, false).gameObject;
        Button("ResizeOK", resize.panel.transform, resize.OnOK);
        Button("ResizeCancel", resize.panel.transform, resize.OnCancel);

        var appObject = new GameObject("TopOpt3DApplication");
        var logger = appObject.AddComponent<ThreadedLogger>();
        var app = appObject.AddComponent<TopOpt3DApplication>();
        app.logger = logger;
        app.loadPrefab = UnityPlayer.Prefab("LoadWidget");
        app.loadPrefab.AddComponent<Load3DWidget>();
        app.supportPrefab = UnityPlayer.Prefab("SupportWidget");
        app.supportPrefab.AddComponent<Support3DWidget>();
        app.passiveElementPrefab = UnityPlayer.Prefab("PassiveElementWidget");
        app.passiveElementPrefab.AddComponent<PassiveElementWidget>();
        app.primitivePrefabs = new[] { Prefab<BoxCollider>("CubePrimitive", 8), Prefab<SphereCollider>("SpherePrimitive", 8) };
        app.primitivePrefabs[0].AddComponent<PrimitiveWidget>();
        app.primitivePrefabs[1].AddComponent<PrimitiveWidget>();
        app.outlineSelectionPrefab = Prefab<ObjectSelection>("OutlineSelection");
        app.widgetLayerMask = 1 << 9;
        app.primitiveLayerMask = 1 << 8 | 1 << 17;
        app.sphereCastSize = 0.5f;
        app.configPanel = config;
        app.resizePanel = resize;
        app.uiRoot = ui;
        app.NGUICameras = new[] { uiCamera };
        app.postRenderCamera = postRender;
        app.drawLasso = Ngui<UISprite>("Lasso", ui, false);
        AbstractWidget[] tools = new AbstractWidget[3];
        string[] toolNames = { "MoveTool", "RotateTool", "ScaleTool" };
        for (int t = 0; t < 3; t++)
        {
            tools[t] = new GameObject(toolNames[t]).AddComponent<AbstractWidget>();
            tools[t].mainCamera = camera;
            tools[t].gameObject.SetActive(false);
            for (int i = 0; i < (t == 2 ? 4 : 3); i++)
            {
                var axis = Ngui<MoveToolAxis>(toolNames[t] + (AxisType)i, tools[t]);
                axis.gameObject.layer = 9;
                axis.axis = (AxisType)i;
                axis.child = Ngui<MeshRenderer>("Ring", axis).transform;
                axis.child.renderer.enabled = false;
                var handle = axis.gameObject.AddComponent<BoxCollider>();
                handle.size = Vector3.one * 0.4f;
                if (i < 3)
                {
                    handle.center[i] = -1f;
                    handle.size[i] = 1.2f;
                }
                else axis.transform.localScale = Vector3.one * 2;
            }
        }
        app.moveTool = tools[0];
        app.rotateTool = tools[1];
        app.scaleTool = tools[2];

        var category = Ngui<TopOpt3DMenuCategory>("MenuCategory", ui);
        var file = category.fileMenu = Ngui<TopOpt3DMenuFile>("MenuFile", category);
        var primitives = category.primitivesMenu = Ngui<TopOpt3DMenuPrimitive>("MenuPrimitives", category);
        var augment = category.augmentMenu = app.menuArgument = Ngui<TopOpt3DMenuAugment>("MenuAugment", category);
        Button("File", category, category.MenuFileSelected);
        Button("Primitives", category, category.MenuPrimitivesSelected);
        Button("Augment", category, category.MenuAugmentSelected);

        app.menuFile = file;
        file.enabled = false;
        file.target = Ngui<UIPanel>("FilePanel", file, false).gameObject;
        Button("New", file.target.transform, file.NewFile);
        Button("Config", file.target.transform, file.Config);
        Button("Export", file.target.transform, file.Export);
        Button("About", file.target.transform, file.About);
        Button("Acknowledgments", file.target.transform, file.Acknowledgments);
        file.aboutPanel = Ngui<UIPanel>("AboutPanel", ui, false);
        file.aboutTitle = Ngui<UILabel>("AboutTitle", file.aboutPanel);
        file.aboutText = Ngui<UILabel>("AboutText", file.aboutPanel);
        file.aboutTopOptHomepage = Button("Homepage", file.aboutPanel, file.OnHomepage);
        file.aboutTopOptTwitter = Button("Twitter", file.aboutPanel, file.OnTwitter);
        var export = Ngui<TopOpt3DExport>("Export3D", ui);
        export.root = Ngui<UISprite>("ExportDialog", export);
        export.errorMsg = Ngui<UILabel>("ExportError", export.root);
        export.emailAdr = Ngui<UIInput>("Email", export.root);
        export.button = Button("Send", export.root, export.SendEmail);
        export.sendStatus = Ngui<UILabel>("SendStatus", export.root);

        primitives.target = Ngui<UIPanel>("PrimitivesPanel", primitives, false).gameObject;
        primitives.add = Radio("Add", primitives.target.transform, 1, () => primitives.SendMessage("ModelAddSelected"));
        primitives.move = Radio("Move", primitives.target.transform, 1, primitives.SelectionMoveSelected);
        primitives.rotate = Radio("Rotate", primitives.target.transform, 1, primitives.SelectionRotateSelected);
        primitives.scale = Radio("Scale", primitives.target.transform, 1, primitives.SelectionScaleSelected);
        Radio("Delete", primitives.target.transform, 1, primitives.SelectionDeleteSelected);
        app.moveSelectionButton = primitives.move.GetComponent<UIButton>();
        primitives.insertModelPanel = Ngui<UIPanel>("InsertModelPanel", primitives.target.transform);
        app.addPrimitiveMenu = Ngui<UIPanel>("AddPrimitiveMenu", ui, false);
        Button("Cube", app.addPrimitiveMenu, primitives.AddCubeSelected);
        Button("Sphere", app.addPrimitiveMenu, primitives.AddSphereSelected);
        Button("Plane", app.addPrimitiveMenu, primitives.AddPlaneSelected);
        primitives.importModelButton = Button("Import", app.addPrimitiveMenu, primitives.LoadModel);

        augment.enabled = false;
        augment.target = Ngui<UIPanel>("AugmentPanel", augment, false).gameObject;
        augment.addLoad = Radio("Load", augment.target.transform, 2, augment.AddLoadSelected);
        augment.addSupport = Radio("Support", augment.target.transform, 2, augment.AddSupportSelected);
        augment.addPassiveElemVoid = Radio("PassiveVoid", augment.target.transform, 2, augment.AddPassiveElemVoidSelected);
        augment.addPassiveElemMat = Radio("PassiveMaterial", augment.target.transform, 2, augment.AddPassiveElemMatSelected);
        augment.erase = Radio("Erase", augment.target.transform, 2, augment.ErasePaintSelected);
        augment.rotateLoad = Radio("RotateLoad", augment.target.transform, 2, augment.RotateLoadSelected);
        augment.scaleLoad = Radio("ScaleLoad", augment.target.transform, 2, augment.ScaleLoadSelected);
        Button("Symmetry", augment.target.transform, augment.OnSymmetry);
        augment.loadScalePanel = Ngui<UIPanel>("LoadScalePanel", augment.target.transform);
        Button("LoadScaleLess", augment.loadScalePanel, augment.OnScaleLoadLess);
        Button("LoadScaleMore", augment.loadScalePanel, augment.OnScaleLoadMore);
        augment.loadScaleValue = Ngui<UILabel>("LoadScaleValue", augment.loadScalePanel);
        augment.symmetryPanel = Ngui<UISprite>("SymmetryPanel", augment.target.transform);
        var symmetry = augment.gameObject.AddComponent<SymmetryPanel>();
        symmetry.panel = augment.symmetryPanel.gameObject;
        UIToggle[] Choice(string prefix, string[] names, int group, EventDelegate.Callback onChange)
        {
            var toggles = new UIToggle[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                toggles[i] = Check(prefix + names[i], augment.symmetryPanel, onChange);
                toggles[i].group = group;
            }
            return toggles;
        }
        string[] sides = { "0", "1", "2" };
        symmetry.symmetryX = Choice("SymmetryX", sides, 5, symmetry.UpdateSymmetryX);
        symmetry.symmetryY = Choice("SymmetryY", sides, 6, symmetry.UpdateSymmetryY);
        symmetry.symmetryZ = Choice("SymmetryZ", sides, 7, symmetry.UpdateSymmetryZ);
        symmetry.symmetryEnabled = Choice("Symmetry", new[] { "Off", "On" }, 8, symmetry.ToggleSymmetryEnabled);
        var support = Ngui<SupportPropertyPanel>("SupportPropertyPanel", ui);
        support.supportFixedPanel = Ngui<UIPanel>("SupportFixedPanel", support);
        support.supportFixedX = Check("FixedX", support.supportFixedPanel, support.OnSupportFixedX);
        support.supportFixedY = Check("FixedY", support.supportFixedPanel, support.OnSupportFixedY);
        support.supportFixedZ = Check("FixedZ", support.supportFixedPanel, support.OnSupportFixedZ);
        support.loadX = Ngui<UISprite>("ArrowX", support.supportFixedPanel).transform;
        support.loadY = Ngui<UISprite>("ArrowY", support.supportFixedPanel).transform;
        support.loadZ = Ngui<UISprite>("ArrowZ", support.supportFixedPanel).transform;

        var bottom = Ngui<TopOpt3DMenuBottom>("MenuBottom", ui);
        bottom.objLabel = Ngui<UILabel>("Objective", bottom);
        bottom.errorLabel = Ngui<UILabel>("Error", bottom);
        bottom.pauseAnim = Ngui<TweenAlpha>("Paused", bottom, false);
        Button("Restart", bottom, bottom.RestartSelected);
        Check("Pause", bottom, bottom.PlayPauseSelected);
        Button("Visualization", bottom, bottom.ToggleVoxelMC);
        bottom.symmetryEnabledToggle = Check("SymmetryEnabled", bottom, bottom.ToggleSymmetry);
        bottom.showDomainToggle = Check("ShowDomain", bottom, bottom.UpdateAlwaysVisible);
        app.volumeFragSlider = Ngui<UISlider>("Volume", bottom);
        Ngui<UILabel>("VolumeLabel", app.volumeFragSlider);
    }

    static Mesh VoxelMesh()
    {
        var vertices = new Vector3[24];
        var normals = new Vector3[24];
        var triangles = new int[36];
        for (int f = 0; f < 6; f++)
        {
            Vector3 n = Vector3.zero, a = Vector3.zero, b = Vector3.zero;
            n[f / 2] = f % 2 == 0 ? 1 : -1;
            a[(f / 2 + 1) % 3] = 0.5f;
            b[(f / 2 + 2) % 3] = n[f / 2] * 0.5f;
            for (int c = 0; c < 4; c++)
            {
                vertices[f * 4 + c] = Vector3.one * 0.5f + n * 0.5f + (c == 1 || c == 2 ? a : -a) + (c >= 2 ? b : -b);
                normals[f * 4 + c] = n;
            }
            int[] quad = { 0, 1, 2, 0, 2, 3 };
            for (int i = 0; i < 6; i++) triangles[f * 6 + i] = f * 4 + quad[i];
        }
        return new Mesh { name = "Voxel", vertices = vertices, normals = normals, triangles = triangles };
    }
}

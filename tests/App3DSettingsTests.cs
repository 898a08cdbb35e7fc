using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The 3D app's settings, symmetry, visualisations, OBJ import and export, about and view cube (issue 11), through the App3D builder.
public class App3DSettingsTests : IDisposable
{
    const string Wedge = "v 0 0 0\nv 2 0 0\nv 2 0 1\nv 0 0 1\nv 0 1 0\nv 0 1 1\nf 1 2 3 4\nf 1 5 2\nf 4 3 6\nf 1 4 6 5\nf 2 5 6 3\n";
    readonly string dir = Path.Combine(Path.GetTempPath(), "app3d-settings-" + Guid.NewGuid());
    readonly GameServer server = new GameServer();
    readonly TextReader stdin = Console.In;
    readonly TopOpt3DApplication app;
    readonly ThreadRunner<ModelUpdate3D, TopOptResult3D> runner;
    TopOpt3DModel Model => app.GetModel();

    public App3DSettingsTests()
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "wedge.obj"), Wedge);
        PlayerPrefs.File = Path.Combine(dir, "prefs.json");
        WWW.Redirect = server.Start(0, null, Path.Combine(dir, "mail"));
        UnityPlayer.Reset();
        Scenes.Register();
        UnityPlayer.LoadLevel("App3D");
        UnityPlayer.Frames(61);
        app = UnityEngine.Object.FindObjectOfType<TopOpt3DApplication>();
        runner = (ThreadRunner<ModelUpdate3D, TopOptResult3D>)typeof(TopOpt3DApplication).GetField("threadRunner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
    }

    public void Dispose()
    {
        UnityPlayer.Reset();
        for (var clock = Stopwatch.StartNew(); !runner.IsDestroyed && clock.Elapsed.TotalSeconds < 10;) Thread.Sleep(5);
        server.Stop();
        WWW.Redirect = null;
        Console.SetIn(stdin);
        Directory.Delete(dir, true);
    }

    static void Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 30;) { UnityPlayer.Frame(); Thread.Sleep(5); }
        Assert.True(done());
    }
    static void Do(params string[] commands) { foreach (var c in commands) Host.Run(c); }
    static string Text(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }
    static bool Shown(string name) { return GameObject.Find(name) != null; }
    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + " got " + actual); }
    TopOptResult3D Result() { return app.GetOptimizer().GetLastValidResult(); }

    [Fact]
    public void T4_VolumeResolutionThresholdFilterSymmetryAndVisualisation()
    {
        Do("type Volume 0");
        Assert.Equal("Volume: 8%", Text("VolumeLabel"));
        Assert.Equal(0.08f, Model.VolumeFraction, 4);
        Do("type Volume 1");
        Assert.Equal("Volume: 100%", Text("VolumeLabel"));
        Assert.Equal(1f, Model.VolumeFraction, 4);

        Until(() => UnityEngine.Object.FindObjectOfType<SymmetryListener>() != null);
        Do("click Augment", "click Symmetry", "click SymmetryX2");
        Assert.Equal(new Vec3i(1, 0, 0), Model.Symmetry);
        Assert.True(Model.SymmetryEnabled && GameObject.Find("SymmetryEnabled").GetComponent<UIToggle>().value);
        Transform mirror = UnityEngine.Object.FindObjectOfType<SymmetryListener>().transform.GetChild(0);
        Near(new Vector3(-1, 1, 1), mirror.localScale);
        Near(new Vector3(48, 0, 0), mirror.position);
        Material voxels = UnityEngine.Object.FindObjectOfType<Visualize3DResult>().prefab.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(new Vector4(-1, 1, 1, 1), voxels.GetVector("_Scale1"));
        Assert.Equal(new Vector4(48, 0, 0, 0), voxels.GetVector("_Offset1"));
        Do("click SymmetryEnabled");
        Assert.False(Model.SymmetryEnabled);
        Assert.Equal(new Vec3i(1, 0, 0), Model.Symmetry);
        Assert.Equal(0, UnityEngine.Object.FindObjectOfType<SymmetryListener>().transform.childCount);
        Assert.Equal(new Vector4(0, 0, 0, 1), voxels.GetVector("_Scale1"));

        Do("click Visualization");
        Assert.Equal(VisualizationType.Voxel, app.visualizationType);
        Until(() => GameObject.Find("Voxel(Clone)") != null && UnityEngine.Object.FindObjectOfType<SymmetryListener>() == null);
        Do("click Visualization");
        Assert.Equal(VisualizationType.MarchingCubes, app.visualizationType);
        Until(() => GameObject.Find("Voxel(Clone)") == null && UnityEngine.Object.FindObjectOfType<SymmetryListener>() != null);

        Do("click File", "click Config", "type Threshold 0.25", "type FilterRadius 0.5");
        Assert.Equal(0.275f, Model.McTreshold, 4);
        Assert.Equal("2.1", Text("FilterRadiusValue"));
        Assert.Equal(2.1f, Model.Rmin, 4);
        Do("click Aspect111");
        Assert.True(Shown("ResizeWindow") && !Shown("ConfigWindow"));
        Do("click ResizeCancel");
        Assert.True(Shown("ConfigWindow") && !Shown("ResizeWindow"));
        Assert.Equal(new Vec3i(24, 12, 12), Model.ModelResolution);
        Assert.True(GameObject.Find("Aspect211").GetComponent<UIToggle>().value);
        Do("click HighRes", "click ResizeOK");
        Assert.Equal(new Vec3i(32, 16, 16), Model.ModelResolution);
        Assert.True(GameObject.Find("HighRes").GetComponent<UIToggle>().value);
        Until(() => Result() != null && Result().modelUpdate.resolution == new Vec3i(32, 16, 16));
    }

    [Fact]
    public void T5_ImportAnObjPaintItAndExportTheResultByEmail()
    {
        Console.SetIn(new StringReader("\n" + Path.Combine(dir, "wedge.obj") + "\n"));
        Do("click Add", "click Import", "frames 65");
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<PrimitiveWidget>().Length);
        Do("click Add", "click Import", "frames 65");
        PrimitiveWidget imported = app.SelectedPrimitives.Single();
        Assert.Equal(6, imported.GetComponent<MeshCollider>().sharedMesh.vertexCount);
        Vector3 screen = Camera.main.WorldToScreenPoint(imported.transform.position);
        Do("click Augment", "click PassiveMaterial", string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} down", screen.x, screen.y), string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} up", screen.x, screen.y));
        Until(() => PrimitiveWidget.modelIsUpdating == 0 && imported.GetComponentsInChildren<PassiveElementWidget>().Length > 0);
        Assert.Equal(PrimitiveWidgetType.PassiveElemMat, imported.PrimitiveType);

        Until(() => Result()?.mcPositions?.Length > 0);
        Do("click File", "click Export", "type Email not-an-address", "click Send");
        Assert.Equal("Invalid email address", Text("ExportError"));
        Do("type Email user@example.org", "click Send");
        string mail = Path.Combine(dir, "mail");
        Until(() => Text("SendStatus") == "Succesfully send to user@example.org");
        Assert.Contains("To: user@example.org", File.ReadAllText(Directory.GetFiles(mail, "*.txt").Single()));
        Assert.StartsWith("v ", File.ReadAllText(Directory.GetFiles(mail, "*.obj").Single()));
        Until(() => !Shown("ExportDialog"));
        Assert.Equal("user@example.org", PlayerPrefs.GetString("exportemail"));
        Do("click Export");
        Assert.Equal("user@example.org", GameObject.Find("Email").GetComponent<UIInput>().value);
    }

    [Fact]
    public void T6_AboutAcknowledgmentsViewCubeAndPerspective()
    {
        var printed = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(printed);
        try { Do("click File", "click About", "click Homepage", "click Twitter"); }
        finally { Console.SetOut(stdout); }
        Assert.Equal("About", Text("AboutTitle"));
        Assert.StartsWith("About TopOpt 3D", Text("AboutText"));
        Assert.Contains("OpenURL http://www.project-homepage.example/", printed.ToString());
        Assert.Contains("OpenURL https://twitter.com/ExampleApps", printed.ToString());
        Do("click Acknowledgments");
        Assert.Equal("Acknowledgments", Text("AboutTitle"));
        Assert.Contains("METIS", Text("AboutText"));
        Assert.False(Shown("Homepage"));
        Do("click Acknowledgments");
        Assert.False(Shown("AboutPanel"));

        Transform cube = GameObject.Find("ViewCube").transform, camera = Camera.main.transform;
        Vector3 target = app.rotateAroundTarget.targetTransform.position;
        Near(-Vector3.one.normalized, camera.forward);
        Do("click FaceY+", "frames 61");
        Assert.True(Vector3.Angle(Vector3.up, camera.position - target) < 2);
        Do("click FaceX+", "frames 61");
        Near(Vector3.left, camera.forward);
        Near(target + Vector3.right * app.rotateAroundTarget.radius, camera.position);
        Do("click FaceZ-", "frames 61");
        Near(Vector3.forward, camera.forward);
        Do("drag FaceZ- 0.5 0.2");
        Assert.True((camera.forward - Vector3.forward).magnitude > 0.1f);
        Assert.True(Quaternion.Angle(camera.rotation, Quaternion.Inverse(cube.localRotation)) < 0.01f);
        Near(target - camera.forward * app.rotateAroundTarget.radius, camera.position);

        Do("click Perspective");
        Assert.True(Camera.main.orthographic && app.postRenderCamera.orthographic);
        Assert.Equal("Orthographic view", Text("Message"));
        Do("click Perspective");
        Assert.False(Camera.main.orthographic || app.postRenderCamera.orthographic);
        Assert.Equal("Perspective view", Text("Message"));
    }

    [Fact]
    public void SymmetryPanelAndDomainBoundsFollowTheModelsSymmetry()
    {
        SymmetryPanel panel = UnityEngine.Object.FindObjectOfType<SymmetryPanel>();
        Bounds bounds = new Bounds();
        app.OnDomainBoundaryChanged += b => bounds = b;
        panel.enabled = true;
        panel.enabled = false;
        Model.Symmetry = new Vec3i(0, -1, 0);
        panel.enabled = true;
        Assert.True(panel.symmetryY[0].value && !panel.symmetryY[1].value);
        Model.Symmetry = new Vec3i(1, -1, 0);
        Assert.True(panel.symmetryX[2].value && !panel.symmetryX[1].value);
        Model.SymmetryEnabled = true;
        Near(new Vector3(24, 0, 6), bounds.center);
        Near(new Vector3(48, 24, 12), bounds.size);
        Assert.Equal(bounds, app.getVisibleDomainBounds());
        new VoxelVisualization().Update(null);
    }

    [Fact]
    public void AnImportedModelWoundTheOtherWayIsPaintedAndDeletedAsAWhole()
    {
        File.WriteAllText(Path.Combine(dir, "inverted.obj"), "v 0 0 0\nv 2 0 0\nv 2 0 1\nv 0 0 1\nv 0 1 0\nv 0 1 1\nf 4 3 2 1\nf 2 5 1\nf 6 3 4\nf 5 6 4 1\nf 3 6 5 2\n");
        Console.SetIn(new StringReader(Path.Combine(dir, "inverted.obj") + "\n"));
        Do("click Add", "click Import", "frames 65");
        PrimitiveWidget imported = app.SelectedPrimitives.Single();
        Vector3 screen = Camera.main.WorldToScreenPoint(imported.transform.position);
        string down = string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} down", screen.x, screen.y), up = string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} up", screen.x, screen.y);
        Do("click Augment", "click PassiveMaterial", down, up);
        Assert.Equal(PrimitiveWidgetType.PassiveElemMat, imported.PrimitiveType);
        Until(() => PrimitiveWidget.modelIsUpdating == 0);
        Do("click Primitives", "click Delete", down, up, "frames 1");
        Assert.True(imported == null);
    }

    [Fact]
    public void ConfigPanelResolutionFollowsAspectAndLevel()
    {
        ConfigPanel config = app.configPanel;
        Assert.Equal(new Vec3i(16, 16, 16), config.GetResolution(new Vec3i(1, 1, 1), false));
        Assert.Equal(new Vec3i(24, 12, 24), config.GetResolution(new Vec3i(2, 1, 2), false));
        Assert.Equal(new Vec3i(24, 8, 8), config.GetResolution(new Vec3i(3, 1, 1), false));
        Assert.Equal(new Vec3i(16, 32, 16), config.GetResolution(new Vec3i(1, 2, 1), true));
        Assert.Equal(new Vec3i(36, 12, 12), config.GetResolution(new Vec3i(3, 1, 1), true));
        Assert.Equal(Vec3i.one, config.GetResolution(new Vec3i(1, 1, 2), true));
    }

    [Fact]
    public void ObjReadAndWrittenBackKeepsVerticesAndFaces()
    {
        ObjData read = ObjLoad.loadObjData(dir, "wedge.obj");
        Assert.Equal(6, read.vertices.Count);
        Assert.Equal(3 * 8, read.triangles.Count);
        File.WriteAllText(Path.Combine(dir, "again.obj"), ObjExporter.MeshToString(read.ToUnityMesh(true, false)));
        ObjData again = ObjLoad.loadObjData(dir, "again.obj");
        Assert.Equal(read.vertices, again.vertices);
        Assert.Equal(read.triangles, again.triangles);
    }

    [Fact]
    public void ExportedMeshIsMirroredBySymmetry()
    {
        Until(() => Result()?.mcPositions?.Length > 0);
        Model.Symmetry = new Vec3i(1, 0, -1);
        TopOptResult3D result;
        string obj;
        do { result = Result(); obj = UnityEngine.Object.FindObjectOfType<TopOpt3DExport>().CreateOBJFileAsTxt(); } while (result != Result());
        string[] lines = obj.Split('\n');
        Vector3[] v = lines.Where(l => l.StartsWith("v ")).Select(l => l.Split(' ').Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray()).Select(c => new Vector3(c[0], c[1], c[2])).ToArray();
        string[] f = lines.Where(l => l.StartsWith("f ")).ToArray();
        int n = result.mcPositions.Length, t = result.mcTriangles.Length / 3;
        Assert.Equal(4 * n, v.Length);
        Assert.Equal(4 * t, f.Length);
        for (int i = 0; i < n; i += 97)
        {
            Vector3 p = result.mcPositions[i];
            Near(p, v[i]);
            Near(new Vector3(48 - p.x, p.y, p.z), v[n + i]);
            Near(new Vector3(p.x, p.y, -p.z), v[2 * n + i]);
            Near(new Vector3(48 - p.x, p.y, -p.z), v[3 * n + i]);
        }
        int[] a = result.mcTriangles;
        Assert.Equal(string.Format("f {0}//{0} {1}//{1} {2}//{2}", a[0] + 1 + n, a[2] + 1 + n, a[1] + 1 + n), f[t]);
    }
}

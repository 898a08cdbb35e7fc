using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The 3D app (issue 10) through the App3D builder and the host's typed commands; the native solver runs behind it.
public class App3DTests : IDisposable
{
    readonly TopOpt3DApplication app;
    readonly ThreadRunner<ModelUpdate3D, TopOptResult3D> runner;
    TopOptResult3D last;
    int results;

    public App3DTests()
    {
        PlayerPrefs.File = Path.Combine(Path.GetTempPath(), "app3d-prefs-" + Guid.NewGuid() + ".json");
        UnityPlayer.Reset();
        Scenes.Register();
        UnityPlayer.LoadLevel("App3D");
        UnityPlayer.Frame();
        app = UnityEngine.Object.FindObjectOfType<TopOpt3DApplication>();
        runner = (ThreadRunner<ModelUpdate3D, TopOptResult3D>)typeof(TopOpt3DApplication).GetField("threadRunner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
        app.OnTopOptResult3D += r => { last = r; results++; };
        Settle();
    }

    public void Dispose()
    {
        UnityPlayer.Reset(); // and waits for the solver thread, whose native state the next test shares
        for (var clock = Stopwatch.StartNew(); !runner.IsDestroyed && clock.Elapsed.TotalSeconds < 10;) Thread.Sleep(5);
        File.Delete(PlayerPrefs.File);
    }

    static void Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 30;) { UnityPlayer.Frame(); Thread.Sleep(5); }
        Assert.True(done());
    }
    static void Settle() { Until(() => PrimitiveWidget.modelIsUpdating == 0); }
    static void Do(params string[] commands) { foreach (var c in commands) Host.Run(c); }
    static Vector3 S(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }
    static Vector3 Handle(string name) { return GameObject.Find(name).GetComponent<Collider>().bounds.center; }
    static void Mouse(Vector3 screen, string what = "") { Host.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} {2}", screen.x, screen.y, what)); }
    static void Click(Vector3 world) { Mouse(S(world), "down"); Mouse(S(world), "up"); Settle(); }
    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + " got " + actual); }
    static List<T> All<T>(List<T>.Enumerator e) { var list = new List<T>(); while (e.MoveNext()) list.Add(e.Current); return list; }
    List<Vec3i> Passive(PassiveElementType3D type) { return All(app.GetModel().GetPassiveElement()).Where(p => p.material == type).Select(p => p.position).ToList(); }

    static void Drag(Vector3 from, Vector3 to)
    {
        Mouse(from, "down");
        for (int i = 1; i <= 4; i++) Mouse(Vector3.Lerp(from, to, i / 4f));
        Mouse(to, "up");
        Settle();
    }

    // drags a rotate handle by the given angle about the pivot, along the circle in the rotation plane
    static void Turn(string handle, Vector3 pivot, Vector3 axis, float degrees)
    {
        Ray ray = Camera.main.ScreenPointToRay(S(Handle(handle)));
        float enter;
        new Plane(axis, pivot).Raycast(ray, out enter);
        Vector3 arm = ray.GetPoint(enter) - pivot;
        Mouse(S(Handle(handle)), "down");
        for (int i = 1; i <= 4; i++) Mouse(S(pivot + Quaternion.AngleAxis(degrees * i / 4, axis) * arm));
        Mouse(S(pivot + Quaternion.AngleAxis(degrees, axis) * arm), "up");
        Settle();
    }

    // until the solver has iterated on the model as it is now
    void Taken()
    {
        ModelUpdate3D now = app.GetModel().BuildModelUpdate(app.visualizationType);
        Until(() => last != null && last.modelUpdate.loads.SequenceEqual(now.loads) && last.modelUpdate.supports.SequenceEqual(now.supports) && last.modelUpdate.passiveElements.SequenceEqual(now.passiveElements));
        Assert.Null(last.error);
    }

    PrimitiveWidget Place(int primitive, Vector3 position, PrimitiveWidgetType type = PrimitiveWidgetType.Void) { PrimitiveWidget p = app.AddPrimitive(primitive, Vector3.one, false); p.transform.position = position; p.PrimitiveType = type; return p; }

    [Fact]
    public void T1_StartsOnTheCantileverOptimisesAndPausesAndRestarts()
    {
        Assert.Equal(169, All(app.GetModel().GetSupports()).Count);
        Assert.Equal(13, All(app.GetModel().GetLoads()).Count);
        Until(() => results >= 1);
        float first = last.objectiveFunction;
        Until(() => results >= 5);
        Assert.Null(last.error);
        Assert.True(last.objectiveFunction < first * 0.8f, first + " -> " + last.objectiveFunction);
        Assert.Equal("Obj.: " + last.objectiveFunction.ToString("F2", CultureInfo.InvariantCulture), GameObject.Find("Objective").GetComponent<UILabel>().text);
        Mesh mc = UnityEngine.Object.FindObjectsOfType<MeshFilter>().Single(f => f.sharedMesh.name == "MarchingCubesMesh(dyn)").sharedMesh;
        Assert.Equal(last.mcPositions, mc.vertices);
        Assert.True(mc.triangles.Length > 100);

        Do("click Pause");
        Assert.NotNull(GameObject.Find("Paused"));
        UnityPlayer.Wait(0.6);
        int paused = results;
        UnityPlayer.Wait(0.4);
        Assert.Equal(paused, results);

        float before = last.objectiveFunction;
        Do("click Pause", "click Restart");
        Assert.Null(GameObject.Find("Paused"));
        Assert.Equal("Restart optimization", GameObject.Find("Message").GetComponent<UILabel>().text);
        Until(() => last.objectiveFunction > before * 1.5f);
        Assert.Empty(UnityPlayer.Errors);
    }

    [Fact]
    public void T2_AddsSelectsMovesRotatesScalesAndDeletesPrimitives()
    {
        Do("click Add", "click Cube", "frames 2");
        PrimitiveWidget cube = UnityEngine.Object.FindObjectsOfType<PrimitiveWidget>().Single(p => p.transform.position.y > 12);
        Do("frames 40");
        Assert.Equal(new[] { cube }, app.SelectedPrimitives);
        Near(new Vector3(12, 6, 6), cube.transform.position);
        cube.PrimitiveType = PrimitiveWidgetType.PassiveElemMat;
        Drag(S(Handle("MoveToolX")), S(Handle("MoveToolX") - new Vector3(4, 0, 0)));
        Near(new Vector3(8, 6, 6), cube.transform.position);
        Assert.Equal(64, Passive(PassiveElementType3D.Material).Count);
        Assert.Equal(6, Passive(PassiveElementType3D.Material).Min(p => p.x));

        Do("click Add", "click Sphere", "frames 40");
        PrimitiveWidget sphere = app.SelectedPrimitives.Single();
        Assert.NotSame(cube, sphere);
        sphere.PrimitiveType = PrimitiveWidgetType.PassiveElemVoid;
        Click(new Vector3(6.5f, 7.5f, 7.5f));
        Assert.Equal(new[] { cube }, app.SelectedPrimitives);
        Do("key LeftShift down");
        Click(new Vector3(12, 6, 6));
        Do("key LeftShift up");
        Assert.Equal(new[] { cube, sphere }, app.SelectedPrimitives);
        Mouse(new Vector3(100, 700), "down");
        Mouse(new Vector3(100, 700), "up");
        Assert.Empty(app.SelectedPrimitives);
        Vector3 a = S(cube.transform.position), b = S(sphere.transform.position);
        Drag(new Vector3(Mathf.Min(a.x, b.x) - 60, Mathf.Max(a.y, b.y) + 60), new Vector3(Mathf.Max(a.x, b.x) + 60, Mathf.Min(a.y, b.y) - 60));
        Assert.Equal(new HashSet<PrimitiveWidget> { cube, sphere }, new HashSet<PrimitiveWidget>(app.SelectedPrimitives));

        Click(new Vector3(6.5f, 7.5f, 7.5f));
        Do("click Rotate");
        Turn("RotateToolY", cube.transform.position, Vector3.up, 50);
        Assert.Equal(45, Quaternion.Angle(Quaternion.identity, cube.transform.rotation), 0.1);
        Near(Vector3.up, cube.transform.rotation * Vector3.up);
        Assert.Equal(48, Passive(PassiveElementType3D.Material).Count);

        Click(new Vector3(12, 6, 6));
        Do("click Scale");
        Assert.Equal(new[] { sphere }, app.SelectedPrimitives);
        Drag(S(Handle("ScaleToolZ")), S(Handle("ScaleToolZ") - new Vector3(0, 0, 2)));
        Near(new Vector3(4, 4, 7.2f), sphere.transform.localScale);
        Assert.Equal(56, Passive(PassiveElementType3D.Void).Count);
        Drag(S(Handle("ScaleToolCenter")), S(Handle("ScaleToolCenter")) + new Vector3(Screen.width / 12f, 0));
        Near(new Vector3(6, 6, 10.8f), sphere.transform.localScale);
        Assert.Equal(216, Passive(PassiveElementType3D.Void).Count);

        Do("click Delete");
        Click(new Vector3(12, 6, 6));
        Assert.True(sphere == null);
        Assert.Empty(Passive(PassiveElementType3D.Void));
        Taken();
        Assert.Empty(UnityPlayer.Errors);
    }

    [Fact]
    public void T3_PaintsLoadsSupportsAndPassiveElementsAndTheOptimiserTakesThem()
    {
        PrimitiveWidget cube = Place(TopOpt3DApplication.PRIMITIVE_CUBE, new Vector3(6, 6, 6));
        PrimitiveWidget sphere = Place(TopOpt3DApplication.PRIMITIVE_SPHERE, new Vector3(16, 6, 6));
        Do("click Augment", "click PassiveMaterial");
        Click(cube.transform.position);
        Do("click PassiveVoid");
        Click(sphere.transform.position);
        Assert.Equal(64, Passive(PassiveElementType3D.Material).Count);
        Assert.Equal(32, Passive(PassiveElementType3D.Void).Count);
        Taken();
        Func<Vec3i, float> density = e => last.densities[(e.x * 12 + e.y) * 12 + e.z];
        Assert.All(Passive(PassiveElementType3D.Material), e => Assert.Equal(1f, density(e)));
        Assert.All(Passive(PassiveElementType3D.Void), e => Assert.Equal(0f, density(e)));

        Do("click Load");
        Click(cube.transform.position);
        Assert.Equal(13 + 125, All(app.GetModel().GetLoads()).Count);
        Assert.Equal(32, All(app.GetModel().GetPassiveElement()).Count);
        Do("click Support");
        Click(sphere.transform.position);
        Assert.Equal(169 + 33, All(app.GetModel().GetSupports()).Count);
        Do("click FixedX", "click FixedZ");
        Settle();
        Assert.Equal(33, All(app.GetModel().GetSupports()).Count(s => s.Fixed == new Vec3i(0, 1, 0)));
        Assert.Empty(Passive(PassiveElementType3D.Void));

        Do("click RotateLoad");
        Click(cube.transform.position);
        Assert.Equal(new[] { cube }, app.SelectedPrimitives);
        Turn("RotateToolZ", cube.transform.position, Vector3.forward, 50);
        Assert.Equal(45, Vector3.Angle(Vector3.down, cube.LoadDirection), 0.1);
        Assert.Equal(0, cube.LoadDirection.z, 4);
        Do("click ScaleLoad");
        Click(cube.transform.position);
        Do("click LoadScaleMore", "click LoadScaleMore");
        Settle();
        Assert.Equal("1.2", GameObject.Find("LoadScaleValue").GetComponent<UILabel>().text);
        List<Load3D> loads = All(app.GetModel().GetLoads()).Skip(13).ToList();
        Assert.Equal(125, loads.Count);
        Assert.All(loads, l => Near(cube.LoadDirection * 1.2f / 125, l.Load));
        Taken();

        Do("click Erase");
        Click(sphere.transform.position);
        Assert.Equal(169, All(app.GetModel().GetSupports()).Count);
        Taken();
        Assert.Empty(UnityPlayer.Errors);
    }

    [Fact]
    public void EnclosedElementsOfABoxAndASphere()
    {
        Func<Func<Vector3, bool>, HashSet<Vec3i>> grid = inside => new HashSet<Vec3i>(from x in Enumerable.Range(0, 24) from y in Enumerable.Range(0, 12) from z in Enumerable.Range(0, 12)
            where inside(new Vector3(x + 0.5f, y + 0.5f, z + 0.5f)) select new Vec3i(x, y, z));
        PrimitiveWidget box = Place(TopOpt3DApplication.PRIMITIVE_CUBE, new Vector3(12, 6, 6), PrimitiveWidgetType.PassiveElemMat);
        bool done = false;
        box.UpdateModel(() => done = true, false);
        Until(() => done);
        Assert.Equal(grid(c => Mathf.Max(Mathf.Abs(c.x - 12), Mathf.Abs(c.y - 6), Mathf.Abs(c.z - 6)) <= 2), new HashSet<Vec3i>(Passive(PassiveElementType3D.Material)));
        box.transform.position = Vector3.zero;
        box.UpdateModel(() => { }, false);
        Settle();
        Assert.Equal(grid(c => c.x < 2 && c.y < 2 && c.z < 2), new HashSet<Vec3i>(Passive(PassiveElementType3D.Material)));
        PrimitiveWidget sphere = Place(TopOpt3DApplication.PRIMITIVE_SPHERE, new Vector3(12, 6, 6), PrimitiveWidgetType.PassiveElemVoid);
        sphere.UpdateModel(() => { }, false);
        Settle();
        Assert.Equal(grid(c => (c - new Vector3(12, 6, 6)).magnitude <= 2), new HashSet<Vec3i>(Passive(PassiveElementType3D.Void)));
    }

    [Fact]
    public void SupportToDataAddsASupportPlaneForEachSymmetryAxis()
    {
        var support = new Support3D { Position = new Vec3i(1, 2, 3), Fixed = new Vec3i(1, 0, 1), Scale = Vec3i.one };
        double[] data = Support3D.ToData(new List<Support3D> { support }, new Vec3i(4, 2, 2), new Vec3i(-1, 0, 1));
        Assert.Equal(new double[] { 1, 2, 3, 1, 0, 1, 1, 1, 1, 0, 0, 0, 1, 0, 0, 1, 3, 3, 0, 0, 2, 0, 0, 1, 5, 3, 1 }, data);
    }

    [Fact]
    public void AMoveIsClampedToTheDomain()
    {
        PrimitiveWidget cube = Place(TopOpt3DApplication.PRIMITIVE_CUBE, new Vector3(12, 6, 6));
        app.SelectedPrimitives = new[] { cube };
        Drag(S(Handle("MoveToolX")), S(Handle("MoveToolX") + new Vector3(30, 0, 0)));
        Assert.Equal(24, cube.renderer.bounds.min.x, 0.05);
        Near(new Vector3(cube.transform.position.x, 6, 6), cube.transform.position);
        Drag(S(Handle("MoveToolY")), S(Handle("MoveToolY") - new Vector3(0, 30, 0)));
        Assert.Equal(0, cube.renderer.bounds.max.y, 0.05);
        Assert.Equal(24, cube.renderer.bounds.min.x, 0.05);
    }
}

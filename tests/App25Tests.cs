using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The 2.5 app (issues 7 and 8) through the App25 builder, the typed commands and the converter stand-in.
public class App25Tests : IDisposable
{
    readonly GameServer server = new GameServer();
    readonly string mail = Path.Combine(Path.GetTempPath(), "app25-mail-" + Guid.NewGuid());
    readonly TopologyApplication app;

    public App25Tests()
    {
        PlayerPrefs.File = mail + "-prefs.json";
        WWW.Redirect = server.Start(0, null, mail);
        UnityPlayer.Reset();
        Scenes.Register();
        UnityPlayer.LoadLevel("App25");
        UnityPlayer.Frame();
        app = UnityEngine.Object.FindObjectOfType<TopologyApplication>();
    }

    public void Dispose()
    {
        UnityPlayer.Reset();
        server.Stop();
        WWW.Redirect = null;
        File.Delete(PlayerPrefs.File);
        if (Directory.Exists(mail)) Directory.Delete(mail, true);
    }

    static void Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 30;) { UnityPlayer.Frame(); Thread.Sleep(5); }
        Assert.True(done());
    }

    static void Mouse(float x, float y, string what = "", float dy = 0)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
        Host.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} {2}", p.x, p.y + dy, what));
    }

    static void Drag(float x0, float y0, float x1, float y1)
    {
        Mouse(x0, y0, "down");
        for (int i = 0; i <= 4; i++) Mouse(x0 + (x1 - x0) * i / 4, y0 + (y1 - y0) * i / 4, "drag");
        Mouse(x1, y1, "up");
    }

    static void Click(float x, float y) { Mouse(x, y, "down"); Mouse(x, y, "up"); }

    static float C(int cell) { return cell * 4 + 2; }

    int Count(PassiveElementType type)
    {
        PassiveElements p = app.topOptModel.PassiveElements;
        return Enumerable.Range(0, p.Width * p.Height).Count(i => p.GetElement(new Vec2i(i % p.Width, i / p.Width)) == type);
    }

    int Iteration() { return app.result == null || app.result.error != null ? 0 : app.result.updatedIteration; }

    [Fact]
    public void A1_StartsOnTheDefaultModelAndOptimises()
    {
        Assert.Equal(1, app.topOptModel.Loads.Count);
        Assert.Equal(2, app.topOptModel.Supports.Count);
        Until(() => Iteration() >= 3);
        var first = app.result;
        Color[] before = app.textureUpdater.texture.GetPixels();
        Until(() => Iteration() >= first.updatedIteration + 30);
        Color[] after = app.textureUpdater.texture.GetPixels();
        Assert.True(app.result.updatedObjective < first.updatedObjective);
        Assert.NotEqual(before, after);
        Assert.Contains(after, c => c.r < 0.1f);
        Assert.Contains(after, c => c.r > 0.9f);
        Assert.Contains("label: Iteration " + app.result.updatedIteration + ", compliance " + app.result.updatedObjective, GUIHost.Controls);
    }

    [Fact]
    public void A2_AddsMovesRotatesScalesDistributesAndDeletesLoadsAndSupports()
    {
        TopOptModel model = app.topOptModel;
        Host.Run("gui ADD_LOAD");
        Click(40, 30);
        ModelComponentLoad load = model.Loads[1];
        Host.Run("gui MOVE");
        Drag(40, 32, 60, 20);
        Assert.Equal(new Vec2i(15, 5), load.Position);
        Host.Run("gui ROTATE");
        Drag(58, 20, 60, 23);
        Assert.Equal(0, load.Rotation);
        Host.Run("gui LOAD_SCALED");
        Mouse(60, 20, "down");
        Mouse(60, 20, "drag", 200);
        Assert.Contains("label: Load magnitude 2", GUIHost.Controls);
        Mouse(60, 20, "up", 200);
        Assert.Equal(2f, load.LoadMagnitude);
        Host.Run("gui DISTRIBUTE");
        Drag(60, 20, 80, 22);
        Assert.Equal(new Vec2i(5, 0), load.DistributeSize);
        Assert.Null(GameObject.Find("Grid"));
        Host.Run("gui LOAD_CASE");
        Click(60, 20);
        Assert.Equal(1, load.LoadId);
        Host.Run("gui ADD_LOAD_GRAVITY");
        Click(30, 40);
        Assert.True(model.Loads[2].Gravity);
        Host.Run("gui ADD_SLIDING_SUPPORT");
        Click(10, 0);
        Host.Run("gui ADD_FIXED_SUPPORT");
        Click(90, 0);
        Assert.Equal(new[] { true, true, false, true }, model.Supports.Select(s => s.FixedSupport));
        Until(() => Iteration() >= 20);
        int iteration = Iteration();
        Host.Run("gui DELETE");
        Click(32, 40);
        Assert.Equal(2, model.Loads.Count);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<TopologyComponent>().Count(c => c.topologyComponentType == TopologyComponent.TopologyComponentType.Load));
        Until(() => Iteration() > 0 && Iteration() < iteration);
    }

    [Fact]
    public void A3_PaintsErasesAndMovesPassiveMaterialAndVoid()
    {
        Host.Run("gui PASSIVE_MATERIAL_ELEMENT");
        Drag(C(4), C(4), C(8), C(4));
        Assert.Equal(5, Count(PassiveElementType.PassiveMaterial));
        Host.Run("gui PASSIVE_VOID_ELEMENT");
        Drag(C(17), C(10), C(17), C(7));
        Assert.Equal(4, Count(PassiveElementType.PassiveVoid));
        Drag(C(17), C(10), C(17), C(9));
        Assert.Equal(2, Count(PassiveElementType.PassiveVoid));
        Host.Run("gui MOVE");
        Drag(C(5), C(4), C(5), C(8));
        Assert.True(Enumerable.Range(4, 5).All(x => app.topOptModel.PassiveElements.GetElement(new Vec2i(x, 8)) == PassiveElementType.PassiveMaterial));
        Assert.Equal(5, Count(PassiveElementType.PassiveMaterial));
        Texture2D texture = app.textureUpdater.texture;
        Until(() => Enumerable.Range(4, 5).All(x => texture.GetPixel(x * 4 + 1, 8 * 4 + 1).r < 0.3f) && texture.GetPixel(17 * 4 + 1, 7 * 4 + 1).r > 0.7f && texture.GetPixel(17 * 4 + 1, 8 * 4 + 1).r > 0.7f);
    }

    [Fact]
    public void DistributedLoadForcesMaterialUnderIt()
    {
        Host.Run("gui ADD_LOAD");
        Click(48, 32);
        Host.Run("gui DISTRIBUTE");
        Drag(48, 32, 72, 32);
        Assert.Equal(new Vec2i(6, 0), app.topOptModel.Loads[1].DistributeSize);
        Until(() => Iteration() >= 100);
        Assert.All(Enumerable.Range(12, 6), x => Assert.True(app.textureUpdater.texture.GetPixel(x * 4 + 1, 7 * 4 + 1).r < 0.5f));
        Host.Run("gui MOVE");
        Drag(58, 28.5f, 58, 20.5f);
        Assert.Empty(UnityPlayer.Errors);
    }

    [Fact]
    public void MoveSelectsALoadClickedCloseBesideIt()
    {
        Host.Run("gui MOVE");
        Drag(96.5f, 24, 76.5f, 24);
        Assert.Equal(new Vec2i(20, 6), app.topOptModel.Loads[0].Position);
    }

    [Fact]
    public void RotationSnapsLoadsToTenDegreesAndSupportsToNinety()
    {
        Host.Run("gui ROTATE");
        Drag(98, 24, 103, 25);
        Assert.Equal(-70, app.topOptModel.Loads[0].Rotation);
        Drag(1, 0, 2, 3);
        Assert.Equal(90, (app.topOptModel.Supports[0].Rotation + 360) % 360);
    }

    [Fact]
    public void RotationTurnsByTheMouseTurnFromTheComponentsOwnAngle()
    {
        ModelComponentLoad load = app.topOptModel.Loads[0];
        Host.Run("gui ROTATE");
        Mouse(96, 24, "down");
        Mouse(96, 24, "drag");
        Assert.Equal(90, load.Rotation);
        Mouse(100, 28, "drag");
        Mouse(100, 28, "up");
        Assert.Equal(0, load.Rotation);
    }

    [Fact]
    public void ScaleIsClampedBetweenATenthAnd999()
    {
        ModelComponentLoad load = app.topOptModel.Loads[0];
        Host.Run("gui LOAD_SCALED");
        Mouse(100, 24, "down");
        Mouse(100, 24, "drag", -1000);
        Assert.Equal(0.1f, load.LoadMagnitude);
        Mouse(100, 24, "drag", 300000);
        Assert.Equal(999f, load.LoadMagnitude);
        Mouse(100, 24, "up", 300000);
    }

    [Fact]
    public void AtMostSixLoads()
    {
        Host.Run("gui ADD_LOAD");
        for (int i = 0; i < 6; i++) Click(40 + i * 8, 30);
        Assert.Equal(6, app.topOptModel.Loads.Count);
        Assert.Contains("label: Maximum 6 loads allowed", GUIHost.Controls);
    }

    [Fact]
    public void DeleteFloodFillsOnePassiveRegion()
    {
        Host.Run("gui PASSIVE_MATERIAL_ELEMENT");
        Drag(C(4), C(4), C(8), C(4));
        Drag(C(8), C(5), C(8), C(7));
        Drag(C(12), C(4), C(12), C(4));
        Host.Run("gui DELETE");
        Click(C(10), C(10));
        Assert.Equal(9, Count(PassiveElementType.PassiveMaterial));
        Click(C(4), C(4));
        Assert.Equal(1, Count(PassiveElementType.PassiveMaterial));
        Assert.Equal(PassiveElementType.PassiveMaterial, app.topOptModel.PassiveElements.GetElement(new Vec2i(12, 4)));
    }

    [Fact]
    public void ModelKeepsTheIdAndLoadCasesItIsBuiltWith()
    {
        Hashtable json = new TopOptModel(7, 2).ToJSON();
        Assert.Equal((7, 2), ((int)json["modelId"], (int)json["maxNumberOfLoadCases"]));
    }

    [Fact]
    public void PassiveElementsUpdatedFromDensitiesSerializeTheirMaterialVoidsAndOverwrites()
    {
        var passive = new PassiveElements(3, 2, 1, 1);
        passive.UpdateUsingElementDensities(new float[] { 1, 0, 0, 1, 1, 0 });
        Assert.Equal(new short[] { 0, 3, 0, 0, 0, 1, 1, 2, 0 }, passive.Serialize());
        passive.SetElement(new Vec2i(2, 1), PassiveElementType.PassiveVoid);
        passive.SetOverwriteActive(new Vec2i(0, 1), new Vec2i(3, 1), new Vec2i(0, 0));
        passive.UpdateUsingElementDensities(new float[] { 1, 0, 0, 1, 1, 1 });
        Assert.Equal(new short[] { 1, 3, 3, 2, 1, 0, 0, 1, 1, 2, 0, 0, 1, 1, 1, 2, 1 }, passive.Serialize());
    }

    static (Vector3 min, Vector3 max, float volume) Measure(string obj)
    {
        var v = obj.Split('\n').Where(l => l.StartsWith("v ")).Select(l => l.Split(' ').Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray()).Select(a => new Vector3(a[0], a[1], a[2])).ToArray();
        var f = obj.Split('\n').Where(l => l.StartsWith("f ")).Select(l => l.Split(' ').Skip(1).Select(s => v[int.Parse(s) - 1]).ToArray());
        float volume = f.Sum(t => Vector3.Dot(t[0], Vector3.Cross(t[1], t[2])) / 6);
        return (v.Aggregate(Vector3.Min), v.Aggregate(Vector3.Max), volume);
    }

    string LastModel() { return File.ReadAllText(Directory.GetFiles(mail, "*.obj").OrderBy(n => n).Last()); }

    [Fact]
    public void A4_ExportsThePreviewedDesignByEmail()
    {
        Until(() => Iteration() >= 10);
        Host.Run("gui EXPORT_3D");
        Assert.True(GameObject.Find("ExportPanel") != null);
        Export3DPreview preview = UnityEngine.Object.FindObjectOfType<Export3DPreview>();
        Assert.Same(app.textureUpdater.texture, preview.previewObject.GetComponent<UISpriteFlipable>().atlas.spriteMaterial.mainTexture);
        Host.Run("click MirrorTop");
        Host.Run("click MirrorLeft");
        Assert.Equal(UIBasicSprite.Flip.Horizontally, preview.previewObjectMirror.GetComponent<UISpriteFlipable>().flip);
        Host.Run("type Thickness 0.5");
        Assert.Equal("Thickness 26%", GameObject.Find("ThicknessLabel").GetComponent<UILabel>().text);
        Host.Run("type Email not-an-email");
        Host.Run("click Export");
        Assert.Equal("Invalid email!", GameObject.Find("EmailLabel").GetComponent<UILabel>().text);
        Host.Run("type Email someone@example.com");
        Host.Run("click Export");
        int solid = app.textureUpdater.texture.GetPixels().Count(c => c.r < 0.5f);
        UILabel title = GameObject.Find("MessageTitle").GetComponent<UILabel>();
        Until(() => title.text == "Export succeeded");
        Assert.Contains("To: someone@example.com", File.ReadAllText(Path.Combine(mail, "mail-0001.txt")));
        var model = Measure(LastModel());
        Assert.Equal((-model.max.x, 0f, 25.5f), (model.min.x, model.min.z, model.max.z));
        Assert.Equal(2 * solid * 25.5f, model.volume, 1f);
        server.Stop();
        Host.Run("gui EXPORT_3D");
        Host.Run("click MirrorLeft");
        Assert.False(GameObject.Find("MirrorLeft").GetComponent<UIToggle>().value);
        Host.Run("click Export");
        Until(() => title.text == "Export error");
        Assert.NotEqual("", UnityEngine.Object.FindObjectOfType<Export3DPanel>().messageLabel.text);
    }

    [Fact]
    public void A5_HelpAndAboutShowAndTheirLinksPrintTheirUrls()
    {
        Host.Run("gui HELP");
        Host.Run("frames 1");
        Assert.Contains("texture: help", GUIHost.Controls);
        Host.Run("gui ABOUT");
        Host.Run("frames 1");
        Assert.Contains(GUIHost.Controls, c => c.StartsWith("label: About TopOpt 2.5"));
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            Host.Run("gui www.app-site.example");
            Host.Run("gui Twitter @ExampleApps");
        }
        finally { Console.SetOut(console); }
        Assert.Contains("OpenURL http://www.app-site.example/?q=node/781", output.ToString());
        Assert.Contains("OpenURL https://twitter.com/ExampleApps", output.ToString());
    }

    string Export(float height, bool top, bool bottom, bool left, bool right)
    {
        string answer = null;
        Color[] design = new Color[app.textureUpdater.textureWidth * app.textureUpdater.textureHeight];
        for (int i = 0; i < design.Length; i++) design[i] = i % app.textureUpdater.textureWidth < 10 || i < 200 ? new Color(0, 0, 0) : Color.white;
        app.textureUpdater.texture.SetPixels(design);
        app.StartCoroutine(app.Export3D(a => answer = a, "someone@example.com", height, top, bottom, left, right, "http://converter.example/topopt_app_converter/mailFilesToServer2/handleRequest.php"));
        Until(() => answer != null);
        Assert.Equal("ok", answer);
        return LastModel();
    }

    [Fact]
    public void MirroringDoublesTheModelAcrossEachChosenEdge()
    {
        var plain = Measure(Export(0.1f, false, false, false, false));
        Assert.Equal((new Vector3(0, 0, 0), new Vector3(100, 48, 10)), (plain.min, plain.max));
        Assert.Equal((10 * 48 + 90 * 2) * 10, plain.volume, 1f);
        var left = Measure(Export(0.1f, false, false, true, false));
        Assert.Equal((new Vector3(-100, 0, 0), new Vector3(100, 48, 10)), (left.min, left.max));
        Assert.Equal(2 * plain.volume, left.volume, 1f);
        var topRight = Measure(Export(0.1f, true, false, false, true));
        Assert.Equal((new Vector3(0, 0, 0), new Vector3(200, 96, 10)), (topRight.min, topRight.max));
        Assert.Equal(4 * plain.volume, topRight.volume, 1f);
        var bottom = Measure(Export(0.1f, false, true, false, false));
        Assert.Equal((new Vector3(0, -48, 0), new Vector3(100, 48, 10)), (bottom.min, bottom.max));
    }

    [Fact]
    public void ThicknessScalesTheDepth()
    {
        var thin = Measure(Export(0.1f, false, false, false, false));
        var thick = Measure(Export(0.4f, false, false, false, false));
        Assert.Equal(40f, thick.max.z, 3);
        Assert.Equal(4 * thin.volume, thick.volume, 1f);
    }
}

using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class ProjectHelperTests
{
    [Fact]
    public void DemoButtonsPrintThePathOptionOrCancel()
    {
        UnityPlayer.Reset();
        string file = Path.GetTempFileName() + ".txt";
        File.WriteAllText(file, "x");
        var output = new StringWriter();
        var oldIn = Console.In;
        var oldOut = Console.Out;
        Console.SetIn(new StringReader(file + "\n" + Path.GetTempPath() + "\n\nno\n\n"));
        Console.SetOut(output);
        try
        {
            UnityPlayer.RegisterScene("NativePanelsDemo", Scenes.NativePanelsDemo);
            UnityPlayer.LoadLevel("NativePanelsDemo");
            UnityPlayer.Frame();
            foreach (var button in new[] { "Open File", "Save File", "Show Warning", "Show Warning 2", "Open File" })
            {
                GUIHost.Press(button);
                UnityPlayer.Frame();
            }
        }
        finally
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
            UnityPlayer.Reset();
        }
        string text = output.ToString();
        Assert.Contains("file ready to open: " + file, text);
        Assert.Contains("file ready to Save: " + Path.Combine(Path.GetTempPath(), "TestFileName.txt"), text);
        Assert.Contains("Ths optionReturned was: 0", text);
        Assert.Contains("open process has ben canceled or has failed", text);
    }

    [Fact]
    public void HashtableReadsConvertJsonNumbersAndFallBack()
    {
        var table = (Hashtable)MiniJSON.jsonDecode("{\"maxTime\":90,\"version\":12345678901,\"done\":true,\"score\":0.25,\"name\":\"x\"}");
        Assert.Equal(90, table.TryGetInt("maxTime", 0));
        Assert.Equal(12345678901L, table.TryGetLong("version", 0));
        Assert.True(table.TryGetBool("done", false));
        Assert.Equal(0.25f, table.TryGetFloat("score", 0));
        Assert.Equal(7, table.TryGetInt("name", 7));
        Assert.Equal("none", table.TryGetString("missing", "none"));
        Assert.Equal(3, ((Hashtable)null).TryGetInt("maxTime", 3));
    }

    [Fact]
    public void ClosestPointsOfTwoRays()
    {
        var a = new Ray(new Vector3(0, 0, 0), new Vector3(1, 0, 0));
        var b = new Ray(new Vector3(2, -1, 3), new Vector3(0, 1, 0));
        Assert.True(RayExt.ClosestPoints(a, b, out Vector3 onA, out Vector3 onB));
        Assert.True((onA - new Vector3(2, 0, 0)).magnitude < 1e-4f);
        Assert.True((onB - new Vector3(2, 0, 3)).magnitude < 1e-4f);
        Assert.False(RayExt.ClosestPoints(a, new Ray(new Vector3(0, 1, 0), new Vector3(1, 0, 0)), out onA, out onB));
    }

    [Fact]
    public void CollisionTestUsesTheCollidersTransform()
    {
        var go = new GameObject("box");
        go.transform.position = new Vector3(10, 0, 0);
        go.transform.localScale = new Vector3(4, 1, 1);
        go.transform.rotation = Quaternion.Euler(0, 0, 90);
        var box = go.AddComponent<BoxCollider>();
        var sphere = go.AddComponent<SphereCollider>();
        sphere.radius = 0.5f;
        Assert.True(CollisionTest.IsPointInCube(box, go.transform, new Vector3(10, 1.9f, 0)));
        Assert.False(CollisionTest.IsPointInCube(box, go.transform, new Vector3(11.9f, 0, 0)));
        Assert.True(CollisionTest.IsPointInSphere(sphere, go.transform, new Vector3(10, -1.9f, 0)));
        Assert.False(CollisionTest.IsPointInSphere(sphere, go.transform, new Vector3(10.6f, 0, 0)));
        UnityPlayer.Reset();
    }
}

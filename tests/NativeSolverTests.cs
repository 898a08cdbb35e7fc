using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class NativeSolverTests
{
    static TopOpt3DModel Cantilever(int nx, int ny, int nz)
    {
        var model = new TopOpt3DModel();
        model.ModelResolution = new Vec3i(nx, ny, nz);
        for (int y = 0; y <= ny; y++)
            for (int z = 0; z <= nz; z++)
                model.AddSupport(new Support3D { Fixed = Vec3i.one, Position = new Vec3i(0, y, z), Scale = Vec3i.one });
        for (int z = 0; z <= nz; z++)
            model.AddLoad(new Load3D { Load = Vector3.down / (nz + 1), Position = new Vec3i(nx, 0, z), Scale = Vec3i.one });
        return model;
    }

    static List<TopOptResult3D> Optimize(TopOpt3DModel model, int count)
    {
        var runner = new ThreadRunner<ModelUpdate3D, TopOptResult3D>(false);
        var optimizer = new TopOptimizer3D(runner, s => { }, s => { }, s => { });
        runner.SetObject(optimizer.OptimizeTopology, optimizer.Destroy);
        runner.SendSMessage(model.BuildModelUpdate(VisualizationType.MarchingCubes));
        var results = new List<TopOptResult3D>();
        var clock = Stopwatch.StartNew();
        while (results.Count < count && clock.ElapsedMilliseconds < 30000)
        {
            TopOptResult3D r = runner.RecieveRMessage();
            if (r == null) { Thread.Sleep(1); continue; }
            results.Add(r);
            if (r.error != null) break;
        }
        runner.SoftDestroy();
        while (!runner.IsDestroyed) Thread.Sleep(1);
        return results;
    }

    static Dictionary<(int, int), int> EdgeUses(TopOptResult3D r)
    {
        var uses = new Dictionary<(int, int), int>();
        for (int t = 0; t < r.mcTriangles.Length; t += 3)
            for (int i = 0; i < 3; i++)
            {
                int a = r.mcTriangles[t + i], b = r.mcTriangles[t + (i + 1) % 3];
                var e = (System.Math.Min(a, b), System.Math.Max(a, b));
                uses[e] = uses.GetValueOrDefault(e) + 1;
            }
        return uses;
    }

    [Fact]
    public void ComplianceFallsAndVolumeHolds()
    {
        var model = Cantilever(12, 6, 6);
        model.VolumeFraction = 0.3f;
        var results = Optimize(model, 8);

        Assert.Equal(8, results.Count);
        Assert.All(results, r => Assert.Null(r.error));
        for (int i = 1; i < results.Count; i++)
            Assert.True(results[i].objectiveFunction < results[i - 1].objectiveFunction);
        Assert.True(results[^1].objectiveFunction < 0.5f * results[0].objectiveFunction);
        Assert.All(results, r => Assert.InRange(r.densities.Average(), 0.299f, 0.301f));
        Assert.NotEmpty(results[^1].mcTriangles);
        Assert.All(results, r => Assert.All(EdgeUses(r).Values, n => Assert.Equal(2, n)));
    }

    [Fact]
    public void PassiveSolidStaysOneAndVoidStaysZero()
    {
        var model = Cantilever(8, 4, 4);
        model.VolumeFraction = 0.3f;
        for (int z = 0; z < 4; z++)
            for (int d = 0; d < 4; d++)
            {
                model.AddPassiveElement(new PassiveElement3D { position = new Vec3i(2 + d / 2, 2 + d % 2, z), material = PassiveElementType3D.Material });
                model.AddPassiveElement(new PassiveElement3D { position = new Vec3i(5 + d / 2, d % 2, z), material = PassiveElementType3D.Void });
            }
        var last = Optimize(model, 5).Last();

        Assert.Null(last.error);
        for (int z = 0; z < 4; z++)
            for (int d = 0; d < 4; d++)
            {
                Assert.Equal(1f, last.densities[((2 + d / 2) * 4 + 2 + d % 2) * 4 + z]);
                Assert.Equal(0f, last.densities[((5 + d / 2) * 4 + d % 2) * 4 + z]);
            }
    }

    static TopOptResult3D SingleFullCell(Vec3i symmetry)
    {
        var model = Cantilever(1, 1, 1);
        model.Symmetry = symmetry;
        model.AddPassiveElement(new PassiveElement3D { position = Vec3i.zero, material = PassiveElementType3D.Material });
        var result = Optimize(model, 1)[0];
        Assert.Null(result.error);
        Assert.Equal(1f, result.densities[0]);
        Assert.All(result.mcPositions, p => Assert.True(p.x >= 0 && p.x <= 1 && p.y >= 0 && p.y <= 1 && p.z >= 0 && p.z <= 1));
        return result;
    }

    [Fact]
    public void MarchingCubesClosesSingleCellAndOpensOnSymmetryFace()
    {
        var closed = SingleFullCell(Vec3i.zero);
        Assert.NotEmpty(closed.mcTriangles);
        Assert.All(EdgeUses(closed).Values, n => Assert.Equal(2, n));

        var mirrored = SingleFullCell(new Vec3i(-1, 0, 0));
        var open = EdgeUses(mirrored).Where(e => e.Value != 2).ToList();
        Assert.NotEmpty(open);
        Assert.All(open, e => Assert.Equal(1, e.Value));
        Assert.All(open, e => Assert.True(mirrored.mcPositions[e.Key.Item1].x == 0 && mirrored.mcPositions[e.Key.Item2].x == 0));
    }

    [Fact]
    public void ModelWithoutLoadsOrWithHeldLoadsIsInvalid()
    {
        var model = new TopOpt3DModel();
        model.ModelResolution = new Vec3i(4, 2, 2);
        model.AddSupport(new Support3D { Fixed = Vec3i.one, Position = Vec3i.zero, Scale = Vec3i.one });
        Assert.Equal("Invalid Loads / Supports", Optimize(model, 1)[0].error);

        model.AddLoad(new Load3D { Load = Vector3.down, Position = Vec3i.zero, Scale = Vec3i.one });
        var held = Optimize(model, 1)[0];
        Assert.Equal("Invalid Loads / Supports", held.error);
        Assert.Null(held.densities);
    }

    [Fact]
    public void SupportsThatLeaveAnAxisFreeGiveAnErrorWithoutHanging()
    {
        var model = Cantilever(8, 4, 4);
        for (var supports = model.GetSupports(); supports.MoveNext();) supports.Current.Fixed = new Vec3i(1, 0, 1);
        var results = Optimize(model, 2);
        Assert.Equal("The supports do not hold the structure", results.Last().error);

        for (var supports = model.GetSupports(); supports.MoveNext();) supports.Current.Fixed = Vec3i.one;
        Assert.Null(Optimize(model, 1)[0].error);
    }
}

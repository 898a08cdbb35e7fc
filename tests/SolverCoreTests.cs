using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SolverCoreTests
{
    static TopOptModel Cantilever(int ndopt = 2, int ndvis = 2)
    {
        var model = new TopOptModel(0, 3, ndopt, ndvis);
        model.Resolution = new Vec2i(15, 10) * ndopt * ndvis;
        model.SetDefaultLoadsAndSupports();
        return model;
    }

    static TopologyOptimizationData Data(TopOptModel m)
    {
        return new TopologyOptimizationData(m.GetLoads().ToArray(), m.GetSupports().ToArray(), m.VolumeFraction, m.PassiveElements, m.GetConfig());
    }

    [Fact]
    public void DoubleMultiLoadSolverOptimisesTheDefaultCantilever()
    {
        var model = Cantilever();
        var results = new List<TopologyOptimizationResult>();
        var solver = new TopOpt_DSPARSE_MULTILOAD(results.Add, () => null, m => { }, m => { });
        solver.Init(model.GetConfig(), model.VolumeFraction);
        solver.UpdateSettings(Data(model));
        for (int i = 0; i < 40; i++) solver.RunIteration();

        Assert.All(results, r => Assert.Null(r.error));
        Assert.True(results[^1].updatedObjective < 0.5f * results[0].updatedObjective);
        float volume = results[^1].updatedTexture.Average(c => 1 - c.r);
        Assert.InRange(volume, model.VolumeFraction - 0.05f, model.VolumeFraction + 0.05f);
    }

    static float Evaluate(TopOptModel model, Func<int, int, float> density)
    {
        var cfg = model.GetConfig();
        var rho = new float[cfg.TextureWidth * cfg.TextureHeight];
        for (int x = 0; x < cfg.TextureWidth; x++)
            for (int y = 0; y < cfg.TextureHeight; y++)
                rho[x * cfg.TextureHeight + y] = density(x, y);
        TopologyOptimization_DSimple eval = null;
        TopologyOptimizationGameResult result = null;
        var request = new TopologyOptimizationGameData(rho, 1, 0, 1);
        eval = new TopologyOptimization_DSimple(r => { result = r; eval.Destroy(); }, () => Interlocked.Exchange(ref request, null), m => { }, m => { });
        eval.Init(cfg, model.GetLoads().ToArray(), model.GetSupports().ToArray(), model.MaxNumberOfLoadCases, model.PassiveElements);
        eval.EvaluateObjective();
        Assert.Null(result.error);
        return result.compliance;
    }

    [Fact]
    public void DrawnDesignWithMoreMaterialHasLowerCompliance()
    {
        var model = Cantilever(1, 1);
        float solid = Evaluate(model, (x, y) => 1);
        float holed = Evaluate(model, (x, y) => x > 4 && x < 10 && y > 3 && y < 16 ? 0 : 1);
        Assert.True(solid > 0);
        Assert.True(holed > solid);
    }

    [Fact]
    public void GameSolverReachesAnEstimate()
    {
        var level = new GameLevel("test") { Model = Cantilever(), volumeFractionOfVisibleDomain = 0.5 };
        var logger = new GameObject("logger").AddComponent<ThreadedLogger>();
        var solver = new TopOptGameSolver(level);
        var run = solver.EstimatedMinimumCompliance(logger);
        var clock = Stopwatch.StartNew();
        while (run.MoveNext()) { Assert.True(clock.Elapsed.TotalSeconds < 60); Thread.Sleep(1); }

        Assert.Null(solver.error);
        Assert.True(solver.GetEstimatedMinimumCompliance() > 0);
    }

    [Fact]
    public void ModelSurvivesItsJsonRoundTrip()
    {
        var model = Cantilever();
        model.VolumeFraction = 0.4f;
        model.CreateLoad(new Vec2i(3, 5), 45, true).DistributeSize = new Vec2i(4, 0);
        model.CreateSupport(new Vec2i(10, 0), 90, false);
        model.PassiveElements.SetElement(new Vec2i(2, 3), PassiveElementType.PassiveVoid);
        model.PassiveElements.SetElement(new Vec2i(4, 1), PassiveElementType.PassiveMaterial);

        var copy = TopOptModel.ToModel(model.ToJSONString());

        Assert.Equal(model.Resolution, copy.Resolution);
        Assert.Equal(model.VolumeFraction, copy.VolumeFraction);
        Assert.Equal(model.GetLoads(), copy.GetLoads());
        Assert.Equal(model.GetSupports(), copy.GetSupports());
        Assert.Equal(PassiveElementType.PassiveVoid, copy.PassiveElements.GetElement(new Vec2i(2, 3)));
        Assert.Equal(PassiveElementType.PassiveMaterial, copy.PassiveElements.GetElement(new Vec2i(4, 1)));
        Assert.Equal(PassiveElementType.None, copy.PassiveElements.GetElement(new Vec2i(0, 0)));
    }

    [Fact]
    public void SparseLdlSolvesAKnownSystem()
    {
        double[,] a = { { 4, 1, 0, 1 }, { 1, 3, 1, 0 }, { 0, 1, 2, 0 }, { 1, 0, 0, 5 } };
        double[] x = { 1, -2, 3, 0.5 };
        var k = new DMatrixCCS(4, 4);
        var b = new double[4];
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
            {
                if (a[i, j] != 0) k.AddValue(i, j, a[i, j]);
                b[i] += a[i, j] * x[j];
            }
        k.Assemble();
        var ldl = new DSparseLDL(4);
        ldl.Symbolic(k);
        ldl.Factorize(k);
        ldl.Solve(b);
        for (int i = 0; i < 4; i++) Assert.Equal(x[i], b[i], 10);
    }
}

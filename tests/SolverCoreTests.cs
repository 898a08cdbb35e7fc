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

    [Fact]
    public void SparseVectorsSumARepeatedIndex()
    {
        var d = new DSvec();
        d.AddVal(3, 1.0);
        d.AddVal(3, 2.0);
        var f = new Svec();
        f.AddVal(3, 1f);
        f.AddVal(3, 2f);
        Assert.Equal(1, d.GetLen());
        Assert.Equal(3.0, d.GetVal()[0]);
        Assert.Equal(1, f.GetLen());
        Assert.Equal(3f, f.GetVal()[0]);
    }

    [Fact]
    public void FastSqrtAndTanhGiveTheirValues()
    {
        foreach (float z in new[] { 0.01f, 2f, 4f, 123.4f, 1e6f })
            Assert.InRange(MathExtra.Sqrt(z), 0.99f * Mathf.Sqrt(z), 1.01f * Mathf.Sqrt(z));
        Assert.Equal(1f, MathExtra.Tanh(50f));
        Assert.Equal(-1f, MathExtra.Tanh(-50f));
        Assert.Equal((float)Math.Tanh(0.7), MathExtra.Tanh(0.7f), 5);
    }

    [Fact]
    public void CrsTransposeProductAndCopyOfANonSquareMatrix()
    {
        // M = [1 0 2; 0 3 0] (2 x 3), M' * (1, 2) = (1, 6, 2)
        var wide = new DMatrixCRS(2, 3);
        wide.AddValue(0, 0, 1);
        wide.AddValue(0, 2, 2);
        wide.AddValue(1, 1, 3);
        wide.Assemble();
        var y = new double[] { 9, 9, 9 };
        wide.MatVecProdT(new double[] { 1, 2 }, y);
        Assert.Equal(new double[] { 1, 6, 2 }, y);

        // M = [1 0; 0 3; 2 0] (3 x 2), M' * (1, 2, 1) = (3, 6)
        var tall = new MatrixCRS(3, 2);
        tall.AddValue(0, 0, 1);
        tall.AddValue(1, 1, 3);
        tall.AddValue(2, 0, 2);
        tall.Assemble();
        var yf = new float[2];
        tall.MatVecProdT(new float[] { 1, 2, 1 }, yf);
        Assert.Equal(new float[] { 3, 6 }, yf);

        var copy = new DMatrixCRS(2, 3);
        copy.CopyMat(wide);
        copy.Scale(2);
        copy.AddValue(1, 1, 1);
        Assert.Equal(new double[] { 1, 2, 3 }, wide.GetVal());
        Assert.Equal(3.0, wide.GetDiag()[1]);
        var copyF = new MatrixCRS(3, 2);
        copyF.CopyMat(tall);
        copyF.SetZero();
        Assert.Equal(new float[] { 1, 3, 2 }, tall.GetVal());
    }

    [Fact]
    public void SolverRebuildsForANewRefinementOrLoadCaseCount()
    {
        var coarse = Cantilever(1, 1);
        var fine = new TopOptModel(0, 3, 2, 2);
        fine.Resolution = new Vec2i(15, 10) * 4;
        fine.SetDefaultLoadsAndSupports();
        fine.CreateLoad(new Vec2i(20, 20), 90, false).LoadId = 2;
        Assert.Equal(coarse.GetConfig().TextureWidth, fine.GetConfig().TextureWidth);

        var results = new List<TopologyOptimizationResult>();
        var solver = new TopOpt_SPARSE_MULTILOAD(results.Add, () => null, m => { }, m => { });
        solver.Init(new TopologyOptimizationConfig(15, 10, 1, 1, 1, 0), coarse.VolumeFraction);
        solver.UpdateSettings(Data(coarse));
        solver.RunIteration();
        solver.Init(fine.GetConfig(), fine.VolumeFraction);
        solver.UpdateSettings(Data(fine));
        solver.RunIteration();

        Assert.Null(results[^1].error);
        Assert.Equal(15 * 4 * 10 * 4, results[^1].updatedTexture.Length);
    }

    [Fact]
    public void PausedSolverStopsWhenDestroyed()
    {
        var model = Cantilever();
        var data = Data(model);
        int results = 0;
        var solver = new TopOpt_DSPARSE_MULTILOAD(r => Interlocked.Increment(ref results), () => Interlocked.Exchange(ref data, null), m => { }, m => { });
        solver.Paused = true;
        var thread = new Thread(solver.OptimizeTopology) { IsBackground = true };
        thread.Start();
        for (var clock = Stopwatch.StartNew(); results == 0 && clock.Elapsed.TotalSeconds < 30;) Thread.Sleep(10);
        Assert.Equal(1, results);
        solver.Destroy();
        Assert.True(thread.Join(3000));
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TopologyApplication : MonoBehaviour
{
    public TopologyApplicationGUI topologyApplicationGUI = new TopologyApplicationGUI();
    public TextureUpdater textureUpdater;
    public PassiveTextureUpdater passiveTextureUpdater;
    public TopOptModel topOptModel = new TopOptModel();
    public Menu selectedTool;
    public TopologyOptimizationResult result;
    private ThreadRunner<TopologyOptimizationData, TopologyOptimizationResult> threadRunner;
    private bool modelChanged;

    private void Awake()
    {
        SelectionStateAbstract.topOptModel = topOptModel;
        passiveTextureUpdater.passiveElements = topOptModel.PassiveElements;
        topologyApplicationGUI.topOptMenu.menuSelected += menu => selectedTool = menu;
        topOptModel.OnComponentCreated += component => modelChanged = true;
        topOptModel.OnModelDataUpdated += component => modelChanged = true;
        topOptModel.OnModelUpdated += model => modelChanged = true;
    }

    private void Start()
    {
        CameraTracker tracker = FindObjectOfType(typeof(CameraTracker)) as CameraTracker;
        tracker.TopOptModel = topOptModel;
        tracker.MenuWidth = topologyApplicationGUI.topOptMenu.GetMenuWidth();
        textureUpdater.Model = topOptModel;
        topOptModel.SetDefaultLoadsAndSupports();

        threadRunner = new ThreadRunner<TopologyOptimizationData, TopologyOptimizationResult>(false);
        var topOpt = new TopOpt_SPARSE_MULTILOAD(threadRunner.SendRMessage, threadRunner.RecieveSMessage, Debug.Log, Debug.LogError);
        topOpt.Init(topOptModel.GetConfig(), topOptModel.VolumeFraction);
        Update();
        threadRunner.SetObject(topOpt.OptimizeTopology, topOpt.Destroy);
    }

    private void Update()
    {
        if (modelChanged)
        {
            modelChanged = false;
            topOptModel.PassiveElements.UpdateForcedMaterialUsingDistributedLoads();
            threadRunner.SendSMessage(new TopologyOptimizationData(topOptModel.GetLoads().ToArray(), topOptModel.GetSupports().ToArray(),
                topOptModel.VolumeFraction, topOptModel.PassiveElements, topOptModel.GetConfig()));
        }
        TopologyOptimizationResult res = threadRunner.RecieveRMessage();
        if (res != null)
        {
            result = res;
            if (res.error == null)
            {
                textureUpdater.texture.SetPixels(res.updatedTexture);
                textureUpdater.texture.Apply();
            }
        }
    }

    private void OnGUI()
    {
        topologyApplicationGUI.topOptMenu.OnGUI();
        if (result != null)
        {
            GUI.Label(new Rect(topologyApplicationGUI.topOptMenu.GetMenuWidth(), 0, 400, 30), result.error ?? "Iteration " + result.updatedIteration + ", compliance " + result.updatedObjective);
        }
    }

    private void OnDestroy()
    {
        threadRunner.SoftDestroy();
    }

    public IEnumerator Export3D(Action<string> done, string email, float height, bool mirrorTop, bool mirrorBottom, bool mirrorLeft, bool mirrorRight, string url)
    {
        WWWForm form = new WWWForm();
        form.AddBinaryData("filedata", Encoding.ASCII.GetBytes(ObjExporter.MeshToString(CreateMesh(height, mirrorTop, mirrorBottom, mirrorLeft, mirrorRight))));
        form.AddField("email", email);
        form.AddField("filename", "topopt25.obj");
        form.AddField("emailbody", "Please find attached your optimized design exported to OBJ format, ready for 3D printing or visualization.");
        form.AddField("emailsubject", "TopOpt 2.5 model");
        WWW w = new WWW(url, form);
        yield return w;
        done(w.error ?? w.text);
    }

    private static readonly int[][] faces =
    {
        new[] { 0, 0, 0, 0, 1, 1, 0, 1, 1, 1, 1, 0, 1, 1 },
        new[] { 0, 0, 0, 0, 0, 0, 1, 0, 1, 1, 0, 1, 0, 0 },
        new[] { -1, 0, 0, 0, 0, 0, 0, 1, 0, 1, 1, 0, 1, 0 },
        new[] { 1, 0, 1, 0, 0, 1, 1, 0, 1, 1, 1, 1, 0, 1 },
        new[] { 0, -1, 0, 0, 0, 1, 0, 0, 1, 0, 1, 0, 0, 1 },
        new[] { 0, 1, 0, 1, 0, 0, 1, 1, 1, 1, 1, 1, 1, 0 }
    };

    private Mesh CreateMesh(float height, bool mirrorTop, bool mirrorBottom, bool mirrorLeft, bool mirrorRight)
    {
        int w = textureUpdater.textureWidth, h = textureUpdater.textureHeight;
        Color[] pixels = textureUpdater.texture.GetPixels();
        int x0 = mirrorLeft ? -w : 0, x1 = mirrorRight ? 2 * w : w, y0 = mirrorBottom ? -h : 0, y1 = mirrorTop ? 2 * h : h;
        Func<int, int, bool> solid = (x, y) => x >= x0 && x < x1 && y >= y0 && y < y1 && pixels[Fold(x, w) + Fold(y, h) * w].r < 0.5f;
        float depth = height * Mathf.Max(w, h);
        List<Vector3> vertices = new List<Vector3>();
        Dictionary<Vector3, int> indices = new Dictionary<Vector3, int>();
        List<int> triangles = new List<int>();
        for (int x = x0; x < x1; x++)
            for (int y = y0; y < y1; y++)
                foreach (int[] f in faces)
                    if (solid(x, y) && (f[0] == 0 && f[1] == 0 || !solid(x + f[0], y + f[1])))
                        foreach (int c in new[] { 0, 1, 2, 0, 2, 3 })
                        {
                            Vector3 v = new Vector3(x + f[2 + 3 * c], y + f[3 + 3 * c], f[4 + 3 * c] * depth);
                            if (!indices.ContainsKey(v))
                            {
                                indices[v] = vertices.Count;
                                vertices.Add(v);
                            }
                            triangles.Add(indices[v]);
                        }
        Mesh mesh = new Mesh();
        mesh.name = "topopt25";
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        return mesh;
    }

    private static int Fold(int i, int n)
    {
        return i < 0 ? -1 - i : i >= n ? 2 * n - 1 - i : i;
    }
}

// Stand-in for the Unity engine (UnityEngine): renderers, lights and particles (nothing is drawn; they keep their fields), meshes, materials and textures as data.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true, castShadows = true, receiveShadows = true;
        Material shared;
        bool own;

        public Material sharedMaterial { get { return shared; } set { shared = value; own = false; } }

        public Material material
        {
            get
            {
                if (!own && shared != null) shared = new Material(shared);
                own = true;
                return shared;
            }
            set { shared = value; own = true; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? Geometry.WorldBounds(transform, f.sharedMesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public void SetVertexCount(int count) { }
        public void SetPosition(int index, Vector3 position) { }
    }

    public enum LightShadows { None, Soft }

    public class Light : Behaviour
    {
        public LightShadows shadows;
    }

    public class ParticleSystem : Component
    {
        public float startSize = 1f, startLifetime = 5f, startSpeed = 5f;
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { }
        public void Clear() { }
        public void Play() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;
        int[][] sub = { new int[0] };

        public int[] triangles { get { return sub.Length == 1 ? sub[0] : sub.SelectMany(t => t).ToArray(); } set { sub = new[] { value }; } }
        public int vertexCount { get { return vertices.Length; } }

        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh >= sub.Length) System.Array.Resize(ref sub, submesh + 1);
            for (int i = 0; i < sub.Length; i++) sub[i] = sub[i] ?? new int[0];
            sub[submesh] = tris;
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            sub = new[] { new int[0] };
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = vertices[t[i]], f = Vector3.Cross(vertices[t[i + 1]] - a, vertices[t[i + 2]] - a);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void Optimize() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public Material(Shader shader) { }
        public Material(Material source) { name = source.name; props = new Dictionary<string, object>(source.props); }

        public Color color { get { return Get("_Color", Color.white); } set { props["_Color"] = value; } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_Scale", Vector2.one); } set { SetTextureScale("_MainTex", value); } }

        T Get<T>(string name, T otherwise) { return props.ContainsKey(name) ? (T)props[name] : otherwise; }

        public bool HasProperty(string name) { return props.ContainsKey(name); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { props[name + "_Scale"] = value; }
        public void SetFloat(string name, float value) { props[name] = value; }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RFloat = 18 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixel(int x, int y, Color color) { SetPixels(x, y, 1, 1, new[] { color }); }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        public void Apply() { }
    }

    public class Texture3D : Texture
    {
        Color[] pixels;

        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height * depth];
        }

        public void SetPixels(Color[] colors) { System.Array.Copy(colors, pixels, pixels.Length); }
        public void Apply() { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}

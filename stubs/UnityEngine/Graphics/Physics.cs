// Stand-in for the Unity engine (UnityEngine): colliders and ray/sphere casts, tested in world space through each object's Transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public Bounds bounds { get { return Geometry.WorldBounds(transform, LocalBounds()); } }

        internal virtual Bounds LocalBounds() { return new Bounds(); }

        internal virtual List<Vector3> Triangles() { return new List<Vector3>(); }

        internal virtual bool Cast(Vector3 o, Vector3 d, float r, float max, out RaycastHit hit, bool overlaps = false)
        {
            hit = new RaycastHit { distance = max };
            List<Vector3> t = Triangles();
            bool any = false;
            for (int i = 0; i + 2 < t.Count; i += 3) any |= Geometry.Triangle(t[i], t[i + 1], t[i + 2], o, d, r, ref hit, overlaps);
            hit.collider = this;
            return any;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray.origin, ray.direction.normalized, 0f, maxDistance, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;

        internal override Bounds LocalBounds() { return new Bounds(center, size); }

        internal override List<Vector3> Triangles()
        {
            List<Vector3> t = new List<Vector3>();
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = m.MultiplyPoint3x4(center);
            for (int a = 0; a < 3; a++)
                for (int s = -1; s <= 1; s += 2)
                {
                    Vector3[] q = new Vector3[4];
                    for (int k = 0; k < 4; k++)
                    {
                        float[] l = new float[3];
                        l[a] = s;
                        l[(a + 1) % 3] = (k == 1 || k == 2) ? 1 : -1;
                        l[(a + 2) % 3] = k < 2 ? -1 : 1;
                        q[k] = m.MultiplyPoint3x4(center + Vector3.Scale(new Vector3(l[0], l[1], l[2]), size * 0.5f));
                    }
                    bool flip = Vector3.Dot(Vector3.Cross(q[1] - q[0], q[2] - q[0]), q[0] + q[2] - c - c) < 0;
                    int[] o = flip ? new[] { 0, 2, 1, 0, 3, 2 } : new[] { 0, 1, 2, 0, 2, 3 };
                    foreach (int i in o) t.Add(q[i]);
                }
            return t;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * radius * 2f); }

        internal override bool Cast(Vector3 o, Vector3 d, float r, float max, out RaycastHit hit, bool overlaps = false)
        {
            hit = new RaycastHit { distance = max, collider = this };
            Vector3 c = transform.TransformPoint(center);
            float R = WorldRadius();
            if (!Geometry.Sphere(c, R + r, o, d, ref hit, overlaps)) return false;
            hit.point = c + hit.normal * R;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh shared;

        public Mesh sharedMesh
        {
            get
            {
                MeshFilter f = shared == null ? GetComponent<MeshFilter>() : null;
                return f != null ? f.sharedMesh : shared;
            }
            set { shared = value; }
        }

        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }

        internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); }

        internal override List<Vector3> Triangles()
        {
            List<Vector3> t = new List<Vector3>();
            Mesh m = sharedMesh;
            if (m == null) return t;
            Vector3[] v = m.vertices;
            Vector3[] w = new Vector3[v.Length];
            Matrix4x4 l = transform.localToWorldMatrix;
            for (int i = 0; i < v.Length; i++) w[i] = l.MultiplyPoint3x4(v[i]);
            foreach (int i in m.triangles) t.Add(w[i]);
            return t;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        static List<RaycastHit> Cast(Ray ray, float radius, float max, int mask, bool overlaps = false)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d = ray.direction.normalized;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                RaycastHit h;
                if (c.enabled && ((1 << c.gameObject.layer) & mask) != 0 && c.Cast(ray.origin, d, radius, max, out h, overlaps)) hits.Add(h);
            }
            return hits;
        }

        static bool Closest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = new RaycastHit();
            foreach (RaycastHit h in hits) if (hit.collider == null || h.distance < hit.distance) hit = h;
            return hit.collider != null;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Closest(Cast(ray, 0f, maxDistance, layerMask), out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Closest(Cast(ray, radius, maxDistance, layerMask), out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, 0f, maxDistance, layerMask).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, radius, maxDistance, layerMask, true).ToArray();
        }
    }

    static class Geometry
    {
        public static Bounds WorldBounds(Transform t, Bounds b)
        {
            Vector3 min = Vector3.one * float.MaxValue, max = -min;
            Matrix4x4 m = t.localToWorldMatrix;
            for (int i = 0; i < 8; i++)
            {
                Vector3 e = b.size * 0.5f;
                Vector3 p = m.MultiplyPoint3x4(b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        static bool Keep(float t, Vector3 point, Vector3 normal, ref RaycastHit hit)
        {
            if (t < 0f || t > hit.distance) return false;
            hit.distance = t;
            hit.point = point;
            hit.normal = normal;
            return true;
        }

        public static bool Sphere(Vector3 c, float R, Vector3 o, Vector3 d, ref RaycastHit hit, bool overlaps)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - R * R);
            if (R <= 0f || disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (overlaps && Vector3.Dot(m, m) <= R * R) t = 0f;
            return Keep(t, o + d * t, (o + d * t - c).normalized, ref hit);
        }

        static bool Capsule(Vector3 p, Vector3 q, float r, Vector3 o, Vector3 d, ref RaycastHit hit, bool overlaps)
        {
            Vector3 u = (q - p).normalized, m = o - p;
            Vector3 dd = d - u * Vector3.Dot(d, u), mm = m - u * Vector3.Dot(m, u);
            float a = Vector3.Dot(dd, dd), b = Vector3.Dot(mm, dd), disc = b * b - a * (Vector3.Dot(mm, mm) - r * r);
            if (a < 1e-12f || disc < 0f) return false;
            float t = (-b - Mathf.Sqrt(disc)) / a, s = Vector3.Dot(o + d * t - p, u);
            if (overlaps && Vector3.Dot(mm, mm) <= r * r) { t = 0f; s = Vector3.Dot(m, u); }
            if (s < 0f || s > (q - p).magnitude) return false;
            Vector3 on = p + u * s;
            return Keep(t, on, (o + d * t - on) / r, ref hit);
        }

        public static bool Triangle(Vector3 a, Vector3 b, Vector3 c, Vector3 o, Vector3 d, float r, ref RaycastHit hit, bool overlaps)
        {
            bool any = false;
            Vector3 n = Vector3.Cross(b - a, c - a);
            n = n.magnitude > 0f ? n / n.magnitude : n;
            float dn = Vector3.Dot(d, n);
            if (dn < 0f)
            {
                float t = Vector3.Dot(a + n * r - o, n) / dn;
                Vector3 p = o + d * t - n * r;
                if (Vector3.Dot(Vector3.Cross(b - a, p - a), n) >= 0f && Vector3.Dot(Vector3.Cross(c - b, p - b), n) >= 0f && Vector3.Dot(Vector3.Cross(a - c, p - c), n) >= 0f)
                    any |= Keep(t, p, n, ref hit);
            }
            if (r <= 0f) return any;
            any |= Capsule(a, b, r, o, d, ref hit, overlaps) | Capsule(b, c, r, o, d, ref hit, overlaps) | Capsule(c, a, r, o, d, ref hit, overlaps);
            foreach (Vector3 v in new[] { a, b, c })
                if (Sphere(v, r, o, d, ref hit, overlaps)) { hit.point = v; any = true; }
            return any;
        }
    }
}

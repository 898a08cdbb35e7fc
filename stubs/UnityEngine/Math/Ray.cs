// Stand-in for the Unity engine (UnityEngine): Ray and Plane.
namespace UnityEngine
{
    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }

        public Vector3 direction { get { return dir; } }
        public Vector3 GetPoint(float distance) { return origin + dir * distance; }

        public override string ToString() { return string.Format("Origin: {0}, Dir: {1}", origin, dir); }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

        public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a) { }

        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { this = new Plane(inNormal, inPoint); }
        public float GetDistanceToPoint(Vector3 p) { return Vector3.Dot(normal, p) + distance; }
        public bool GetSide(Vector3 p) { return GetDistanceToPoint(p) > 0f; }

        public bool Raycast(Ray ray, out float enter)
        {
            float d = Vector3.Dot(ray.direction, normal);
            float n = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(d, 0f)) { enter = 0f; return false; }
            enter = n / d;
            return enter > 0f;
        }
    }
}

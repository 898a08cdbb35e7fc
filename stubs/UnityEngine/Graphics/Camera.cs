// Stand-in for the Unity engine (UnityEngine): Camera, with real orthographic and perspective projection for the host's screen.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public bool orthographic;
        public int cullingMask = -1;
        Matrix4x4? custom;

        public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera[] allCameras
        {
            get { return System.Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled); }
        }

        public static Camera main
        {
            get
            {
                Camera[] all = allCameras;
                foreach (Camera c in all) if (c.gameObject.tag == "MainCamera") return c;
                return all.Length > 0 ? all[0] : null;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (custom.HasValue) return custom.Value;
                float h = orthographicSize, w = h * aspect;
                return orthographic ? Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { custom = value; }
        }

        public void ResetProjectionMatrix() { custom = null; }

        Matrix4x4 cameraToWorldMatrix { get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 1, -1)); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = cameraToWorldMatrix.inverse.MultiplyPoint3x4(position), n = projectionMatrix.MultiplyPoint(v);
            return new Vector3((n.x + 1f) / 2f * Screen.width, (n.y + 1f) / 2f * Screen.height, -v.z);
        }

        Vector3[] NearFar(Vector3 screen)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float x = screen.x / Screen.width * 2f - 1f, y = screen.y / Screen.height * 2f - 1f;
            return new[] { inv.MultiplyPoint(new Vector3(x, y, -1f)), inv.MultiplyPoint(new Vector3(x, y, 1f)) };
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3[] v = NearFar(position);
            return cameraToWorldMatrix.MultiplyPoint3x4(v[0] + (v[1] - v[0]) * ((-position.z - v[0].z) / (v[1].z - v[0].z)));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3[] v = NearFar(position);
            Matrix4x4 m = cameraToWorldMatrix;
            return new Ray(m.MultiplyPoint3x4(v[0]), m.MultiplyVector(v[1] - v[0]));
        }
    }
}

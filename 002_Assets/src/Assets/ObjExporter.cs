using System.Globalization;
using System.Text;
using UnityEngine;

public static class ObjExporter {

	public static string MeshToString(Mesh mesh) {
		StringBuilder sb = new StringBuilder();
		foreach (Vector3 v in mesh.vertices) {
			sb.Append(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}\n", v.x, v.y, v.z));
		}
		foreach (Vector3 n in mesh.normals) {
			sb.Append(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", n.x, n.y, n.z));
		}
		int[] t = mesh.triangles;
		string face = mesh.normals.Length == mesh.vertices.Length ? "f {0}//{0} {1}//{1} {2}//{2}\n" : "f {0} {1} {2}\n";
		for (int i = 0; i < t.Length; i += 3) {
			sb.Append(string.Format(face, t[i] + 1, t[i + 1] + 1, t[i + 2] + 1));
		}
		return sb.ToString();
	}
}

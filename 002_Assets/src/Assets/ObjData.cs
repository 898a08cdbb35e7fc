using System.Collections.Generic;
using UnityEngine;

public class ObjData {

	public List<Vector3> vertices = new List<Vector3>();
	public List<int> triangles = new List<int>();

	public void CenterAndUniformScale(float size) {
		Bounds bounds = new Bounds(vertices[0], Vector3.zero);
		foreach (Vector3 v in vertices) {
			bounds.Encapsulate(v);
		}
		float scale = size / Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
		for (int i = 0; i < vertices.Count; i++) {
			vertices[i] = (vertices[i] - bounds.center) * scale;
		}
	}

	public Mesh ToUnityMesh(bool recalculateNormals, bool flipFaces) {
		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		int[] t = triangles.ToArray();
		for (int i = 0; flipFaces && i < t.Length; i += 3) {
			t[i + 1] = triangles[i + 2];
			t[i + 2] = triangles[i + 1];
		}
		mesh.triangles = t;
		if (recalculateNormals) {
			mesh.RecalculateNormals();
		}
		mesh.RecalculateBounds();
		return mesh;
	}
}

using UnityEngine;

public static class DebugExt {

	public static void DrawCross(Vector3 position, Color color, float size, float duration) {
		DrawCross(position, Vector3.right * size, Vector3.up * size, color, duration);
		Debug.DrawLine(position - Vector3.forward * size, position + Vector3.forward * size, color, duration);
	}

	public static void DrawPlane(Plane plane, Vector3 position, Color color, float size, float duration) {
		Vector3 u = Vector3.Cross(plane.normal, Mathf.Abs(plane.normal.x) < 0.9f ? Vector3.right : Vector3.up).normalized * size;
		DrawCross(position, u, Vector3.Cross(plane.normal, u), color, duration);
		Debug.DrawRay(position, plane.normal * size, color, duration);
	}

	static void DrawCross(Vector3 position, Vector3 u, Vector3 v, Color color, float duration) {
		Debug.DrawLine(position - u, position + u, color, duration);
		Debug.DrawLine(position - v, position + v, color, duration);
	}
}

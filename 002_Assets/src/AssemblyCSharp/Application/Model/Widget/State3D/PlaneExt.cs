using UnityEngine;

public static class PlaneExt {

	public static void ProjectToPlane(this Plane plane, Vector3 origin, Vector3 tangent, Ray ray, out Vector2 localPoint) {
		float enter;
		localPoint = Vector2.zero;
		if (plane.Raycast(ray, out enter)) {
			Vector3 d = ray.GetPoint(enter) - origin;
			localPoint = new Vector2(Vector3.Dot(d, tangent), Vector3.Dot(d, Vector3.Cross(plane.normal, tangent)));
		}
	}
}

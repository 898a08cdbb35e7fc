using UnityEngine;

public static class RayExt {

	public static bool ClosestPoints(Ray a, Ray b, out Vector3 onA, out Vector3 onB) {
		Vector3 w = a.origin - b.origin;
		float ab = Vector3.Dot(a.direction, b.direction);
		float da = Vector3.Dot(a.direction, w);
		float db = Vector3.Dot(b.direction, w);
		float denominator = 1f - ab * ab;
		onA = a.origin;
		onB = b.origin;
		if (denominator < 1e-6f) {
			return false;
		}
		onA = a.GetPoint((ab * db - da) / denominator);
		onB = b.GetPoint((db - ab * da) / denominator);
		return true;
	}
}

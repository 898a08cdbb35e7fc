using UnityEngine;

public static class CollisionTest {

	public static bool IsPointInCube(BoxCollider box, Transform transform, Vector3 point) {
		Vector3 p = transform.InverseTransformPoint(point) - box.center;
		return Mathf.Abs(p.x) <= box.size.x / 2 && Mathf.Abs(p.y) <= box.size.y / 2 && Mathf.Abs(p.z) <= box.size.z / 2;
	}

	public static bool IsPointInSphere(SphereCollider sphere, Transform transform, Vector3 point) {
		return (transform.InverseTransformPoint(point) - sphere.center).magnitude <= sphere.radius;
	}
}

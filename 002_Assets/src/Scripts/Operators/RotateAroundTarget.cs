using UnityEngine;

public class RotateAroundTarget : MonoBehaviour {

	public Transform targetTransform;
	public SphericalCoordinates cameraPosition = new SphericalCoordinates();
	public float radius = 10f;

	public void SetRotation(Quaternion rotation) {
		transform.rotation = Quaternion.Inverse(rotation);
		transform.position = targetTransform.position - transform.forward * radius;
	}
}

using UnityEngine;

public class SphericalCoordinates {

	public float radius;
	public float polar;
	public float elevation;

	public Vector3 ToCartesian() {
		float a = radius * Mathf.Cos(elevation);
		return new Vector3(a * Mathf.Cos(polar), radius * Mathf.Sin(elevation), a * Mathf.Sin(polar));
	}
}

using UnityEngine;

public class MoveToolAxis : MonoBehaviour {

	public AxisType axis;

	public Transform child;

	static Vector3 Unit(int i) {
		Vector3 v = Vector3.zero;
		v[i % 3] = 1f;
		return v;
	}

	public Vector3 getWorldAxis() {
		return Unit((int)axis);
	}

	public Vector3 getWorldAxisRotated() {
		return transform.parent.rotation * getWorldAxis();
	}

	public Vector3 getWorldTangentAxis() {
		return transform.parent.rotation * Unit((int)axis + 1);
	}
}

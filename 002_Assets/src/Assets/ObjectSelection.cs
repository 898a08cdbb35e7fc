using UnityEngine;

public class ObjectSelection : MonoBehaviour {

	public void UpdateMesh() {
		GetComponent<MeshFilter>().sharedMesh = transform.parent.GetComponent<MeshFilter>().sharedMesh;
	}
}

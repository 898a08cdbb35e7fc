using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum PrimitiveWidgetType {
	Void, Load, Support, PassiveElemVoid, PassiveElemMat
}

public class PrimitiveWidget : MonoBehaviour {

	public static int modelIsUpdating = 0;

	public ObjectSelection objectSelection;

	public PrimitiveWidgetType PrimitiveType { get; set; }

	public Vec3i Fixed = Vec3i.one;

	public Vector3 LoadDirection = Vector3.down;

	public float LoadScale = 1f;

	int primitiveLayer;
	int updating = 0;
	List<Vec3i> enclosedPoints = new List<Vec3i>();
	List<GameObject> widgets = new List<GameObject>();

	void Awake() {
		primitiveLayer = gameObject.layer;
	}

	public void SetMesh(Mesh mesh) {
		GetComponent<MeshFilter>().sharedMesh = mesh;
		DestroyImmediate(collider);
		gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
		gameObject.AddComponent<AdvancedRaycaster>();
		transform.localScale = Vector3.one;
	}

	public void UpdateModel(Action onDone, bool reuseEnclosedPoints) {
		modelIsUpdating++;
		updating++;
		TopOpt3DApplication app = FindObjectOfType<TopOpt3DApplication>();
		Color[] colors = { app.voidColor, app.loadColor, app.supportColor, app.passiveElemVoidColor, app.passiveElemMatColor };
		renderer.material.color = colors[(int)PrimitiveType];
		gameObject.layer = PrimitiveType == PrimitiveWidgetType.Load ? 17 : primitiveLayer;
		foreach (GameObject w in widgets) {
			Destroy(w);
		}
		widgets.Clear();
		if (!reuseEnclosedPoints) {
			enclosedPoints = PrimitiveType == PrimitiveWidgetType.Void ? new List<Vec3i>() : FindEnclosedPoints(app.GetModel().ModelResolution, PrimitiveType >= PrimitiveWidgetType.PassiveElemVoid);
		}
		StartCoroutine(CreateWidgets(app, onDone));
	}

	IEnumerator CreateWidgets(TopOpt3DApplication app, Action onDone) {
		int frame = Time.frameCount;
		while (Time.frameCount <= frame + 1) {
			yield return null;
		}
		for (int i = 0; updating == 1 && i < enclosedPoints.Count; i++) {
			Vec3i p = enclosedPoints[i];
			MonoBehaviour w;
			if (PrimitiveType == PrimitiveWidgetType.Load) {
				w = app.CreateLoadWidget(LoadDirection * LoadScale / enclosedPoints.Count, p, Vec3i.one);
			} else if (PrimitiveType == PrimitiveWidgetType.Support) {
				w = app.CreateSupportWidget(Fixed, p, Vec3i.one);
			} else {
				w = app.CreatePassiveElementWidget(p, PrimitiveType == PrimitiveWidgetType.PassiveElemVoid ? PassiveElementType3D.Void : PassiveElementType3D.Material);
			}
			w.transform.parent = transform;
			widgets.Add(w.gameObject);
		}
		modelIsUpdating--;
		updating--;
		onDone();
	}

	List<Vec3i> FindEnclosedPoints(Vec3i resolution, bool elements) {
		List<Vec3i> points = new List<Vec3i>();
		int nodes = elements ? 0 : 1;
		float offset = elements ? 0.5f : 0f;
		Bounds bounds = collider.bounds;
		for (int x = 0; x < resolution.x + nodes; x++) {
			for (int y = 0; y < resolution.y + nodes; y++) {
				for (int z = 0; z < resolution.z + nodes; z++) {
					Vector3 p = new Vector3(x + offset, y + offset, z + offset);
					if (bounds.Contains(p) && Encloses(p, bounds.max + Vector3.one)) {
						points.Add(new Vec3i(x, y, z));
					}
				}
			}
		}
		return points;
	}

	bool Encloses(Vector3 point, Vector3 outside) {
		BoxCollider box = collider as BoxCollider;
		SphereCollider sphere = collider as SphereCollider;
		if (box != null) {
			return CollisionTest.IsPointInCube(box, transform, point);
		}
		if (sphere != null) {
			return CollisionTest.IsPointInSphere(sphere, transform, point);
		}
		return GetComponent<AdvancedRaycaster>().IsPointInsideMesh(point, outside);
	}

	void OnDestroy() {
		modelIsUpdating -= updating;
	}
}

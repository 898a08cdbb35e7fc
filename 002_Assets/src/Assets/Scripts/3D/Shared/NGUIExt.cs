using UnityEngine;

public static class NGUIExt {

	public static bool IsGUI(Vector3 screenPos, Camera[] cams) {
		RaycastHit hit;
		foreach (Camera cam in cams) {
			if (Physics.Raycast(cam.ScreenPointToRay(screenPos), out hit, float.MaxValue, cam.cullingMask)) {
				return true;
			}
		}
		return false;
	}
}

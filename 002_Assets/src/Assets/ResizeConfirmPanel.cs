using UnityEngine;

public class ResizeConfirmPanel : MonoBehaviour {

	public GameObject panel;
	public bool highres;
	public Vec3i newRes;

	void OnEnable() {
		panel.SetActive(true);
	}

	void OnDisable() {
		if (panel) {
			panel.SetActive(false);
		}
	}

	public void OnOK() {
		FindObjectOfType<TopOpt3DApplication>().configPanel.SetDomain(newRes, highres);
		OnCancel();
	}

	public void OnCancel() {
		FindObjectOfType<TopOpt3DApplication>().SetInputState(typeof(ConfigState3D));
	}
}

using UnityEngine;

public class MessagePanel : MonoBehaviour {

	public UILabel label;
	public float duration = 2f;
	float hideTime;

	public void ShowMessage(string message) {
		label.text = message;
		label.gameObject.SetActive(true);
		hideTime = Time.time + duration;
	}

	void Update() {
		if (Time.time > hideTime) {
			label.gameObject.SetActive(false);
		}
	}
}

using UnityEngine;

public class PassiveElementWidget : MonoBehaviour {

	private PassiveElement3D passiveElement;

	public TopOpt3DModel model;

	public void SetPassiveElement3D(PassiveElement3D passiveElement) {
		if (this.passiveElement != null) {
			model.RemovePassiveElement(this.passiveElement);
		}
		this.passiveElement = passiveElement;
		if (this.passiveElement != null) {
			model.AddPassiveElement(passiveElement);
			transform.position = new Vector3(passiveElement.position.x, passiveElement.position.y, passiveElement.position.z);
		}
	}

	void OnDestroy()
	{
		if (passiveElement != null) {
			model.RemovePassiveElement(passiveElement);
		}
	}
}

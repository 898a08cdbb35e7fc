using System;
using UnityEngine;

public class ScreenSizeListener : MonoBehaviour {

	public static ScreenSizeListener instance;
	public static int width = Screen.width;
	public static int height = Screen.height;

	public event Action<Vec2i> OnScreenSizeChanged = delegate {};

	void Awake() {
		instance = this;
		Update();
	}

	void Update() {
		if (width != Screen.width || height != Screen.height) {
			width = Screen.width;
			height = Screen.height;
			OnScreenSizeChanged(new Vec2i(width, height));
		}
	}
}

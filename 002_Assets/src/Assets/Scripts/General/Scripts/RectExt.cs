using UnityEngine;

public static class RectExt {

	public static Rect SubRect(this Rect rect, float x, float y, float width, float height) {
		return new Rect(rect.x + x * rect.width, rect.y + y * rect.height, width * rect.width, height * rect.height);
	}
}

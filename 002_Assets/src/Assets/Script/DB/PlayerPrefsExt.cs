using UnityEngine;

public static class PlayerPrefsExt {

	public static string GetStringWithDefaultResource(string key, string defaultValue) {
		string value = PlayerPrefs.GetString(key, null);
		if (value != null) {
			return value;
		}
		TextAsset resource = Resources.Load(key) as TextAsset;
		return resource != null ? resource.text : defaultValue;
	}

	public static void SetString(string key, string value) {
		PlayerPrefs.SetString(key, value);
	}
}

using UnityEngine;

public class DeviceInfo {

	public enum DPI { Normal, High }

	public enum MobileScreenSize { Small, Medium, Large }

	public DPI screenDPI = Screen.dpi >= 240 ? DPI.High : DPI.Normal;

	public static DeviceInfo getDeviceInfo() {
		return new DeviceInfo();
	}

	public MobileScreenSize GetMobileScreenSize() {
		float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
		return inches < 4 ? MobileScreenSize.Small : inches < 7 ? MobileScreenSize.Medium : MobileScreenSize.Large;
	}
}

/*
 * Keeps the aim-assist icon horizontally under a world X. UpdateIcon needs the camera, icon and
 * scale that Start caches.
 */
using UnityEngine;

public class AimAssist : MonoBehaviour {
	private RectTransform aimAssistIcon;
	private Vector2 screenScale;
	private Camera mainCamera;

	// Properties
	public float IconHeight {
		get {
			return aimAssistIcon.rect.size.y;
		}
	}

	// Use this for initialization
	public void Start () {
		mainCamera = Camera.main;
		aimAssistIcon = UICanvas.Instance.aimAssistIcon;
		// Canvas units per screen pixel. A 1920 reference on a 960-pixel-wide screen gives 2, so
		// screen x 480 becomes 960.
		screenScale = new Vector2(UICanvas.Instance.referenceResolution.x / Screen.width, UICanvas.Instance.referenceResolution.y / Screen.height);
	}

	public void UpdateIcon (float worldX) {
		Vector3 iconConversion = mainCamera.WorldToScreenPoint(new Vector3(worldX, 0, 0));
		iconConversion.x *= screenScale.x;
		aimAssistIcon.anchoredPosition = new Vector2(iconConversion.x, 0);
	}
}

/*
 * Rescales the object with the camera manager's orthographic size on each zoom event. It
 * subscribes in Awake and unsubscribes on destroy if the manager still exists.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class OnZoomResizer : MonoBehaviour {

	[FormerlySerializedAs("cameraSizeThreshold")]
	[SerializeField]
	protected float cameraSizeMaxThreshold = 500;

	[SerializeField]
	float cameraSizeMinThreshold;

	[SerializeField]
	float minScale = 1;
	Vector3 baseScale;

	Vector3 scaleSizeRatio;

	void Awake() {
		MonoSingleton<CameraManager>.Instance.OnCameraZoom += OnCameraZoom;
		baseScale = transform.localScale;
		// Example: a base scale of 2 with a max threshold of 500 gives a ratio of 0.004, so a
		// camera size of 250 gives scale 1. Below the min threshold minScale is used on every
		// axis, and above the max the base scale is used.
		scaleSizeRatio = baseScale / cameraSizeMaxThreshold;
		OnCameraZoom();
	}

	protected void OnCameraZoom() {
		float cameraSize = MonoSingleton<CameraManager>.Instance.orthographicSize;
		if(cameraSize <= cameraSizeMaxThreshold && cameraSize >= cameraSizeMinThreshold) {
			transform.localScale = cameraSize * scaleSizeRatio;
		} else if(cameraSize < cameraSizeMinThreshold) {
			transform.localScale = minScale * Vector3.one;
		} else {
			if(transform.localScale != baseScale) {
				transform.localScale = baseScale;
			}
		}
	}

	void OnDestroy() {
		if(MonoSingleton<CameraManager>.Instance != null) {
			MonoSingleton<CameraManager>.Instance.OnCameraZoom -= OnCameraZoom;
		}
	}
}

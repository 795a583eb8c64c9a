/*
 * Changes a RectTransform's offsets so that it fits the screen safe area, either by cropping
 * chosen edges or by shifting the whole box. The original offsets are captured once, and every
 * later update starts from them, so repeated calls don't add up. The safe area and the resolution
 * can each be replaced by the override fields.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SafeAreaWindow : MonoBehaviour {
	public bool crop = false;
	public bool translate = false;
	public bool left = false;
	public bool right = false;
	public bool top = false;
	public bool bottom = false;
	public bool useSafeAreaOverride = false;
	public Rect safeAreaOverride;

	public bool useResolutionOverride = false;
	public Vector2 resolutionOverride;

	protected bool initialized = false;

	protected Vector2 baseOffsetMin;
	protected Vector2 baseOffsetMax;

	private RectTransform pRectTransform;
	public RectTransform rectTransform {
		get {
			if(pRectTransform == null) {
				pRectTransform = GetComponent<RectTransform>();
			}
			return pRectTransform;
		}
	}

	public Rect safeArea {
		get {
			return useSafeAreaOverride ? safeAreaOverride : Screen.safeArea;
		}
	}

	public Vector2 ScreenResolution {
		get {
			return useResolutionOverride ? resolutionOverride : new Vector2(Screen.width, Screen.height);
		}
	}

	protected void Start() {
		UpdateSafeArea();
	}

	protected void init() {
		baseOffsetMin = rectTransform.offsetMin;
		baseOffsetMax = rectTransform.offsetMax;
		initialized = true;
	}

	/// <summary>
	/// Screen-pixel distances are divided by the lossy scale to give offsets in the rect's own
	/// units. A zero scale returns before init, so the base offsets are taken on the first call
	/// with a nonzero scale.
	/// </summary>
	public void UpdateSafeArea() {
		if(rectTransform.lossyScale.x == 0 || rectTransform.lossyScale.y == 0) {
			// avoid division by zero
			return;
		}
		if(!initialized) {
			init();
		}

		float finalOffsetMinX = baseOffsetMin.x;
		float finalOffsetMaxX = baseOffsetMax.x;
		float finalOffsetMinY = baseOffsetMin.y;
		float finalOffsetMaxY = baseOffsetMax.y;

		// crop takes precedence over translate. With neither set, the base offsets are restored.
		if(crop) {
			if(left) {
				// Example: a safe area from x 44 to 768 on an 812-pixel-wide screen with lossy
				// scale 2 gives offsetMin.x 22 and offsetMax.x -22.
				finalOffsetMinX = safeArea.xMin / rectTransform.lossyScale.x;
			}
			if(right) {
				finalOffsetMaxX = (safeArea.xMax - ScreenResolution.x) / rectTransform.lossyScale.x;
			}
			if(top) {
				finalOffsetMaxY = (safeArea.yMax - ScreenResolution.y) / rectTransform.lossyScale.y;
			}
			if(bottom) {
				finalOffsetMinY = safeArea.yMin / rectTransform.lossyScale.y;
			}
		} else if(translate) {
			// With both edges of an axis set, translate acts like crop on that axis. With one edge
			// set, both offsets shift by the same inset, so the box keeps its size.
			if(left && right) {
				finalOffsetMinX = safeArea.xMin / rectTransform.lossyScale.x;
				finalOffsetMaxX = (safeArea.xMax - ScreenResolution.x) / rectTransform.lossyScale.x;
			} else if(left) {
				finalOffsetMinX = (safeArea.xMin / rectTransform.lossyScale.x) + baseOffsetMin.x;
				finalOffsetMaxX = (safeArea.xMin / rectTransform.lossyScale.x) + baseOffsetMax.x;
			} else if(right) {
				finalOffsetMaxX = ((safeArea.xMax - ScreenResolution.x) / rectTransform.lossyScale.x) + baseOffsetMax.x;
				finalOffsetMinX = ((safeArea.xMax - ScreenResolution.x) / rectTransform.lossyScale.x) + baseOffsetMin.x;
			}

			if(top && bottom) {
				finalOffsetMaxY = (safeArea.yMax - ScreenResolution.y) / rectTransform.lossyScale.y;
				finalOffsetMinY = safeArea.yMin / rectTransform.lossyScale.y;
			} else if(bottom) {
				finalOffsetMinY = (safeArea.yMin / rectTransform.lossyScale.y) + baseOffsetMin.y;
				finalOffsetMaxY = (safeArea.yMin / rectTransform.lossyScale.y) + baseOffsetMax.y;
			} else if(top) {
				finalOffsetMaxY = ((safeArea.yMax - ScreenResolution.y) / rectTransform.lossyScale.y) + baseOffsetMax.y;
				finalOffsetMinY = ((safeArea.yMax - ScreenResolution.y) / rectTransform.lossyScale.y) + baseOffsetMin.y;
			}
		}

		rectTransform.offsetMin = new Vector2(finalOffsetMinX, finalOffsetMinY);
		rectTransform.offsetMax = new Vector2(finalOffsetMaxX, finalOffsetMaxY);
	}
}

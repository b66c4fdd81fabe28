/*
 * Drives one orthographic camera: it switches two post-process behaviours on or off according to
 * stored preferences, adds or removes named layers in the culling mask, and runs a timed zoom onto
 * a point followed by a return to the origin. Awake must run before the culling and zoom methods.
 * It fetches the Camera and records the orthographic size that every zoom returns to.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class CameraControls : MonoBehaviour
{
	private Camera targetCamera;

	/// <summary>
	/// Only a fallback. Awake overwrites it with the camera's own orthographic size.
	/// </summary>
	private float defaultSize 						= 8.5f;

	// Post-Process
	public MonoBehaviour fastBloom;
	public MonoBehaviour vignetting;

	//--------------------------------------------------------------
	// Awake
	private void Awake()
	{
		ToggleEffects(true);

		targetCamera											= GetComponent<Camera>();
		defaultSize												= targetCamera.orthographicSize;
	}

	//--------------------------------------------------------------
	// Effect Toggling
	public void SetBloomOn(bool bloomOn)
	{
		fastBloom.enabled										= bloomOn;
	}

	public void SetVignetteOn(bool vignetteOn)
	{
		vignetting.enabled										= vignetteOn;
	}

	public void ToggleEffects(bool on)
	{
		// Each effect is enabled only when on is true and its preference reads true.
		// ToggleEffects(false) therefore forces both off, and ToggleEffects(true) restores the
		// player's stored choices.
		SetBloomOn(on && PreferencesManager.GetBool(PreferencesManager.bloom));
		SetVignetteOn(on && PreferencesManager.GetBool(PreferencesManager.vignette));
	}

	//--------------------------------------------------------------
	// Culling Mask
	public void ShowCullingLayer(string layerName)
	{
		// Sets the layer's bit with OR. An unknown name makes NameToLayer return -1, and C# masks
		// the shift count, so 1 << -1 sets bit 31.
		targetCamera.cullingMask								|= 1 << LayerMask.NameToLayer(layerName);
	}

	public void HideCullingLayer(string layerName)
	{
		// Clears only that layer's bit and leaves the rest of the mask as it was.
		targetCamera.cullingMask								&= ~(1 << LayerMask.NameToLayer(layerName));
	}

	//--------------------------------------------------------------
	// Zoom To Point
	public void ZoomToPoint(Vector3 point, float zoomFactor = 1.5f, float holdTime = 1.0f, float zoomTime = 0.25f)
	{
		StartCoroutine(ZoomToPointCoroutine(point, zoomFactor, holdTime, zoomTime));
	}

	/// <summary>
	/// Zooms to defaultSize / zoomFactor, which is about 5.67 for 8.5 / 1.5, while sliding to the
	/// point's x and y. It then waits and tweens back to defaultSize at x = y = 0. Camera z is kept
	/// throughout. The hold counts from the start of the zoom-in, so a holdTime shorter than
	/// zoomTime starts the return before the zoom-in finishes.
	/// </summary>
	private IEnumerator ZoomToPointCoroutine(Vector3 point, float zoomFactor = 1.5f, float holdTime = 1.0f, float zoomTime = 0.25f)
	{
		DOTween.To(() => targetCamera.orthographicSize, x => targetCamera.orthographicSize = x, defaultSize / zoomFactor, zoomTime).SetEase(Ease.OutSine);
		targetCamera.transform.DOMove(new Vector3(point.x, point.y, targetCamera.transform.position.z), zoomTime).SetEase(Ease.OutSine);
	
		yield return new WaitForSeconds(holdTime);

		DOTween.To(() => targetCamera.orthographicSize, x => targetCamera.orthographicSize = x, defaultSize, zoomTime).SetEase(Ease.InSine);
		targetCamera.transform.DOMove(new Vector3(0.0f, 0.0f, targetCamera.transform.position.z), zoomTime).SetEase(Ease.InSine);
	}
}

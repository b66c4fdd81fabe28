/*
 * Waits one second, then gives the main camera a white background and turns off its bloom and
 * vignette.
 */
using UnityEngine;

public class PropTestController : MonoBehaviour {
	
	private CameraControls cameraControls;
	
	private void Start () {
		Invoke("Initialize", 1.0f);
	}
	
	private void Initialize () {
		Camera.main.backgroundColor = Color.white;
		cameraControls = Camera.main.GetComponent<CameraControls>();
		cameraControls.SetBloomOn(false);
		cameraControls.SetVignetteOn(false);
	}
}

/*
 * Shows a splash screen that fades in on enable and, when timeToNextScene is positive, fades out
 * after that delay, or after half a second in the editor when skipIfEditor is set. A skippable
 * screen leaves at once on Start, Submit, Cancel or Escape. The next scene loads one second after
 * the fade, and only if it can be loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreenController : MonoBehaviour {
	public float timeToNextScene = 0;
	public string nextScene = string.Empty;
	public bool skippable = true;
	public bool skipIfEditor = true;
	public bool inputEnabled = true;

	private void OnEnable () {
		UIManager.ScreenFadeIn();
	}
	
	public virtual void Start () {
		if (timeToNextScene > 0) {
			Invoke("Exit", (Application.isEditor && skipIfEditor) ? 0.5f : timeToNextScene);
		}
	}
	
	protected void Exit () {
		UIManager.ScreenFadeOut(NextScene);
	}

	private void NextScene () {
		if (Application.CanStreamedLevelBeLoaded(nextScene)) {
			Invoke("LoadNextScene", 1.0f);
		}
	}
	
	private void LoadNextScene () {
		SceneManager.LoadScene(nextScene);
	}
	
	private void Update () {
		if (skippable && inputEnabled) {
			if (ControllerManager.shared.WasPressedByAnyone(Options.Input.Start) || ControllerManager.shared.WasPressedByAnyone(Options.Input.Submit) || ControllerManager.shared.WasPressedByAnyone(Options.Input.Cancel) || ControllerManager.shared.WasPressedByAnyone(Options.Input.Escape)) {
				// Clearing the flag stops a second press from starting another fade, and the
				// pending timed exit is cancelled too.
				inputEnabled = false;
				CancelInvoke("Exit");
				UIManager.ScreenFadeOut(NextScene);
			}
		}
	}
}

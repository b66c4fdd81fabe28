using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using DG.Tweening;
using QUAMEBEX;

public class MenuController : MonoBehaviour {

  [Header("Scene variables")]
  public AudioClip musicClip;
  string nextScene;
  public bool allDevicesControl = true;
  public bool playMusicOnStart = true;
  public bool transitionsIn = true;
  float musicClipVolume = 1;
  
  /// <summary>
  /// Handle initial awake state.
  /// </summary>
  public virtual void Awake () {
  }
  
  /// <summary>
  /// This callback is reached every time a scene loads.
  /// </summary>
	void OnEnable () {
    // A player who has not completed the tutorial is sent to training first. Training scenes are
    // exempt, which avoids a reload loop.
    if (!PreferencesManager.GetBool(PreferencesManager.tutorialComplete)) {
      if (!SceneManager.GetActiveScene().name.Contains("Training") && Constants.FEATURES[Features.TRAINING] && Constants.FEATURES[Features.FORCETRAINING]) {
        SceneManager.LoadScene("TrainingScene");
        // Skips the transition, music and loaded event for the scene that is being replaced.
        return;
      }
    }
    if (transitionsIn) UIManager.ScreenTransitionIn();
    // transition out is handed via button's OnClick property.
    if (playMusicOnStart) PlayMusic();
    EventManager.shared.TriggerEvent(Notifications.MenuSceneLoadedEvent, new Hashtable() {{"scene", SceneManager.GetActiveScene().name}});
  }
  
  /// <summary>
  /// Starts the music associated with this scene.
  /// </summary>
  protected virtual void PlayMusic () {
    if (musicClip != null) {
      MusicManager.shared.Play(musicClip, musicClipVolume);
    }
  }
    
  /// <summary>
  /// Screen transitions out, navigating to a new scene.
  /// </summary>
  /// <param name="newNextScene">New scene.</param>
  protected virtual void SetNextScene (string newNextScene, bool immediately = false) {
    // Stored so that NextScene, which runs as the transition-out callback, knows where to go.
    nextScene = newNextScene;
    if (immediately) {
      NextScene();
    } else {      
      UIManager.ScreenTransitionOut(NextScene);
    }
  }
  
  /// <summary>
  /// Loads new scene.
  /// </summary>
  void NextScene () {
    // Listeners are notified before the load so they can act while this scene is still active.
    EventManager.shared.TriggerEvent(Notifications.MenuSceneWillChangeEvent, new Hashtable() {{"scene", nextScene}});
    // "Exit" quits the application instead of naming a scene to load.
    if (nextScene == "Exit") {
      Tools.Quit();
    } else {
      SceneManager.LoadScene(nextScene);
    }
  }
  
}

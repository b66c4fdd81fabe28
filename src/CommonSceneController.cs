/*
 * Keeps the shared scene containers and drives map loading. LoadMapCoroutine announces the load
 * and optionally adds a scene. It then finds or rebuilds the containers, spawns the post-load
 * objects under the map container and reports ready to the network manager. Finally it plays the
 * load sound and broadcasts MapLoadedEvent with the map container and its MapInformation.
 * Controller auto-assignment follows this component's enabled state.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

public class CommonSceneController : MonoBehaviour {
  public static CommonSceneController shared;

  public AudioEvent mapLoadAudio;
  public int tileLoadingSpeed = 5;
  public GameObject[] postMapLoadedObjects;

  [HideInInspector]
  public GameObject playersContainer, effectsContainer, mapContainer;
  [HideInInspector]
  public MapInformation mapInformation;


  // System

  private void Awake() {
    if (shared == null) {
      shared = this;
      SetupContainers();
    } else if (shared != this) {
      Destroy(gameObject);
    }
  }

  void Start () {
    EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent);
  }

  void OnEnable() {
    EnableJoystickAutoAssignment(true);
  }

  void OnDisable() {
    EnableJoystickAutoAssignment(false);
  }

  private void EnableJoystickAutoAssignment(bool enable) {
    for (int i = 0; i < GameState.shared.players.Count; i++) {
      SIGPlayer player = GameState.shared.players[i];
      Rewired.Player rewiredPlayer = ControllerManager.shared.PlayerForIndex(player.playerIndex);
      // Players are excluded unless enabling and local. Enabling keeps local players in
      // auto-assignment and excludes the others, while disabling excludes everyone.
      rewiredPlayer.controllers.excludeFromControllerAutoAssignment = !enable || player.type != QUAMEBEX.SIGPlayerType.Local;
    }
  }

  // MARK: EventManager Callback

  public void PlayerKilledEvent(Hashtable data) {

  }


  // MARK: Map / Scene Loading

  /// Pass an empty string for scene to not load
  public void LoadMap(string scene = "") {
    StartCoroutine(LoadMapCoroutine(scene));
  }

  IEnumerator LoadMapCoroutine(string scene = "") {
    EventManager.shared.TriggerEvent(Notifications.MapWillLoadEvent);
    // Waiting to the end of the frame lets listeners react to MapWillLoadEvent before loading
    // begins.
    yield return new WaitForEndOfFrame();

    if (scene != string.Empty) {
      GameState.shared.ResetPlayerControllers();

      // set thread priority for scene load
      Application.backgroundLoadingPriority = ThreadPriority.Low;
      // The scene is added alongside the current one rather than replacing it, so this controller
      // stays loaded.
      AsyncOperation async = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
      yield return async;
    }

    // Setup containers
    SetupContainers();
    // Containers are looked up again after the load because the new scene may supply its own Map
    // Container. One frame then passes before spawning.
    yield return null;

    // Instantiate all your post map loaded objects
    for (int i = 0; i < postMapLoadedObjects.Length; i += 1) {
      GameObject postMapLoadedObject = Instantiate(postMapLoadedObjects[i]);
      // Without a map container, the spawned objects stay at the scene root.
      if (mapContainer != null) {
        postMapLoadedObject.transform.parent = mapContainer.transform;
      }
    }

    // Let the server know we're done
    NetManager.shared.Ready();

    // Play audio
    AudioManager.Play(mapLoadAudio);

    /*
     * Send Event Notification
     */


    EventManager.shared.TriggerEvent(Notifications.MapLoadedEvent, new Hashtable() {
      { "mapContainer", mapContainer },
      { "mapInfo", mapInformation != null ? mapInformation.mapInfo : null },
      { "mapInformation", mapInformation }
    });
  }

  // MARK: Helpers

  public void SetupContainers() {
    playersContainer = GameObject.Find("Players Container");
    if (playersContainer == null) {
      // Missing players and effects containers are created under this object, but a missing map
      // container is never created.
      playersContainer = new GameObject("Players Container");
      playersContainer.transform.parent = transform;
    }
    effectsContainer = GameObject.Find("Effects Container");
    if (effectsContainer == null) {
      effectsContainer = new GameObject("Effects Container");
      effectsContainer.transform.parent = transform;
    }

    // This will not exist on all scenes in all cases
    mapContainer = GameObject.Find("Map Container");
    // Reset so that a scene without a Map Container reports no MapInformation, and MapLoadedEvent
    // then sends null for both map entries.
    mapInformation = null;
    if (mapContainer != null) {
      mapInformation = mapContainer.GetComponent<MapInformation>();
    }
  }

  public void ShowIndicatorsForPlayers(bool showIndicators) {
    for (int i = 0; i < GameState.shared.players.Count; i += 1) {
      GameState.shared.players[i].playerController.ShowIndicator(showIndicators);
    }
  }
}

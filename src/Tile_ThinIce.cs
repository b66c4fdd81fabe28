/*
 * Ice with one sprite per damage stage. SetStage shows that stage's sprite with a crack effect,
 * and past the last stage it plays a destroy effect and deactivates the tile. Initialize runs on
 * Awake and on each map reset, reactivating the tile at stage 0, which also plays the crack
 * effect.
 */
using UnityEngine;
using System.Collections;

public class Tile_ThinIce : Tile {

  public AudioEvent crackAudio;
  public AudioEvent destroyAudio;
  public Sprite[] stages;
  int stageIndex = 0;

  public override void Awake () {
    base.Awake();

    // Listen for the reset notifications
    EventManager.shared.StartListening(this, Notifications.MapResetEvent, Initialize);
    Initialize();
  }

  void Initialize (Hashtable data = null) {
    gameObject.SetActive(true);
    SetStage(0);
  }

  void SetStage (int newStage) {
    stageIndex = newStage;
    if (newStage > stages.Length - 1) {
      effectSpawner.Spawn("destroy");
      AudioManager.Play(destroyAudio);
      gameObject.SetActive(false);
    }else {
      spriteRenderer.sprite = stages[stageIndex];
      effectSpawner.Spawn("crack");
      AudioManager.Play(crackAudio);
    }
  }
}

/*
 * A goal tile. Any collider with a PlayerController parent that stays in its trigger gets
 * Freeze(false), spawns a reach effect in the player's color and broadcasts TargetReachedEvent
 * with the player, the tile and its position.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

public class Tile_Target : Tile {

  [Header("Target Settings")]
  public bool destroyWhenReached = false;
  public bool deactivateWhenReached = false;

  public override void Awake () {
    base.Awake();
  }

  void OnTriggerStay2D (Collider2D other) {

    PlayerController player = other.GetComponentInParent<PlayerController>();
    if (player == null) { return; }

    player.Freeze(false);

    effectSpawner.Spawn("reached", DataManager.ColorForPlayerIndex(player.playerIndex), transform.position);
    EventManager.shared.TriggerEvent(Notifications.TargetReachedEvent, new Hashtable(){
      { "playerController", player },
      { "target", this },
      { "location", transform.position }
    });

    // This runs on every physics step while the player stays, so without either flag the event
    // repeats.
    if (destroyWhenReached) {
      Destroy(gameObject);
    }

    if (deactivateWhenReached) {
      GetComponent<Collider2D>().enabled = false;
    }

  }
}

using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

// Base of the map's tiles. Announces itself to MapInformation (TileCreatedEvent/TileDestroyedEvent)
// and turns a player bumping into it into TileBumpedEvent.
public class Tile : NetworkBehaviour {

  [Header("Tile Settings")]
  public bool keepClear = false;   // bots and spawns keep this square free

  protected EffectSpawner effectSpawner;
  protected SpriteRenderer spriteRenderer;

  public virtual void Awake () {
    effectSpawner = GetComponent<EffectSpawner>();
    spriteRenderer = GetComponentInChildren<SpriteRenderer>();

    EventManager.shared.StartListening(this, Notifications.PlayerBumpedEvent, PlayerBumpedEvent);
  }

  public virtual void Start () {
    EventManager.shared.TriggerEvent(Notifications.TileCreatedEvent, new Hashtable() { { "tile", this } });
  }

  public virtual void OnEnable () {
  }

  public virtual void OnDisable () {
  }

  void OnDestroy () {
    if (EventManager.shared != null) {
      EventManager.shared.TriggerEvent(Notifications.TileDestroyedEvent, new Hashtable() { { "tile", this } });
    }
  }

  // a player stepped near this tile (a ghost's fake step too)
  public virtual void Interact (bool isGhost = false) {
    if (effectSpawner != null) {
      effectSpawner.Spawn("interact", transform.position);
    }
  }

  // a player landed on this tile
  public virtual void UpdatePlayerSurface (PlayerController playerController) {
    if (effectSpawner != null) {
      effectSpawner.Spawn("step", playerController.transform.position);
    }
  }

  void PlayerBumpedEvent (Hashtable data) {
    GameObject bumper = (GameObject)data["bumper"];
    if (bumper == null || bumper.GetComponentInParent<Tile>() != this) {
      return;
    }

    EventManager.shared.TriggerEvent(Notifications.TileBumpedEvent, new Hashtable() {
      { "tile", this },
      { "playerController", data["playerController"] }
    });
  }
}

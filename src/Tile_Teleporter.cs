using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using QUAMEBEX;

public class Tile_Teleporter : Tile {

  [HideInInspector]
  public static List<Tile_Teleporter> teleporters = new List<Tile_Teleporter>(); // All teleporters in the level


  [Header("Teleporter Settings")]
  public int teleporterGroup;
  List<Tile_Teleporter> siblings;
  ParticleSystem particles;
  ParticleSystem.EmissionModule emitter;
  public float teleportationTime = 0.5f; // How long it takes to teleport someone
  public PlayerIndex playerSpecific = PlayerIndex.None;
  public bool teleportsProjectiles = true;
  public float velocityMultiplier = 1f;
  public bool teleporterActive = true;

  [HideInInspector]
  public List<GameObject> temporaryIgnoreGroup = new List<GameObject>();

  #region MonoBehaviour
  public override void Awake () {
    base.Awake();


    // Cache some values
    particles = GetComponentInChildren<ParticleSystem>();
    emitter = particles.emission;

    EventManager.shared.StartListening(this, Notifications.MapResetEvent, ClearIgnoreGroup);
    EventManager.shared.StartListening(this, Notifications.PlayerTeleportedEvent, PlayerTeleportedEvent);
    EventManager.shared.StartListening(this, Notifications.PlayerJumpedEvent, PlayerJumpedEvent);

    siblings = new List<Tile_Teleporter>();

    SetTeleporterActive(teleporterActive);
  }


  public override void Start () {
    base.Start();

    // Every teleporter's Start replaces the whole list. FindObjectsOfType returns only active
    // objects.
    teleporters = new List<Tile_Teleporter>(FindObjectsOfType<Tile_Teleporter>());
  }


  public override void OnEnable () {
    base.OnEnable();
    
    Tools.EnabledEvent(this, true);
  }


  public override void OnDisable () {

    base.OnDisable();

    Tools.DisabledEvent(this, true);
  }


  void OnDestroy () {
    teleporters.Remove(this);
  }
  #endregion

  public override void Interact (bool isGhost = false) {
    effectSpawner.Spawn("teleport", transform.position);
    effectSpawner.Spawn("interact", transform.position); // sfx
  }


  void ClearIgnoreGroup (Hashtable data) {
    temporaryIgnoreGroup.Clear();
  }

  #region Events
  void PlayerTeleportedEvent (Hashtable data) {
    PlayerController player = (PlayerController)data["playerController"];
    // After any teleport, a player more than 0.75 units from this tile leaves its ignore list.
    if (temporaryIgnoreGroup.Contains(player.bodyCollider.gameObject) && Vector3.Distance(transform.position, player.transform.position) > 0.75f) {
      temporaryIgnoreGroup.Remove(player.bodyCollider.gameObject);
    }
  }

  void PlayerJumpedEvent (Hashtable data) {
    PlayerController player = (PlayerController)data["playerController"];
    // A jump within 0.5 units of this tile removes the player from its ignore list.
    if (temporaryIgnoreGroup.Contains(player.bodyCollider.gameObject) && Vector3.Distance(transform.position, player.transform.position) < 0.5f) {
      temporaryIgnoreGroup.Remove(player.bodyCollider.gameObject);
    }
  }
  #endregion

  public void SetTeleporterActive (bool isActive) {
    teleporterActive = isActive;
    // The particle emitter shows whether the teleporter is active.
    emitter.enabled = isActive;
  }

  public void SetPlayerIndex (PlayerIndex newPlayerIndex) {
    playerSpecific = newPlayerIndex;
    GetComponent<SpriteRenderer>().material.SetColor("_MaskColor", DataManager.ColorForPlayerIndex(playerSpecific));

    ParticleSystem.MainModule mainModule = particles.main;
    mainModule.startColor = DataManager.ColorForPlayerIndex(playerSpecific);
  }

  /// <summary>
  /// Siblings are the other active teleporters with the same group and the same playerSpecific. The
  /// cached list is reused, but ToArray still allocates.
  /// </summary>
  Tile_Teleporter[] Siblings () {
    siblings.Clear();

    for (int i = 0; i < teleporters.Count; i++) {

      // Different teleporters
      if (teleporters[i] != this && teleporters[i].teleporterGroup == teleporterGroup && teleporters[i].playerSpecific == playerSpecific && teleporters[i].teleporterActive == true) {
        siblings.Add(teleporters[i]);
      }
    }

    return siblings.ToArray();
  }


  // When a player or projectile finds a teleporter
  void OnTriggerEnter2D (Collider2D other) {
    if (!teleporterActive) { return; }
    // With no sibling there is no destination.
    if (Siblings().Length <= 0) { return; }
    // The check is on the exact type, so only CircleCollider2D counts. OnTriggerExit2D uses the
    // same rule, so entries and removals match.
    if (other.GetType() != typeof(CircleCollider2D)) { return; }
    if (!other.gameObject.CompareTag(Constants.Tag_Projectile) && !other.gameObject.CompareTag(Constants.Tag_Player)) { return; }

    // If teleporting a projectile, make sure it's allowed to be teleported
    if (other.gameObject.CompareTag(Constants.Tag_Projectile)) {
      if (!teleportsProjectiles) { return; }

      // For player-specific teleporters, only teleport projectiles if they were fired by that player
      if (playerSpecific != PlayerIndex.None) {
        Projectile proj = other.gameObject.GetComponentInChildren<Projectile>();
        if (proj.owner.playerIndex != playerSpecific) { return; }
      }
    }

    PlayerController player = other.GetComponentInParent<PlayerController>();
    // For player-specific teleporters, only teleport players if it's that player
    if (other.gameObject.CompareTag(Constants.Tag_Player) && playerSpecific != PlayerIndex.None && playerSpecific != player.playerIndex) { return; }


    // Make sure it's not in the blacklist
    if (temporaryIgnoreGroup.Contains(other.gameObject)) {
      // An ignored object gets only the effect.
      effectSpawner.Spawn("teleport", transform.position);
      return;
    }

    // If it's a player, put them into the temporary ignore group and teleport
    if (other.gameObject.CompareTag(Constants.Tag_Player)) {
      Tile_Teleporter target = RandomTarget();
      // The arriving object is added to the target's ignore list before it moves, so landing in
      // the target's trigger does not bounce it back.
      target.temporaryIgnoreGroup.Add(other.gameObject);

      // Move the player to the middle to prevent clipping
      player.transform.position = transform.position;

      // Teleport the player
      player.Teleport(target.transform.position, teleportationTime, false, false, false);
      effectSpawner.Spawn("teleport", transform.position);
    }else if (other.gameObject.CompareTag(Constants.Tag_Projectile)) {
      // If it's a projectile, teleport it
      Projectile proj = other.gameObject.GetComponentInParent<Projectile>();

      // Get a new target and add this projectile to the ignore
      Tile_Teleporter target = RandomTarget();
      target.temporaryIgnoreGroup.Add(proj.gameObject);

      // Teleport the projectile
      proj.Teleport(target.transform.position, teleportationTime, 1f);
      effectSpawner.Spawn("teleport", transform.position);
    }

  }


  Tile_Teleporter RandomTarget () {
    Tile_Teleporter[] siblings = Siblings();

    // Pick a random choice among the possibilities to send them somewhere
    return siblings[Random.Range(0, siblings.Length)];
  }


  void OnTriggerExit2D (Collider2D other) {
    // Only circle colliders count
    if (other.GetType() != typeof(CircleCollider2D)) { return; }
    
    // If it's a projectile or player, remove it from the temporary ignore group
    if (other.gameObject.CompareTag(Constants.Tag_Projectile) || other.gameObject.CompareTag(Constants.Tag_Player)) {
      temporaryIgnoreGroup.Remove(other.gameObject);
    }
  }
}

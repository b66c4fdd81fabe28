/*
 * Capture zones grouped by zoneGroup, where every tile in a group writes into one shared
 * per-player occupancy table. RefreshZoneGroup marks living players and ghosts within 0.5 units as
 * present. In LateUpdate one master tile per group awards points while a round is active, but only
 * if exactly one player is present, then clears the table. Update recolors each tile for the
 * group's controlling player. The static tables are recreated in each Awake and filled in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QUAMEBEX;

public class Tile_Zone : Tile {

  [Header("Zone Settings")]
  public int zoneGroup = 0;
  static Dictionary<int, Tile_Zone> zoneMasters;
  static Dictionary<int, Dictionary<int, bool>> playersInZoneGroups;
  Collider2D[] colliders;
  int[] playerLayers;
  Color zoneColor;
  PlayerController controllingPlayer = null;
  PlayerController tempPlayerController;


  #region MonoBehaviour
  public override void Awake () {
    base.Awake();

    // Both tables are static and replaced here, so every zone tile shares them.
    playersInZoneGroups = new Dictionary<int, Dictionary<int, bool>>();
    zoneMasters = new Dictionary<int, Tile_Zone>();
    playerLayers = new int[] { LayerMask.NameToLayer("Players"), LayerMask.NameToLayer("StunnedPlayers") };

    EventManager.shared.StartListening(this, Notifications.MapResetEvent, ZoneMapResetEvent);
  }


  public override void Start () {
    base.Start();

    // Setup a new zone group
    if (!playersInZoneGroups.ContainsKey(zoneGroup)) {
      playersInZoneGroups.Add(zoneGroup, new Dictionary<int, bool>());
      // This fills in false for every player index so later lookups by index always find a key.
      ClearPlayersInZoneGroups();
    }

    // Set a master if one does not exist
    if (!zoneMasters.ContainsKey(zoneGroup)) {
      // The first zone in a group to run Start becomes its master and does that group's scoring.
      zoneMasters.Add(zoneGroup, this);
    }
  }


  public override void OnEnable () {
    base.OnEnable();
    
    Tools.EnabledEvent(this, true);
  }


  public override void OnDisable () {

    base.OnDisable();

    Tools.DisabledEvent(this, true);
  }
  #endregion


  #region Methods

  void ClearPlayersInZoneGroups () {
    for (PlayerIndex i = PlayerIndex.Player1; i < PlayerIndex.Count; i++) {
      playersInZoneGroups[zoneGroup][(int)i] = false;
    }
  }


  public void ZoneMapResetEvent (Hashtable data) {
    RefreshZoneGroup();
  }


  void Update () {
    UpdateZoneColors();
  }


  // Update manually controls object execution order
  void LateUpdate () {
    // Check to see if someone scored
    if (zoneMasters[zoneGroup].Equals(this)) {
      CheckForScoring();
      ClearPlayersInZoneGroups();
    }
    
    // Refresh the zone controller
    RefreshZoneGroup();
  }


  void CheckForScoring () {
    // Score points for a player in a zone
    if (MatchSceneController.shared != null && MatchSceneController.shared.matchState == MatchState.RoundActive) {
      // Choose a player
      UpdateControllingPlayer();

      // Score some points if someone's got control
      if (controllingPlayer != null) {
        // It passes the frame's duration, so the award grows with the time the zone is held.
        controllingPlayer.Scored(Time.deltaTime);
      }
    }


  }


  void UpdateControllingPlayer () {
    // Look for players
    controllingPlayer = null;
    for (PlayerIndex i = PlayerIndex.Player1; i < PlayerIndex.Count; i++) {
      // A second occupied index cancels control. With players 1 and 2 both present,
      // controllingPlayer ends null and nobody scores.
      if (playersInZoneGroups[zoneGroup][(int)i] == true) {
        if (controllingPlayer == null) {
          controllingPlayer = GameState.shared.PlayerControllerForIndex(i);
        }else {
          controllingPlayer = null;
          break;
        }
      }
    }
  }


  void RefreshZoneGroup () {
    // Look for players
    for (int i = 0; i < GameState.shared.players.Count; i++) {
      tempPlayerController = GameState.shared.players[i].playerController;
      // Only living players on the Players or StunnedPlayers layers count.
      if (tempPlayerController != null && System.Array.IndexOf(playerLayers, tempPlayerController.bodyCollider.gameObject.layer) != -1 && !tempPlayerController.mortality.dead) {
        // Being within 0.5 units of this tile marks the player for the whole group. Marks are set
        // here but only cleared by the master.
        if (Vector3.Distance(tempPlayerController.transform.position, transform.position) <= 0.5f) {
          playersInZoneGroups[zoneGroup][(int)tempPlayerController.playerIndex] = true;
        }
      }
    }


    // Ghosts
    List<GhostPlayer> ghosts = DataManager.shared.ObjectsOfType<GhostPlayer>();
    for (int i = 0; i < ghosts.Count; i++) {
      if (Vector3.Distance(ghosts[i].transform.position, transform.position) <= 0.5f) {
        // A ghost marks its owner's index, so it can hold or contest the zone for that player.
        playersInZoneGroups[zoneGroup][(int)ghosts[i].owner.playerIndex] = true;
      }
    }
  }


  void UpdateZoneColors () {
    if (playersInZoneGroups[zoneGroup] == null) { return; }

    // Set the color of the ground
    zoneColor = Color.white;

    // Look for players
    UpdateControllingPlayer();

    if (controllingPlayer != null) {
      zoneColor = DataManager.ColorForPlayerIndex(controllingPlayer.playerIndex);
    }

    spriteRenderer.color = zoneColor;
  }
  #endregion
}

/*
 * A steam vent whose emission stops while something covers it or while an interaction has forced
 * it covered. OnTriggerStay2D raises the covered flag and FixedUpdate reads and clears it, so the
 * flag must be renewed every physics step to keep the vent covered. Map resets restore the
 * uncovered, playing state.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class Tile_SteamVent : Tile {

  ParticleSystem particles;
  ParticleSystem.EmissionModule emitter;
  bool covered = false;
  bool forceCovered = false;

  public override void Awake () {
    base.Awake();

    particles = GetComponentInChildren<ParticleSystem>();
    emitter = particles.emission;

    Initialize();

    EventManager.shared.StartListening(this, Notifications.MapResetEvent, Initialize);
  }


  void Initialize (Hashtable data = null) {
    covered = false;
    forceCovered = false;
    particles.Play();
  }

  public override void Interact (bool isGhost = false) {
    // Toggle covered
    forceCovered = !forceCovered;

    if (isGhost) {
      // A ghost's toggle only lasts half a second before forceCovered is cleared again.
      Invoke("StopInteracting", 0.5f);
    }
  }

  void StopInteracting () {
    forceCovered = false;
  }

  void OnTriggerStay2D (Collider2D other) {
    if (!other.isTrigger || other.gameObject.CompareTag(Constants.Tag_TeleportTarget)) {
      covered = true;
    }
  }


  void FixedUpdate () {
    emitter.enabled = (!covered && !forceCovered);
    covered = false;
  }
}

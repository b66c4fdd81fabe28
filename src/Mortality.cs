/*
 * Tracks integer health for a networked object, with the server deciding every change. The server
 * sends each change by TargetRpc to every remote connection and then applies it itself; clients
 * apply only what they receive. DoModifyHealth updates health, recomputes dead and raises the
 * change, down/up and death events. The built-in handlers for those events play audio, flash,
 * spawn effects, destroy the target or schedule a revive. A map reset can destroy, kill or revive
 * according to mapResetAction.
 */
using UnityEngine;
using System.Collections;
using QUAMEBEX;
using UnityEngine.Networking;

[RequireComponent(typeof(NetworkIdentity), typeof(Flasher))]
public class Mortality : NetworkBehaviour
{
  public delegate void OnReviveEvent();
  public delegate void OnDeathEvent();
  public delegate void OnHealthDownEvent();
  public delegate void OnHealthUpEvent();
  public delegate void OnModifyHealthEvent(int modification, PlayerIndex playerIndex);

  public int initialHealth = 1;
  public AudioEvent singleHealthAudio;
  public AudioEvent healthDownAudio;
  public AudioEvent healthUpAudio;
  public string singleHealthEffectTag = string.Empty;
  public string reviveEffectTag = string.Empty;
  public MapResetAction mapResetAction = MapResetAction.None;
  public bool destroyOnDeath;
  public Transform objectToDestroy;
  /// <summary>
  /// A positive value schedules Revive that many seconds after each death.
  /// </summary>
  public float autoReviveAfterTime = -1;
  public bool immortal;
  [HideInInspector]
  public bool dead;
  GameObject destructionTarget;
  DestructionEffects destructionEffects;
  Flasher flasher;
  EffectSpawner effectSpawner;
  public int health { get; private set; }
  /// <summary>
  /// Events start with empty delegates, so raising them needs no null check; Awake then adds the
  /// built-in handlers.
  /// </summary>
  public event OnReviveEvent OnRevive = delegate { };
  public event OnDeathEvent OnDeath = delegate { };
  public event OnHealthDownEvent OnHealthDown = delegate { };
  public event OnHealthUpEvent OnHealthUp = delegate { };
  public event OnModifyHealthEvent OnModifyHealth = delegate { };

  void Awake()
  {
    destructionTarget = gameObject;
    if (objectToDestroy != null)
      destructionTarget = objectToDestroy.gameObject;

    destructionEffects = GetComponent<DestructionEffects>();
    flasher = GetComponent<Flasher>();
    effectSpawner = GetComponent<EffectSpawner>();
    OnDeath += OnDeathBase;
    OnHealthDown += OnHealthDownBase;
    OnHealthUp += OnHealthUpBase;
    OnModifyHealth += OnModifyHealthBase;

    EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);

    // Starts alive at initialHealth and active.
    DoRevive();
  }

  public void MapResetEvent(Hashtable data)
  {
    switch (mapResetAction)
    {
      case MapResetAction.None:
        return;

      case MapResetAction.Destroy:
        DoDestroy();
        break;

      case MapResetAction.Kill:
        Kill();
        break;

      case MapResetAction.Revive:
        DoRevive();
        break;
    }
  }

  /// <summary>
  /// Predicts the result without applying it: health 2 with modification -2 gives true, unless
  /// immortal.
  /// </summary>
  public bool WillKill(int modification)
  {
    return !immortal && health + modification <= 0;
  }

  public void ModifyHealth(int modification, PlayerIndex playerIndex = PlayerIndex.None)
  {
    // On a client this does nothing; the change arrives through TargetRpcModifyHealth.
    if (NetManager.shared.IsServer())
    {
      var connections = NetManager.shared.RemoteConnections();
      for (int i = 0; i < connections.Count; i++)
        TargetRpcModifyHealth(connections[i], modification, playerIndex);

      DoModifyHealth(modification, playerIndex);
    }
  }

  [TargetRpc]
  public void TargetRpcModifyHealth(NetworkConnection connection, int modification, PlayerIndex playerIndex)
  {
    // The host is also the server and has already applied the change, so it skips it here.
    if (!NetManager.shared.IsServer())
      DoModifyHealth(modification, playerIndex);
  }
  
  public void DoModifyHealth(int modification, PlayerIndex playerIndex)
  {
    // For an immortal object a negative change leaves health as it is, but the down event still
    // fires. OnDeath is raised on every change made while health is at or below zero.
    if (!immortal || modification >= 0)
      health += modification;
    CheckDead();

    OnModifyHealth(modification, playerIndex);
    if (modification < 0)
      OnHealthDown();
    else if (modification > 0)
      OnHealthUp();
    if (dead)
      OnDeath();
  }

  /// <summary>
  /// The sign of amount is not checked; this and IncrementtHealth both pass the value through
  /// unchanged.
  /// </summary>
  public void DecrementHealth(int amount = -1, PlayerIndex playerIndex = PlayerIndex.None)
  {
    ModifyHealth(amount, playerIndex);
  }

  public void IncrementtHealth(int amount = 1, PlayerIndex playerIndex = PlayerIndex.None)
  {
    ModifyHealth(amount, playerIndex);
  }

  public void Kill()
  {
    // Brings health to exactly zero: health 3 sends -3. It goes through ModifyHealth, so it works
    // only on the server.
    if (health > 0)
      ModifyHealth(-health);
  }

  public void Revive()
  {
    if (NetManager.shared.IsServer())
    {
      RpcRevive();
      DoRevive();
    }
  }

  [ClientRpc]
  void RpcRevive()
  {
    if (!NetManager.shared.IsServer())
      DoRevive();
  }

  public void DoRevive()
  { 
    gameObject.SetActive(true);
    // The revive effect plays only when returning from death, because dead is checked before
    // health is restored.
    if (dead && !string.IsNullOrEmpty(reviveEffectTag) && effectSpawner)
      effectSpawner.Spawn(reviveEffectTag);
    health = initialHealth;
    CheckDead();
    OnRevive();
  }

  void CheckDead()
  {
    dead = health <= 0;
  }

  void DoDestroy()
  {
    NetManager.shared.DestroyGameObject(destructionTarget);
  }

  void OnDeathBase()
  {
    if (destructionEffects != null)
      destructionEffects.SpawnEffects(transform.position);

    if (destroyOnDeath)
      DoDestroy();

    // Revive runs only on the server, so this timer revives nothing on clients.
    if (autoReviveAfterTime > 0)
      Invoke("Revive", autoReviveAfterTime);
  }

  void OnHealthDownBase()
  {
    AudioManager.Play(healthDownAudio, transform.position);
    // Flashes only while still alive, and spawns the single-health warning when exactly one point
    // is left.
    if (health > 0)
      flasher.Flash();
    if (health == 1)
      SpawnSingleHealthEffects();
  }

  public void SpawnSingleHealthEffects(bool clearEffects = false)
  {
    if (singleHealthAudio != null)
      AudioManager.Play(singleHealthAudio, transform.position);
    if (!string.IsNullOrEmpty(singleHealthEffectTag) && effectSpawner)
      effectSpawner.Spawn(singleHealthEffectTag);
    // With clearEffects set, the warning plays once, because its audio and tag are cleared
    // afterwards.
    if (clearEffects)
    {
      singleHealthAudio = null;
      singleHealthEffectTag = string.Empty;
    }
  }

  void OnHealthUpBase()
  {
    AudioManager.Play(healthUpAudio, transform.position);
  }

  void OnModifyHealthBase(int modification, PlayerIndex playerIndex)
  {
    // nothing
  }
}

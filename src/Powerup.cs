/*
 * Networked pickup that a living, non-ghost player triggers by touching it. Its effect comes from
 * the OnActivate and OnDeactivate hooks that subclasses override. Awake destroys the pickup when
 * powerups are off or the timer is at its maximum. Start announces the pickup and clears teleport
 * targets and builder blocks within 0.25 units. Activation runs only on the server, which sends a
 * TargetRpc to each remote connection and then applies the effect itself. A positive duration
 * schedules Deactivate; otherwise Done destroys the pickup at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using QUAMEBEX;

[RequireComponent(typeof(EffectSpawner))]
[RequireComponent(typeof(Collider2D))]
public class Powerup : NetworkBehaviour
{
    public string localeID = string.Empty;
    public float duration;

    public AudioEvent activationAudio;
    public AudioEvent deactivationAudio;

    [SyncVar] [HideInInspector]
    public int dropperID = -1;

    /// <summary>
    /// Subclasses set this inside OnActivate when the player is already at the limit. DoActivate
    /// then shows the maxed text instead of the title.
    /// </summary>
    protected bool maxedOut = false;
    private EffectSpawner effectSpawner;

    // -

    public virtual void Awake()
    {
        effectSpawner = GetComponent<EffectSpawner>();

        bool powerupsOn = GameState.shared.mods.powerupsOn;
        long powerupsTimer = GameState.shared.mods.powerupsTimer;
        // A timer at or above MAX_POWERUPS_TIMER counts as switched off.
        bool powerupsTimerOff = powerupsTimer >= Constants.MAX_POWERUPS_TIMER;

        if (!powerupsOn || powerupsTimerOff) {
            NetManager.shared.DestroyGameObject(gameObject);
        }
    }

    private void Start()
    {
        // Notify listeners
        Hashtable hash = new Hashtable();
        hash.Add("powerup", this);
        hash.Add("dropperID", dropperID);
        EventManager.shared.TriggerEvent(Notifications.PowerupCreatedEvent, hash);

        // Destroy other objects that may have spawned in the same location
        List<TeleportTarget> teleportTargets = DataManager.shared.ObjectsOfType<TeleportTarget>();
        for (int i = teleportTargets.Count - 1; i >= 0; --i) {
            // Both loops use a 0.25-unit radius. Teleport targets are cleared, while builder
            // blocks are killed through their Mortality.
            bool nearby = Vector3.Distance(transform.position, teleportTargets[i].gameObject.transform.position) < 0.25f;
            if (nearby) {
                teleportTargets[i].Clear();
            }
        }
        List<BuilderBlock> builderBlocks = DataManager.shared.ObjectsOfType<BuilderBlock>();
        for (int i = builderBlocks.Count - 1; i >= 0; --i) {
            bool nearby = Vector3.Distance(transform.position, builderBlocks[i].gameObject.transform.position) < 0.25f;
            if (nearby) {
                builderBlocks[i].GetComponent<Mortality>().Kill();
            }
        }
    }

    private void OnEnable()
    {
        EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);

        Tools.EnabledEvent(typeof(Powerup), this);
    }

    private void OnDisable()
    {
        Tools.DisabledEvent(typeof(Powerup), this);
    }

    public string Title() { return LocaleManager.Value("powerups", localeID + "-title"); }

    // -

    // This event might happen without Activate() or Deactivate() being called
    public void MapResetEvent(Hashtable data)
    {
        NetManager.shared.DestroyGameObject(gameObject);
    }

    // -

    protected virtual void OnActivate(PlayerController activator)
    {
        // Override in subclasses
    }

    private void Activate(int playerIndex)
    {
        // Clients ignore direct calls, since their activation arrives through TargetRpcActivate.
        if (!NetManager.shared.IsServer()) { return; }

        // Notify clients
        List<NetworkConnection> remoteConnections = NetManager.shared.RemoteConnections();
        for (int i = 0; i < remoteConnections.Count; ++i)
        {
            TargetRpcActivate(remoteConnections[i], playerIndex);
        }

        // Synchronous
        DoActivate(playerIndex);
    }

    [TargetRpc]
    private void TargetRpcActivate(NetworkConnection connection, int playerIndex)
    {
        // A server that receives the call returns here, because Activate has already applied the
        // effect locally.
        if (NetManager.shared.IsServer()) { return; }

        DoActivate(playerIndex);
    }

    private void DoActivate(int playerIndex)
    {
        // The index travels as an int and is cast back to PlayerIndex to find the controller.
        PlayerController activator = GameState.shared.PlayerControllerForIndex((PlayerIndex)playerIndex);

        // The hook runs before the popcorn text so that subclasses can set maxedOut first.
        OnActivate(activator);

        // Visuals
        effectSpawner.Spawn("activation", DataManager.ColorForPlayerIndex(activator.playerIndex));

        // Audio
        AudioManager.Play(activationAudio, transform.position);

        // Powerup
        GetComponentInChildren<ParticleSystem>().gameObject.SetActive(false);

        // Popcorn text
        string titleString = maxedOut ? LocaleManager.Value("powerups", "maxed") : "+" + Title();
        UIManager.PopcornText(titleString, gameObject.transform.position + Vector3.up);

        // Notify listeners
        Hashtable hash = new Hashtable();
        hash.Add("powerup", this);
        hash.Add("playerController", activator);
        hash.Add("dropperID", dropperID);
        EventManager.shared.TriggerEvent(Notifications.PowerupActivatedEvent, hash);

        // Notify that a disturbance has occurred
        Tools.CauseDisturbance(activator.transform.position, QUAMEBEXDisturbanceType.Item, activator);

        // A zero or negative duration ends at once through Done, skipping OnDeactivate and its
        // effect and audio. A positive duration calls Deactivate by name after that many seconds.
        if (duration <= 0f) {
            Done();
        } else {
            // Delay deactivation
            Invoke("Deactivate", duration);
        }
    }

    // -

    protected virtual void OnDeactivate()
    {
        // Override in subclasses
    }

    /// <summary>
    /// Runs the subclass hook, plays the deactivation effect and sound, then ends in Done, which
    /// fires the event and destroys the pickup.
    /// </summary>
    public virtual void Deactivate()
    {
        OnDeactivate();

        // Visuals
        effectSpawner.Spawn("deactivation");

        // Audio
        AudioManager.Play(deactivationAudio, transform.position);

        Done();
    }

    private void Done()
    {
        // Notify listeners
        Hashtable hash = new Hashtable();
        hash.Add("powerup", this);
        hash.Add("dropperID", dropperID);
        EventManager.shared.TriggerEvent(Notifications.PowerupDeactivatedEvent, hash);

        NetManager.shared.DestroyGameObject(gameObject);
    }

    // -

    private void OnTriggerEnter2D(Collider2D collider2D)
    {
        // Only colliders tagged as a player count. The controller is looked up on the parents, so
        // child colliders of a player work too.
        if (!collider2D.gameObject.CompareTag(Constants.Tag_Player)) { return; }
        PlayerController powerupActivator = collider2D.GetComponentInParent<PlayerController>();
        if (powerupActivator == null) { return; }
        if (powerupActivator.mortality.dead || powerupActivator.isGhost) { return; }

        // Do this even if this is the powerup dropper
        Activate((int)powerupActivator.playerIndex);
    }
}

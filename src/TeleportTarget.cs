/*
 * Keeps a player-owned teleport marker whose visibility is driven from the server. On client start
 * it takes its owner from the synced index, tints itself, announces its creation and may hide at
 * once. The server hides it on map reset, when its player is removed, or when a builder block or
 * another player's walk-over touches it, going through Clear, which runs the shutdown locally and
 * by RPC on the other clients.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Rewired;
using Rewired.UI;
using UnityEngine.Networking;
using UnityEngine.UI;
using QUAMEBEX;

public class TeleportTarget : NetworkBehaviour
{
	public bool destroyedByWalkingOver;

	[HideInInspector]
	public PlayerController owner;

	[HideInInspector]
	[SyncVar]
	public PlayerIndex playerIndex;

	[HideInInspector]
	[SyncVar]
	public bool startDeactivated = false;

	EffectSpawner effectSpawner;

	void Awake()
	{
		effectSpawner = GetComponent<EffectSpawner>();

		EventManager.shared.StartListening(this, Notifications.MapResetEvent, (data) =>
		                                   {
			MapResetEvent(data);
		});

		EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, (data) =>
		                                   {
			PlayerRemovedEvent(data);
		});
	}

	void OnEnable()
	{
		Tools.EnabledEvent(this);
	}

	void OnDisable()
	{
		Tools.DisabledEvent(this);
	}

	void PlayerRemovedEvent(Hashtable data)
	{
		if ((PlayerIndex)data["playerIndex"] == playerIndex && NetManager.shared.IsServer())
		{
			Clear();
		}
	}

	[ClientRpc]
	public void RpcSetActive(bool isActive, Vector3 location)
	{
		// Position is set first so the puff and any later reactivation appear at the given
		// location.
		gameObject.transform.position = location;

		if (isActive)
		{
			effectSpawner.Spawn("donut puff", location);
		}

		// Clear acts only on the server, so on clients this branch just falls through to
		// SetActive(false).
		if (!isActive)
		{
			Clear();
		}

		gameObject.SetActive(isActive);
	}

	public void Clear()
	{
		if (NetManager.shared.IsServer())
		{
			RpcClear();
			DoClear();
		}
	}

	[ClientRpc]
	void RpcClear()
	{
		if (!NetManager.shared.IsServer())
		{
			DoClear();
		}
	}

	void DoClear()
	{
		// Only an active marker is hidden, so repeated clears show the puff once.
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);

			effectSpawner.Spawn("donut puff");
		}
	}

	public override void OnStartClient ()
	{
		SetOwner(GameState.shared.PlayerForIndex(playerIndex).playerController);

		EventManager.shared.TriggerEvent(Notifications.TeleportTargetCreatedEvent, new Hashtable() {{"teleportTarget", this}});

		// Runs after the created event, so listeners see the marker before it is hidden.
		if (startDeactivated)
		{
			gameObject.SetActive(false);
		}
	}

	public void SetOwner(PlayerController newOwner)
	{
		owner = newOwner;

		GetComponent<SpriteRenderer>().material.SetColor("_MaskColor", DataManager.ColorForPlayerIndex(owner.playerIndex));

		ParticleSystem.MainModule main = GetComponentInChildren<ParticleSystem>().main;
		main.startColor = DataManager.ColorForPlayerIndex(owner.playerIndex);
	}

	public void MapResetEvent(Hashtable data)
	{
		if (NetManager.shared.IsServer())
		{
			RpcSetActive(false, transform.position);
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (!NetManager.shared.IsServer())
		{
			return;
		}

		bool removeTarget = false;

		if (other.gameObject.CompareTag(Constants.Tag_Player))
		{
			PlayerController playerController = other.GetComponentInParent<PlayerController>();
			if (playerController != owner)
			{
				// A non-owner removes the marker only when destroyedByWalkingOver is set; the
				// owner's own touch never removes it.
				removeTarget = destroyedByWalkingOver;
			}
		}
		else if (other.gameObject.CompareTag(Constants.Tag_BuilderBlock))
		{
			removeTarget = true;
		}

		if (removeTarget)
		{
			Clear();
		}
	}

	// weaver-generated SyncVar setters and RPC sender (UNet)
	public PlayerIndex NetworkplayerIndex { get { return playerIndex; } set { playerIndex = value; } }
	public bool NetworkstartDeactivated { get { return startDeactivated; } set { startDeactivated = value; } }
	public void CallRpcSetActive(bool isActive, Vector3 location) { RpcSetActive(isActive, location); }
}

using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using QUAMEBEX;

//
//  ReadyIndicator.cs
//
//  One per player in the match, spawned with the authority of the player's connection.
//  While shown (readying up before each round) the player presses Fire to be ready;
//  bots are ready at once. MatchSceneController counts the ready ones on PlayerReadyEvent.
//

public class ReadyIndicator : NetworkBehaviour {
	[SyncVar]
	public PlayerIndex playerIndex = PlayerIndex.None;

	[HideInInspector]
	public bool ready;

	bool showing;

	public PlayerIndex NetworkplayerIndex { get { return playerIndex; } set { playerIndex = value; } }

	public override void OnStartClient() {
		base.OnStartClient();
		EventManager.shared.TriggerEvent(Notifications.ReadyIndicatorCreatedEvent, new Hashtable() {
			{ "readyIndicator", this }
		});
		SetEnabled(true);
	}

	public void SetEnabled(bool show) {
		showing = show;
		ready = false;

		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].enabled = show;
		}

		SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
		if (show && player != null && player.type == QUAMEBEX.SIGPlayerType.Bot && NetManager.shared.IsServer()) {
			RpcSetReady();
		}
	}

	void Update() {
		if (!showing || ready || !hasAuthority) {
			return;
		}

		SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
		if (player != null && player.IsLocal() && ControllerManager.shared.PlayerForIndex(playerIndex).GetButtonDown("Fire")) {
			CmdSetReady();
		}
	}

	[Command]
	void CmdSetReady() {
		RpcSetReady();
	}

	[ClientRpc]
	void RpcSetReady() {
		if (!showing || ready) {
			return;
		}
		ready = true;
		EventManager.shared.TriggerEvent(Notifications.PlayerReadyEvent, new Hashtable() {
			{ "playerIndex", playerIndex }
		});
	}
}

/*
 * Carries lobby and match traffic between the clients and the server. When the server starts, and
 * again on each host reset notification, it registers a handler for each message id. Each handler
 * reads its message, updates GameState or NetManager and passes the result to every client through
 * a ClientRpc, which raises an EventManager notification there. SyncPlayers runs only on the
 * server: it turns the player list into structs, and RpcSyncPlayers rebuilds that list on the
 * clients that are not the server. One shared instance is kept, and any later copy destroys its
 * GameObject.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAMEBEX;

//
//  NetMessenger.cs
//
//  The lobby's and the match's messenger: the server handles the clients' messages
//  (players joining, signals, rtt, nicknames) and tells every client through RPCs,
//  which raise the Net* notifications.
//

public class NetMessenger : NetworkBehaviour {
	/// <summary>
	/// Set by the first Awake; every later instance destroys itself, so handlers and listeners
	/// exist once.
	/// </summary>
	public static NetMessenger shared;

	void Awake() {
		if (shared == null) {
			shared = this;
			// Only the kept instance listens, and each host reset calls RegisterServerHandlers
			// again through NetHostResetEvent.
			EventManager.shared.StartListening(this, Notifications.NetHostResetEvent, NetHostResetEvent);
		}
		else if (shared != this) {
			Destroy(gameObject);
		}
	}

	public override void OnStartServer() {
		base.OnStartServer();
		RegisterServerHandlers();
	}

	public override void OnStartClient() {
		base.OnStartClient();

		// A client that is also the server skips this, so only remote games send their nickname
		// when their client starts.
		if (!NetManager.shared.IsServer()) {
			BroadcastNickname();
		}
	}

	void NetHostResetEvent(Hashtable data) {
		RegisterServerHandlers();
	}

	/// <summary>
	/// The six round and replay signal ids share ServerSignal, which tells them apart by the
	/// shortValue carried inside the message.
	/// </summary>
	void RegisterServerHandlers() {
		NetworkServer.RegisterHandler((short)NetMessages.addPlayerForConnection, ServerAddPlayer);
		NetworkServer.RegisterHandler((short)NetMessages.playAgain, ServerSignal);
		NetworkServer.RegisterHandler((short)NetMessages.readyForNextRound, ServerSignal);
		NetworkServer.RegisterHandler((short)NetMessages.watchingReplay, ServerSignal);
		NetworkServer.RegisterHandler((short)NetMessages.doneWatchingReplay, ServerSignal);
		NetworkServer.RegisterHandler((short)NetMessages.exportingReplay, ServerSignal);
		NetworkServer.RegisterHandler((short)NetMessages.postRoundInfo, ServerSignal);
		NetworkServer.RegisterHandler((short)NetMessages.rtt, ServerRtt);
		NetworkServer.RegisterHandler((short)NetMessages.nickname, ServerNickname);
	}

	// ------------------------------------------------ server message handlers

	void ServerAddPlayer(NetworkMessage networkMessage) {
		// playerIndex is the requested slot and stringValue is the connection GUID, as the third
		// argument to AddPlayer.
		PlayerIndexMessage message = networkMessage.ReadMessage<PlayerIndexMessage>();
		// On the server the player is added as Local; clients turn it Remote through
		// ReassignLocality when the synced GUID is not theirs.
		GameState.shared.AddPlayer((PlayerIndex)message.playerIndex, SIGPlayerType.Local, message.stringValue);
		SyncPlayers();
	}

	void ServerSignal(NetworkMessage networkMessage) {
		NetValueMessage message = networkMessage.ReadMessage<NetValueMessage>();
		// All six signals arrive at one handler, so the message carries its own id; stringValue is
		// the sender's connection GUID.
		NetMessages messageType = (NetMessages)message.shortValue;

		// Every signal is echoed to all clients before the readiness check below.
		RpcTextMessage(message.stringValue, messageType);

		// With two connections, the first readyForNextRound only marks that GUID ready; the second
		// makes AllConnectionsReady true and starts the next round on every client.
		if (messageType == NetMessages.readyForNextRound && MatchSceneController.shared != null) {
			MatchSceneController.shared.SetConnectionReady(message.stringValue, true);
			if (MatchSceneController.shared.AllConnectionsReady()) {
				RpcNextRound();
			}
		}
	}

	void ServerRtt(NetworkMessage networkMessage) {
		PlayerIndexMessage message = networkMessage.ReadMessage<PlayerIndexMessage>();
		// The client's reported rtt goes to all clients unchanged, together with its player index.
		RpcRtt(message.playerIndex, message.intValue);
	}

	void ServerNickname(NetworkMessage networkMessage) {
		NetValueMessage message = networkMessage.ReadMessage<NetValueMessage>();
		// stringValue is the GUID and stringValue2 the nickname, matching BroadcastNickname;
		// SyncPlayers then spreads the name with the player list.
		NetManager.shared.SetNicknameForGUID(message.stringValue, message.stringValue2);
		SyncPlayers();
	}

	// ------------------------------------------------ senders

	// sends this game's nickname to the server, which passes it on with the players
	public void BroadcastNickname() {
		NetValueMessage message = new NetValueMessage();
		message.stringValue = NetManager.shared.GUID();
		// When SteamworksManager is missing or not initialized, the nickname is sent empty.
		message.stringValue2 = SteamworksManager.shared != null && SteamworksManager.shared.initialized ? SteamworksManager.shared.DisplayName() : string.Empty;
		message.shortValue = (short)NetMessages.nickname;
		// Sent under the nickname id, which the server registered to ServerNickname.
		NetManager.shared.client.Send((short)NetMessages.nickname, message);
	}

	public void SyncPlayers() {
		// Only the server holds the list that is sent; on clients this returns at once.
		if (!NetManager.shared.IsServer()) {
			return;
		}

		// the places still free in the match: of the four, and of the remote slots when hosting online
		int freeSlots = (int)PlayerIndex.Count - GameState.shared.players.Count;
		if (NetManager.shared.remoteSlots > 0) {
			// For example, with 4 slots and 2 players, 2 are free; if remoteSlots is 3 and both
			// players come from other connections, min(2, 3 - 2) leaves 1.
			freeSlots = Mathf.Min(freeSlots, NetManager.shared.remoteSlots - GameState.shared.players.Count(player => player.connectionGUID != NetManager.shared.GUIDForLocalConnection()));
		}
		// The result is only stored on NetManager; it is not sent with the players.
		NetManager.shared.freeSlots = freeSlots;

		// Characters are sent as indexes into this list, so every game must build the same list
		// for the indexes to match.
		List<CharacterInfo> characters = DataManager.shared.Characters(true);
		// IndexOf gives -1 for a character that is not in the list, and RpcSyncPlayers then keeps
		// the client's current character.
		QUAMEBEXPlayerStruct[] players = GameState.shared.players.Select(player => new QUAMEBEXPlayerStruct() {
			playerIndex = (int)player.playerIndex,
			type = (int)player.type,
			randomCharacter = player.randomCharacter,
			characterIndex = characters.IndexOf(player.characterInfo),
			characterLocked = player.characterLocked,
			connectionGUID = player.connectionGUID,
			nickname = NetManager.shared.NicknameForGUID(player.connectionGUID)
		}).ToArray();

		// Sent to all clients; the host's own copy only raises the change notifications.
		RpcSyncPlayers(players);
	}

	// ------------------------------------------------ RPCs

	[ClientRpc]
	void RpcSyncPlayers(QUAMEBEXPlayerStruct[] players) {
		// The server already holds the real list, so only the other clients rebuild theirs from
		// the snapshot.
		if (!NetManager.shared.IsServer()) {
			// Players whose slot is missing from the snapshot are removed; walking backwards keeps
			// removals from skipping the next entry.
			for (int i = GameState.shared.players.Count - 1; i >= 0; i--) {
				if (!players.Any(p => p.playerIndex == (int)GameState.shared.players[i].playerIndex)) {
					GameState.shared.RemovePlayer(GameState.shared.players[i].playerIndex);
				}
			}

			List<CharacterInfo> characters = DataManager.shared.Characters(true);
			for (int i = 0; i < players.Length; i++) {
				PlayerIndex playerIndex = (PlayerIndex)players[i].playerIndex;
				// Slots that are new here are created with the sent type and GUID; existing ones
				// are updated in place.
				if (GameState.shared.PlayerForIndex(playerIndex) == null) {
					GameState.shared.AddPlayer(playerIndex, (SIGPlayerType)players[i].type, players[i].connectionGUID);
				}

				SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
				// An out-of-range index, such as -1, leaves the player's character unchanged.
				if (players[i].characterIndex >= 0 && players[i].characterIndex < characters.Count) {
					player.characterInfo = characters[players[i].characterIndex];
				}
				player.randomCharacter = players[i].randomCharacter;
				player.characterLocked = players[i].characterLocked;
				// The nickname is stored by GUID first, because UpdateNickname reads it back from
				// NetManager.
				NetManager.shared.SetNicknameForGUID(player.connectionGUID, players[i].nickname);
				player.ReassignLocality();
				player.UpdateNickname();
			}
		}

		// This runs on every client, the host included: one PlayerChangedEvent per player, with
		// direction 0.
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			EventManager.shared.TriggerEvent(Notifications.PlayerChangedEvent, new Hashtable() {
				{ "player", GameState.shared.players[i] },
				{ "playerIndex", GameState.shared.players[i].playerIndex },
				{ "direction", 0 }
			});
		}
	}

	/// <summary>
	/// Mods are applied only on clients that are not the server.
	/// </summary>
	[ClientRpc]
	void RpcSyncGameState(Mods mods) {
		if (!NetManager.shared.IsServer()) {
			GameState.shared.SyncGameState(mods);
		}
	}

	[ClientRpc]
	void RpcClientConnected(string address) {
		// The sound and notice appear only while NetManager reports online play.
		if (NetManager.shared.IsOnline()) {
			AudioManager.Play(NetManager.shared.connectAudio);
			UIManager.Notice(LocaleManager.Value("notifications", "clientConnectedTitle"), address, UIIconType.Network);
		}
	}

	[ClientRpc]
	void RpcClientDisconnected(string connectionGUID, bool hadPlayers) {
		// Nothing is shown for connections that had no players, or for this game's own GUID.
		if (hadPlayers && connectionGUID != NetManager.shared.GUID()) {
			AudioManager.Play(NetManager.shared.disconnectAudio);
			UIManager.Notice(LocaleManager.Value("notifications", "playerLeftTitle"), NetManager.shared.NicknameForGUID(connectionGUID), UIIconType.Network);
		}
	}

	[ClientRpc]
	void RpcPreparingMatch() {
		// The host skips these notifications; only the other clients raise them.
		if (!NetManager.shared.IsServer()) {
			EventManager.shared.TriggerEvent(Notifications.NetServerPreparingMatchEvent);
		}
	}

	[ClientRpc]
	void RpcStartingMatch() {
		if (!NetManager.shared.IsServer()) {
			EventManager.shared.TriggerEvent(Notifications.NetServerStartingMatchEvent);
		}
	}

	/// <summary>
	/// Unlike the match-start RPCs, this one and RpcNextRound also fire on the host.
	/// </summary>
	[ClientRpc]
	void RpcChangeMap() {
		EventManager.shared.TriggerEvent(Notifications.NetChangeMapEvent);
	}

	[ClientRpc]
	void RpcNextRound() {
		EventManager.shared.TriggerEvent(Notifications.NetNextRoundEvent);
	}

	[ClientRpc]
	void RpcTextMessage(string connectionGUID, NetMessages messageType) {
		// Listeners receive the sender's GUID and which signal it sent.
		EventManager.shared.TriggerEvent(Notifications.NetTextMessageEvent, new Hashtable() {
			{ "connectionGUID", connectionGUID },
			{ "messageType", messageType }
		});
	}

	[ClientRpc]
	void RpcRtt(int playerIndex, int rtt) {
		// The index travels as an int and is cast back to PlayerIndex for listeners.
		EventManager.shared.TriggerEvent(Notifications.NetRttReceivedEvent, new Hashtable() {
			{ "playerIndex", (PlayerIndex)playerIndex },
			{ "rtt", rtt }
		});
	}

	// ------------------------------------------------ weaver-generated senders (UNet)

	public void CallRpcSyncGameState(Mods mods) { RpcSyncGameState(mods); }
	/// <summary>
	/// These public entry points call the private RPCs above.
	/// </summary>
	public void CallRpcClientConnected(string address) { RpcClientConnected(address); }
	public void CallRpcClientDisconnected(string connectionGUID, bool hadPlayers) { RpcClientDisconnected(connectionGUID, hadPlayers); }
	public void CallRpcPreparingMatch() { RpcPreparingMatch(); }
	public void CallRpcStartingMatch() { RpcStartingMatch(); }
	public void CallRpcChangeMap() { RpcChangeMap(); }
}

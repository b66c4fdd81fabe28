/*
 * Runs the lobby where players join and pick characters before a match, for local, LAN and online
 * play. Start resets the roster, arms the controller assigner after a short wait and subscribes to
 * player, controller and network events. It then readies the network at once, or first creates an
 * online match and readies when NetMatchCreatedEvent arrives. Each frame, Update reads input and
 * refreshes the host info and continue prompt. When the host presses Start and CanStartMatch
 * holds, StartMatch fills free seats with bots and moves every peer on, while Back walks through
 * confirmation dialogs before tearing the network down.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
public class PlayerSetupController : MenuController {
	
	public CanvasGroup hostGroup;
	public UnityEngine.UI.Text hostInfoLabel;
	public ControllerInputLabel continueLabel;
	public ControllerInputLabel backLabel;
	public CanvasGroup continueCallout;

	public AudioEvent continueAudio;

	/// <summary>
	/// Built once in Start and reused by both coroutines for every half-second pause.
	/// </summary>
	private WaitForSeconds halfSecondWait;
	/// <summary>
	/// Mirrors the flag pushed to every PlayerSelector, and gates HandleInput, controller-loss
	/// cleanup and the continue callout.
	/// </summary>
	private bool inputEnabled = false;
	private bool botsAllowed = false;
	/// <summary>
	/// True only for a server with remote slots; such a host defers readying until its match exists
	/// and never broadcasts on the LAN.
	/// </summary>
	private bool isRemoteHosting = false;
	/// <summary>
	/// Stays false until the online match exists, and until then a private server shows a
	/// placeholder in place of its join code.
	/// </summary>
	private bool matchCreated;
	
	#region Initialization
	private void Start () {
		halfSecondWait = new WaitForSeconds(0.5f);
		// Clears the roster before the assigner coroutine starts, so no earlier players carry over
		// into this lobby.
		GameState.shared.ResetPlayers();
		StartCoroutine("StartAssignerCoroutine");
		EnableInput();
		botsAllowed = GameState.shared.mods.numberOfBotsAllowed > 0;
		UpdateUI();
		
		EventManager.shared.StartListening(this, Notifications.PlayerChangedEvent, new Action<Hashtable>(PlayerChangedEvent));
		
		Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

		// Must be set before StartDiscoveryBroadcast below, which reads it to decide whether to
		// advertise on the LAN.
		isRemoteHosting = NetManager.shared.IsServer() && NetManager.shared.remoteSlots > 0;

		
		// Set up for online
		EventManager.shared.StartListening(this, Notifications.NetClientDisconnectedEvent, new Action<Hashtable>(NetClientDisconnected));
		EventManager.shared.StartListening(this, Notifications.NetServerPreparingMatchEvent, new Action<Hashtable>(NetServerPreparingMatchEvent));
		EventManager.shared.StartListening(this, Notifications.NetServerStartingMatchEvent, new Action<Hashtable>(NetServerStartingMatchEvent));
		
		// Only the server tracks client connections, and it answers each ready client with the
		// game state and roster.
		if (NetManager.shared.IsServer()) {
			
			EventManager.shared.StartListening(this, Notifications.NetServerClientConnectedEvent, new Action<Hashtable>(NetServerClientConnected));
			EventManager.shared.StartListening(this, Notifications.NetServerClientDisconnectedEvent, new Action<Hashtable>(NetServerClientDisconnected));
			EventManager.shared.StartListening(this, Notifications.NetServerClientReadyEvent, new Action<Hashtable>(NetServerClientReady));
		}
		
		StartDiscoveryBroadcast();
		
		// A match that is already live needs no creation step; otherwise a remote host requests
		// one and waits for either NetMatchCreatedEvent or NetMatchCreationFailedEvent.
		if (NetManager.shared.MatchMakerLive()) {
			matchCreated = true;
			NetManager.shared.Ready();
		} else if (isRemoteHosting){
			EventManager.shared.StartListening(this, Notifications.NetMatchCreatedEvent, new Action<Hashtable>(NetMatchCreatedEvent));
			EventManager.shared.StartListening(this, Notifications.NetMatchCreationFailedEvent, new Action<Hashtable>(NetMatchCreationFailedEvent));
			UIManager.Notice(LocaleManager.Value("notifications", "creatingMatchTitle"), 
				LocaleManager.Value("notifications", "creatingMatchMessage"),
				UIIconType.Network);
			
			matchCreated = false;
			// create online match
			NetManager.shared.CreateMatch(GameState.shared.mods);
		}
		
		// Every peer except a remote host still awaiting its match readies immediately.
		if (!isRemoteHosting) {
			NetManager.shared.Ready();
		}
		
	}
	
	/// <summary>
	/// Advertises the match on the local network, with the mods packed into the broadcast name;
	/// only a server that is not remote hosting does this.
	/// </summary>
	private void StartDiscoveryBroadcast () {
		if (NetManager.shared.IsServer() && !isRemoteHosting) {
			NetManager.shared.discovery.StartBroadcasting(NetManager.shared.PackedMatchName(GameState.shared.mods));
		}
	}
	
	/// <summary>
	/// Keeps LAN advertising in step with seat count: below four players the match is advertised,
	/// at four or more discovery stops, so a player leaving a full lobby restarts advertising.
	/// </summary>
	public void PlayerChangedEvent (Hashtable data) {
		if (GameState.shared.players.Count() < 4) {
			StartDiscoveryBroadcast();
		} else {
			NetManager.shared.discovery.StopDiscovery();
		}
	}
	
	/// <summary>
	/// Now that the match exists, the host readies and pushes its roster to any peers.
	/// </summary>
	private void NetMatchCreatedEvent (Hashtable data) {
		matchCreated = true;
		NetManager.shared.Ready();
		NetMessenger.shared.SyncPlayers();
		UIManager.Notice(LocaleManager.Value("notifications", "matchCreatedTitle"), LocaleManager.Value("notifications", "matchCreatedMessage"),
		                 UIIconType.Network);
	}
	
	/// <summary>
	/// Input stays off until the dialog's OK, which leaves the lobby with both confirmation steps
	/// skipped.
	/// </summary>
	private void NetMatchCreationFailedEvent (Hashtable data) {
		matchCreated = false;
		DisableInput();
		UIManager.ChoiceDialog(LocaleManager.Value("notifications", "matchCreationFailedTitle"), 
		                       LocaleManager.Value("notifications", "matchCreationFailedMessage"),
		                       null,
		                       null,
		                       LocaleManager.Value("ui", "ok"),
		                       delegate {
										UIManager.DismissAllNotices();
										Back(false, false);
		               					},
		                       UIIconType.NetworkError);
	}
	
	private void NetServerClientConnected (Hashtable data) {
		NetworkConnection conn = (NetworkConnection) data["networkConnection"];
		// Tells all clients about the new connection by its filtered address.
		NetMessenger.shared.CallRpcClientConnected(NetManager.shared.FilteredIPAddress(conn.address));
		if (conn == NetworkServer.localConnections[0] || conn.address == "localServer" || NetManager.shared.FilteredIPAddress(conn.address) == "127.0.0.1") {
			// This will be me. localConnections Might be 1 even when not hosting, so just be sure.
			return;
		}
		
	}
	
	/// <summary>
	/// A client that reports ready receives the mods, the full roster and the host nickname, in
	/// that order.
	/// </summary>
	private void NetServerClientReady (Hashtable data) {
		
		NetMessenger.shared.CallRpcSyncGameState(GameState.shared.mods);
		NetMessenger.shared.SyncPlayers();
		NetMessenger.shared.BroadcastNickname();
	}
	
	/// <summary>
	/// Announces the departure, drops every player tied to that connection GUID, then resyncs so
	/// the remaining peers lose those seats too.
	/// </summary>
	private void NetServerClientDisconnected (Hashtable data) {
		string connectionGUID = (string) data["connectionGUID"];
		DebugManager.LOG_NET("client disconnected: {0}", connectionGUID);
		NetMessenger.shared.CallRpcClientDisconnected(connectionGUID, true);
		GameState.shared.RemovePlayersForConnectionGUID(connectionGUID);
		NetMessenger.shared.SyncPlayers();
	}
	
	/// <summary>
	/// Runs on the client-disconnected notification and from NetServerStartingMatchEvent when this
	/// peer has no players; its only exit is the title scene.
	/// </summary>
	private void NetClientDisconnected (Hashtable data) {
		DisableInput();
		UIManager.ChoiceDialog(LocaleManager.Value("notifications", "clientDisconnectedTitle"), 
		                       LocaleManager.Value("notifications", "clientDisconnectedMessage"),
		                       null,
		                       null,
		                       LocaleManager.Value("ui", "ok"),
		                       delegate {
						           	SetNextScene("TitleScene", true);
		               				},
		                       UIIconType.Error);
	}

	
	/// <summary>
	/// Waits half a second, then polls every half second; the loop ends once Rewired reports ready
	/// or exactly four PlayerSelector objects are active, and then the controller assigner is
	/// switched on.
	/// </summary>
	IEnumerator StartAssignerCoroutine () {
		List<PlayerSelector> playerSelectors = DataManager.shared.ObjectsOfType<PlayerSelector>();
		yield return halfSecondWait;
		while (!ReInput.isReady && playerSelectors.Where(p => p.gameObject.activeSelf).Count() != 4) {
			yield return halfSecondWait;
		}
		ControllerManager.shared.ActivateAssigner();
	}
	#endregion
	
	private void EnableInput () {
		SetInputEnabled(true);
	}

	private void DisableInput () {
		SetInputEnabled(false);
	}

	/// <summary>
	/// Pushes the flag to every PlayerSelector found at call time, so the selectors and this
	/// controller ignore input together, e.g. while a dialog is open.
	/// </summary>
	private void SetInputEnabled (bool isEnabled) {
		inputEnabled = isEnabled;
		List<PlayerSelector> playerSelectors = DataManager.shared.ObjectsOfType<PlayerSelector>();
		for (int i=0; i < playerSelectors.Count; i++) {
			playerSelectors[i].inputEnabled = inputEnabled;
		}
	}
	
	/// <summary>
	/// While lobby input is on, each local player left with no controller assignments after a
	/// disconnect is removed.
	/// </summary>
	private void OnControllerDisconnected (ControllerStatusChangedEventArgs args) {
		if (inputEnabled) {
			// Walks backwards because RemovePlayer shrinks the list, and a forward loop would skip
			// the player after each removal.
			for (int i=GameState.shared.players.Count-1; i >= 0; i--) {
				SIGPlayer player = GameState.shared.players[i];
				Rewired.Player rewiredPlayer = ControllerManager.shared.PlayerForIndex(player.playerIndex);
				if (player.IsLocal() && ControllerManager.shared.HasNoControllerAssignments(rewiredPlayer)) {
					GameState.shared.RemovePlayer(player.playerIndex);
				}	
			}
		}
		
		// Resyncs whether or not anyone was removed, so peers see the roster as it now stands.
		NetMessenger.shared.SyncPlayers();
	}

	private void Update () {
		HandleInput();
		UpdateUI();
	}
	
	#region UI
	private void UpdateUI () {
		if (GameState.shared.players.Count > 0) {
			// Prompts follow the first local human player once anyone has joined; with an empty
			// roster they keep their previous index.
			backLabel.SetPlayerIndex(GameState.shared.FirstLocalHumanPlayerIndex());
			continueLabel.SetPlayerIndex(GameState.shared.FirstLocalHumanPlayerIndex());
		}
		
		// The continue prompt appears only on a hosting peer; it is marked unavailable when
		// CanStartMatch fails, and its callout is hidden unless the match can start and input is
		// on.
		continueLabel.gameObject.SetActive(NetManager.shared.IsHosting());
		continueCallout.gameObject.SetActive(NetManager.shared.IsHosting());
		continueLabel.SetAvailable(CanStartMatch());
		continueCallout.alpha = (CanStartMatch() && inputEnabled) ? 1.0f : 0.0f;
		
		hostInfoLabel.text = NetworkLabel();
	}
	
	/// <summary>
	/// Defaults to the offline text. A remote host shows its region and connection count, replaced
	/// for a private server by the join code, or by a generating placeholder until matchCreated. A
	/// local server shows a count once any client connects, and a remote client shows its
	/// connection type, looked up from the upper-cased type name. The wording is singular only for
	/// exactly one connection.
	/// </summary>
	private string NetworkLabel () {
		string networkLabelString = LocaleManager.Value("ui", "offlineServer");
		
		int connections = NetManager.shared.RemoteConnections().Count();
		string connectionCountLabel = LocaleManager.Value("ui", connections == 1 ? "connection" : "connections");
		
		if (isRemoteHosting) {
			networkLabelString = string.Format(LocaleManager.Value("ui", "publicServerInfo"), NetManager.shared.CurrentRegionCode(), connections, connectionCountLabel);
			// private
			if (GameState.shared.mods.privateServer) {
				string joinCode = matchCreated ? NetManager.shared.FormattedJoinCode () : LocaleManager.Value ("ui", "generating");
				networkLabelString = string.Format(LocaleManager.Value("ui", "privateServerInfo"), joinCode);
			}
		} else if (NetManager.shared.IsServer() && connections > 0) {
			networkLabelString = string.Format(LocaleManager.Value("ui", "networkServerInfo"), connections, connectionCountLabel);
		} else if (NetManager.shared.IsRemoteClient()) {
			string connectionLabel = LocaleManager.Value("ui", "connectionType-" + NetworkManager.currentConnectionType.ToString().ToUpper());
			networkLabelString = string.Format(LocaleManager.Value("ui", "connectionInfo"), connectionLabel);
		}
		return networkLabelString;
	}
	#endregion
	
	public void HandleInput () {
		if (!inputEnabled) return;
		// Cancel leaves only when no local player has joined, while Escape always leaves; both
		// route through Back's confirmations.
		if (ControllerManager.shared.WasPressedByAnyone(Options.Input.Cancel) && GameState.shared.LocalPlayers().Count == 0) {
			Back(true, true);
			return;
		}
		if (ControllerManager.shared.WasPressedByAnyone(Options.Input.Escape)) {
			Back(true, true);
			return;
		}
		
		// host can press start to start the match
		if (NetManager.shared.IsServer() && CanStartMatch()) {
			for (int i = 0; i < GameState.shared.players.Count; i++) {
				if (ControllerManager.shared.PlayerForIndex(GameState.shared.players[i].playerIndex).GetButtonDown(Options.Input.Start) ||
				    ReInput.players.GetSystemPlayer().GetButtonDown(Options.Input.Start)) {
					StartCoroutine("StartMatch");
					break;
				}
			}
		}
		
	}
	
	/// <summary>
	/// Clients never start the match. The host needs every character locked, at least one local
	/// player, and either bots allowed or two or more players; e.g. one local player can start with
	/// bots on but not with bots off.
	/// </summary>
	private bool CanStartMatch () {
		if (Network.isClient) return false;
		if (GameState.shared.AllCharactersLocked() && (botsAllowed || GameState.shared.players.Count >= 2) && GameState.shared.LocalPlayers().Count > 0) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each dialog's yes re-enters Back with that flag cleared, so the online check runs first,
	/// then the local-player check, and teardown runs only once both pass or are skipped. Without
	/// an explicit scene, a remote client returns to the title scene and everyone else to challenge
	/// or match setup, chosen by challengeMode.
	/// </summary>
	private void Back (bool confirmOnline = true, bool confirmPlayerCount = true, string nextScene = "") {
		if (String.IsNullOrEmpty(nextScene)) {
			nextScene = NetManager.shared.IsRemoteClient() ? "TitleScene" : (GameState.shared.mods.challengeMode ? "ChallengeSetupScene" : "MatchSetupScene");
		}
		
		if (confirmOnline && NetManager.shared.IsOnline()) {
			DisableInput ();
			UIManager.ChoiceDialog (LocaleManager.Value ("notifications", "disconnectMatch" + (NetManager.shared.IsServer () ? "Server" : "Client") + "Title"), 
			                       LocaleManager.Value ("notifications", "disconnectMatch" + (NetManager.shared.IsServer () ? "Server" : "Client") + "Message"),
			                       LocaleManager.Value ("ui", "yes"),
					                       delegate {
						UIManager.DismissAllNotices ();
						Back (false, confirmPlayerCount, nextScene);
					},
					                       LocaleManager.Value ("ui", "cancel"),
					                       delegate {
						EnableInput ();
					},
					                       UIIconType.Warning);
			return;
		}
		
		if (confirmPlayerCount && GameState.shared.LocalPlayers().Count > 0) {
			DisableInput();
			UIManager.ChoiceDialog(LocaleManager.Value("notifications", "exitMatchTitle"), 
			                       LocaleManager.Value("notifications", "exitMatchMessage"),
			                       LocaleManager.Value("ui", "yes"),
			                       delegate {
								UIManager.DismissAllNotices();
				  				Back(confirmOnline, false, nextScene);
			       				},
			                       LocaleManager.Value("ui", "cancel"),
			                       delegate {
								EnableInput();
			               		},
			                       UIIconType.Warning);
			return;
		}
		
		// Delists the match now, and stops discovery, client, remote connections and host only
		// after the screen has transitioned out.
		DisableInput();
		NetManager.shared.ToggleMatchListed(false);
		UIManager.ScreenTransitionOut(delegate {
			NetManager.shared.discovery.StopDiscovery();
			((NetworkManager) NetManager.shared).StopClient();
			NetManager.shared.DisconnectRemoteConnections();
			((NetworkManager) NetManager.shared).StopHost();
			SetNextScene(nextScene, true);
			
		});
	}

	/// <summary>
	/// Host-side start: stops LAN discovery, tells clients to prepare, applies the same lockout
	/// locally and delists the match before adding any bots.
	/// </summary>
	private IEnumerator StartMatch () {
		AudioManager.Play(continueAudio);
		
		NetManager.shared.discovery.StopDiscovery();
		NetMessenger.shared.CallRpcPreparingMatch();
		NetServerPreparingMatchEvent(null);
		
		NetManager.shared.ToggleMatchListed(false);
		
		// add bots here
		if (GameState.shared.mods.numberOfBotsAllowed > 0) {
			int humanPlayers = GameState.shared.players.Count;
			// Bots fill free seats up to the mods limit, counting every current player; e.g. a
			// limit of 3 with 2 players adds 2 bots.
			int numberOfBotsToAdd = Mathf.Min(GameState.shared.mods.numberOfBotsAllowed, 4-humanPlayers);
			
			yield return halfSecondWait;
			
			for (int i=0; i < numberOfBotsToAdd; i++) {
				GameState.shared.AddPlayer(GameState.shared.FirstUnusedPlayerIndex(), QUAMEBEX.SIGPlayerType.Bot, NetManager.shared.GUIDForLocalConnection());
				// Each bot is synced on its own with a one-second pause after it, and one more
				// second passes before the start call.
				NetMessenger.shared.SyncPlayers();
				yield return halfSecondWait;
				yield return halfSecondWait;
			}
			
			yield return halfSecondWait;
			yield return halfSecondWait;
		}
		
		// Clients are told to start and are unreadied, then the host runs the same handler the
		// clients receive through the notification.
		NetMessenger.shared.CallRpcStartingMatch();
		NetManager.shared.UnreadyAllClients();
		NetServerStartingMatchEvent(null);
	}
	
	/// <summary>
	/// Shared by host and clients: locks input and stops assigning controllers once the match is
	/// being prepared.
	/// </summary>
	private void NetServerPreparingMatchEvent (Hashtable data) {
		DisableInput();
		ControllerManager.shared.DeactivateAssigner();
	}
	
	private void NetServerStartingMatchEvent (Hashtable data) {
		// A peer whose own connection GUID owns no players gets the disconnect dialog instead of
		// loading the match.
		if (GameState.shared.PlayerIndexesForConnectionGUID(NetManager.shared.GUID()).Length == 0) {
			NetClientDisconnected(null);
			return;
		}
		
		GameState.shared.nextScene = "MatchScene";
		// Replays go straight to MatchScene; otherwise the interstitial scene loads first, with
		// MatchScene stored as the next scene.
		SetNextScene(GameState.shared.playingAgain ? GameState.shared.nextScene : "InterstitialScene", false);
	}
}

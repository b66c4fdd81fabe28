/*
 * Runs one match in this scene, from loading through the rounds to leaving. Awake makes the first
 * instance the shared singleton and registers EventManager listeners. After that, control moves
 * through those events and the GameModeRules callbacks. Once all players exist, spawn points,
 * scores and the first round are set up, and matchState goes to ReadyingUp. When every ready
 * indicator reports ready, a one-second Invoke chain counts down into RoundActive, during which
 * Update hands control to rules.UpdateState. The rules' round-over and match-over callbacks lead
 * to slow motion, an optional replay and post-round info. From there either the next round starts
 * or match results and stats are recorded.
 */
using DG.Tweening;
//
//  MatchSceneController.cs
//  SIG – Unity 5 Project
//
//  matchState changes based on actions that happen while a match is active
//  in this scene. Some state changes occur automatically (eg. RoundCountdown
//  ending kicks the state into RoundActive). associated functionalities live
//  primarily on GameModeRules instances, ie. not in this classes Update.
//

using UnityEngine;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using System;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MatchSceneController : MonoBehaviour {
	/// <summary>
	/// Set only by the first instance to run Awake. Any later instance skips all setup, including
	/// listener registration.
	/// </summary>
	public static MatchSceneController shared;

	/// <summary>
	/// Copied into currentCountDown each time all players are ready. With 3, RoundCountDown shows
	/// 3, 2 and 1 one second apart, then the round-start message.
	/// </summary>
	public int roundCountdown = 3;

	public Text gameModeMessage;

	public CharacterDialog characterDialog;
	public PostRoundInfo postRoundInfo;
	public PostMatchInfo postMatchInfo;
	public ChallengeResultsInfo challengeResultsInfo;
	public GameObject matchInfoPanel;
	public Text gameTypeLabel;
	public Text mapLabel;

	public PauseMenu pauseMenu;

	public AudioEvent countdownAudio;
	public AudioEvent roundStartAudio;

	public ReadyIndicator readyIndicatorPrefab;
	public GameObject messengerPrefab;

	public AudioEvent skipInfoAudio;
	public AudioEvent matchOverAudio;

	public CanvasGroup endIndicator;
	public Canvas bigMessageCanvas;

	// state ---
	[HideInInspector] public QUAMEBEX.MatchState matchState;

	/// <summary>
	/// InitMatch sets this to 0 and ResetRound increments it straight after, so the first round is
	/// 1.
	/// </summary>
	[HideInInspector] public int currentRound;

	CameraControls cameraControls;
	ScreenRecorder screenRecorder;

	/// <summary>
	/// Spawn positions collected from the players and sorted with a ClockwiseComparer centred at
	/// Vector3.zero. ReassignSpawnPoints and ShuffleSpawnPositions both rely on this order.
	/// </summary>
	List<Vector3> spawnPoints = new List<Vector3>();
	/// <summary>
	/// Counts down from roundCountdown, once per RoundCountDown call.
	/// </summary>
	int currentCountDown;
	/// <summary>
	/// Filled from ReadyIndicatorCreatedEvent, not at instantiation, because the server spawns the
	/// indicators over the network.
	/// </summary>
	List<ReadyIndicator> readyIndicators;
	PlanetInfo planetInfo;
	/// <summary>
	/// True until the first ResetPlayers, which skips Spawn for that first round only.
	/// </summary>
	bool initialSpawn;
	/// <summary>
	/// Counts powerups activated by local players only. It is reported to achievements in LogStats.
	/// </summary>
	int powerupsCollected;
	PlayerController lastPlayerKilled;
	/// <summary>
	/// ChangeMap may switch this to "MatchScene" in challenge mode. ExitMatch compares against it
	/// to decide whether to ask for confirmation.
	/// </summary>
	string playAgainScene = "PlayerSetupScene";
	/// <summary>
	/// Lets PlayMusicForPlanet receive true only at the first round start.
	/// </summary>
	bool playNewMusic;

	/// <summary>
	/// Keyed by connection GUID. Only the server fills it with entries; on clients it stays empty.
	/// </summary>
	Dictionary<string, bool> readyConnections;

	/// <summary>
	/// WaitForSeconds objects are cached and reused by every coroutine. Four quarter-second waits
	/// make one second of scaled time.
	/// </summary>
	WaitForSeconds quarterSecondWait;
	WaitForSeconds tickWait;

	/// <summary>
	/// Stays null until RulesCreatedEvent arrives. Most methods use it without a null check, so
	/// they depend on that event having come first.
	/// </summary>
	public GameModeRules rules {
		get; private set;
	}

	/// <summary>
	/// Once true, Update stops handling input and driving the rules.
	/// </summary>
	bool isExiting;

	/// <summary>
	/// Challenge results stored before this match. LogStats merges the new result into it.
	/// </summary>
	ChallengeData oldChallengeData;
	ChallengeData newChallengeData;
	/// <summary>
	/// Captured before play so LogStats can tell whether this match was the one that completed the
	/// skill level.
	/// </summary>
	bool challengeSkillComplete;

	// --- state

	// Awake runs when scene has loaded
	void Awake() {
		if (shared == null) {
			shared = this;

			// Fades out the current music. Planet music starts later, at the first round start.
			MusicManager.shared.FadeOut(5f);

			// Assumes the main camera has a parent holding a ScreenRecorder somewhere below it.
			screenRecorder = Camera.main.transform.parent.GetComponentInChildren<ScreenRecorder>();
			cameraControls = Camera.main.GetComponent<CameraControls>();

			// A negative mode index means no mode was chosen. SetupQuickMatch must fill it in
			// before CurrentGameMode is read below.
			if (GameState.shared.mods.selectedGameMode < 0) {
				GameState.shared.SetupQuickMatch();
			}

			quarterSecondWait = new WaitForSeconds(0.25f);
			tickWait = new WaitForSeconds(0.05f);

			readyConnections = new Dictionary<string, bool>();
			// On the server this adds one false entry per active connection.
			ResetReadyConnections();

			matchState = QUAMEBEX.MatchState.Loading;
			readyIndicators = new List<ReadyIndicator>();

			// Restores normal speed, since LastMomentCoroutine changes timeScale.
			Time.timeScale = 1f;
			gameModeMessage.text = string.Empty;
			currentRound = 0;
			initialSpawn = true;

			gameTypeLabel.text = DataManager.shared.CurrentGameMode.Title(GameState.shared.mods.challengeMode).ToUpper();
			// Produces "planet / map"; challenge mode appends " / skill".
			mapLabel.text = string.Format("{0} / {1}", Tools.GetPlanetForMap(GameState.shared.mapInfo).Title(), GameState.shared.mapInfo.title);
			if (GameState.shared.mods.challengeMode) {
				mapLabel.text += string.Format(" / {0}", DataManager.shared.TitleForBotSkill(GameState.shared.mods.botSkill));
			}

			planetInfo = Tools.GetPlanetForMap(GameState.shared.mapInfo);

			powerupsCollected = 0;

			playNewMusic = true;

			if (GameState.shared.mods.challengeMode) {
				oldChallengeData = DataManager.shared.ChallengeDataForMap(GameState.shared.mapInfo, GameState.shared.mods.botSkill);
				newChallengeData = new ChallengeData();
				// ChallengePercentageComplete returning 1 or more means every challenge at this
				// skill level on this planet was already done.
				challengeSkillComplete = DataManager.shared.ChallengePercentageComplete(GameState.shared.mods.botSkill, planetInfo) >= 1f;
			}

			// register EventManager callback events
			EventManager.shared.StartListening(this, Notifications.AllPlayersCreatedEvent, AllPlayersCreatedEvent);
			// Each handler below is called by EventManager with a Hashtable payload, or with null
			// where noted.
			EventManager.shared.StartListening(this, Notifications.PlayerCreatedEvent, PlayerCreatedEvent);
			EventManager.shared.StartListening(this, Notifications.PlayerReadyEvent, PlayerReadyEvent);
			EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent);
			EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);
			EventManager.shared.StartListening(this, Notifications.ReadyIndicatorCreatedEvent, ReadyIndicatorCreatedEvent);
			EventManager.shared.StartListening(this, Notifications.PostRoundInfoCompleteEvent, PostRoundInfoCompleteEvent);
			EventManager.shared.StartListening(this, Notifications.ReplayStartedEvent, ReplayStartedEvent);
			EventManager.shared.StartListening(this, Notifications.ReplayExportStartedEvent, ReplayExportStartedEvent);
			EventManager.shared.StartListening(this, Notifications.ReplayFinishedEvent, ReplayFinishedEvent);
			EventManager.shared.StartListening(this, Notifications.PowerupActivatedEvent, PowerupActivatedEvent);
			EventManager.shared.StartListening(this, Notifications.RulesCreatedEvent, RulesCreatedEvent);
			EventManager.shared.StartListening(this, Notifications.NetClientDisconnectedEvent, NetClientDisconnected);
			EventManager.shared.StartListening(this, Notifications.NetChangeMapEvent, NetChangeMapEvent);
			EventManager.shared.StartListening(this, Notifications.NetNextRoundEvent, NetNextRoundEvent);

			// Only the server tracks clients leaving the match.
			if (NetManager.shared.IsServer()) {
				EventManager.shared.StartListening(this, Notifications.NetServerClientDisconnectedEvent, NetServerClientDisconnected);
			}
		}
	}

	void Start() {
		GameState.shared.TrackStats();

		// Input stays off, and master overrides stay visible, until a round's countdown releases
		// them.
		GameState.shared.EnableInputForPlayers(false);
		GameState.shared.EnableVisibleMasterOverrideForPlayers(true);

		// server spawns objects and syncs the client version
		if (NetManager.shared.IsServer()) {
			// Only the server creates the rules and messenger objects. NetworkServer.Spawn copies
			// them to clients.
			GameObject rulesGameObject = Instantiate(DataManager.shared.CurrentGameMode.rulesObject);
			NetworkServer.Spawn(rulesGameObject);

			GameObject messengerGameObject = Instantiate(messengerPrefab);
			NetworkServer.Spawn(messengerGameObject);
		}

		UIManager.ScreenFadeIn();

		// Loads the map's scene. ResetMap later finds its "Map Container" object by name.
		CommonSceneController.shared.LoadMap(GameState.shared.mapInfo.scene);
	}

	void RulesCreatedEvent(Hashtable data) {
		rules = (GameModeRules)data["rules"];

		// These three rules callbacks are the only way round and match ends reach this controller.
		rules.OnRoundOver += OnRoundOver;
		rules.OnMatchOver += OnMatchOver;
		rules.OnRespawnPlayer += OnRespawnPlayer;
	}

	/// <summary>
	/// Zeroes every player's score along with the round and powerup counters.
	/// AllPlayersCreatedEvent then calls ResetRound, which raises the round to 1.
	/// </summary>
	void InitMatch() {
		// reset scores
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			GameState.shared.players[i].playerController.score = 0;
		}

		currentRound = 0;
		powerupsCollected = 0;
	}

	void OnDisable() {
		// Removes the handlers added in RulesCreatedEvent.
		rules.OnRoundOver -= OnRoundOver;
		rules.OnMatchOver -= OnMatchOver;
		rules.OnRespawnPlayer -= OnRespawnPlayer;
	}

	// ------------------------------------------- NetManager events

	void NetServerClientDisconnected(Hashtable data) {
		string connectionGUID = (string)data["connectionGUID"];

		DebugManager.LOG_NET("client disconnected: {0}", connectionGUID);

		// Tells clients which connection left, and whether it owned any players, before those
		// players are removed.
		NetMessenger.shared.CallRpcClientDisconnected(connectionGUID, GameState.shared.PlayerIndexesForConnectionGUID(connectionGUID).Length > 0);

		GameState.shared.RemovePlayersForConnectionGUID(connectionGUID);
		// Sends the shortened player list to the clients.
		NetMessenger.shared.SyncPlayers();

		// Ends the match when the KEEPMATCHALIVE feature is off, or when one player or none is
		// left. Otherwise play continues without the removed players.
		if (!Constants.FEATURES[QUAMEBEX.Features.KEEPMATCHALIVE] || GameState.shared.players.Count <= 1) {
			// terminate the match after the client is removed from the match
			NetManager.shared.StopClient();
			NetManager.shared.StopHost();
			// The dialog has only an OK button, which exits to the title with no further
			// confirmation.
			UIManager.ChoiceDialog(LocaleManager.Value("notifications", "serverClientDisconnectedTitle"), LocaleManager.Value("notifications", "serverClientDisconnectedMessage"), null, null, LocaleManager.Value("ui", "ok"), delegate {
				ExitMatchConfirm(false, "TitleScene");
			}, UIIconType.Error);
		}
	}

	void NetClientDisconnected(Hashtable data) {
		// Called on a client that lost its server connection. The match cannot continue, so
		// networking is stopped and the player is sent to the title.
		NetManager.shared.StopClient();
		NetManager.shared.StopHost();
		UIManager.ChoiceDialog(LocaleManager.Value("notifications", "clientDisconnectedTitle"), LocaleManager.Value("notifications", "clientDisconnectedMessage"), null, null, LocaleManager.Value("ui", "ok"), delegate {
			ExitMatchConfirm(false, "TitleScene");
		}, UIIconType.Error);
	}

	public void PlayerRemovedEvent(Hashtable data) {
		QUAMEBEX.PlayerIndex playerIndex = (QUAMEBEX.PlayerIndex)data["playerIndex"];

		// Walks backwards so RemoveAt does not skip the entry after a removed one.
		for (int i = readyIndicators.Count - 1; i >= 0; i--) {
			if (readyIndicators[i].playerIndex == playerIndex) {
				Destroy(readyIndicators[i].gameObject);
				readyIndicators.RemoveAt(i);
			}
		}

		// Hands out spawn points again to the remaining players.
		ReassignSpawnPoints();

		switch (matchState) {
			// While readying up, fewer players may now mean everyone left is ready. So readiness
			// is checked again, with a null payload.
			case QUAMEBEX.MatchState.ReadyingUp:
				PlayerReadyEvent(null);
				break;
		}
	}

	// -------------------------------------------- confirmations

	void Pause() {
		// Online matches are never paused. Offline matches pause only while readying up, counting
		// down or playing, and not while a choice dialog is open.
		if (NetManager.shared.IsOnline()) {
			return;
		}
		if (matchState != QUAMEBEX.MatchState.ReadyingUp && matchState != QUAMEBEX.MatchState.RoundCountdown && matchState != QUAMEBEX.MatchState.RoundActive) {
			return;
		}
		if (UIManager.ChoiceDialogOnscreen()) {
			return;
		}
		pauseMenu.Pause();
	}

	public void Unpause() {
		pauseMenu.Unpause();
	}

	// ------------------------------------ EventManager callbacks

	public void PowerupActivatedEvent(Hashtable data) {
		PlayerController playerController = (PlayerController)data["playerController"];
		// Only powerups from local players count towards the achievement stat.
		if (playerController != null && GameState.shared.PlayerForIndex(playerController.playerIndex).type == QUAMEBEX.SIGPlayerType.Local) {
			powerupsCollected++;
		}
	}

	public void PlayerCreatedEvent(Hashtable data) {
		// The server creates one indicator per player and gives the owning client authority over
		// it. The indicator reaches readyIndicators on every machine through
		// ReadyIndicatorCreatedEvent.
		if (NetManager.shared.IsServer()) {
			QUAMEBEX.PlayerIndex playerIndex = (QUAMEBEX.PlayerIndex)data["playerIndex"];
			SIGPlayer gamePlayer = GameState.shared.PlayerForIndex(playerIndex);
			ReadyIndicator readyIndicator = Instantiate(readyIndicatorPrefab);
			readyIndicator.NetworkplayerIndex = playerIndex;

			NetManager.shared.SpawnWithClientAuthority(readyIndicator.gameObject, gamePlayer.connectionGUID);
		}
	}

	// --------------------------------

	public void AllPlayersCreatedEvent(Hashtable data) {
		// Spawn points must be collected before ResetRound resets players to their spawn
		// positions.
		InitSpawnPoints();
		InitMatch();
		ResetRound();
	}

	void InitSpawnPoints() {
		spawnPoints.Clear();
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			spawnPoints.Add(GameState.shared.players[i].playerController.spawnPosition);
		}
		spawnPoints.Sort(new ClockwiseComparer(Vector3.zero));
	}

	/// <summary>
	/// Gives out spawn points greedily. Player 0 takes the first sorted point. Each later player
	/// takes the remaining point farthest from the previous player's spawnPosition. For example,
	/// with points A, B, C and D, player 0 gets A and player 1 gets whichever of B, C and D lies
	/// farthest from A. newSpawnPoints is the spawnPoints list itself, so the removals empty it.
	/// InitSpawnPoints then rebuilds it from the players' new positions.
	/// </summary>
	void ReassignSpawnPoints() {
		List<Vector3> newSpawnPoints = spawnPoints;
		GameState.shared.players[0].playerController.SetSpawnPosition(newSpawnPoints[0]);
		newSpawnPoints.RemoveAt(0);
		for (int i = 1; i < GameState.shared.players.Count; i++) {
			newSpawnPoints = newSpawnPoints.OrderBy(sp => Vector3.Distance(GameState.shared.players[i - 1].playerController.spawnPosition, sp)).ToList();
			GameState.shared.players[i].playerController.SetSpawnPosition(newSpawnPoints.Last());
			newSpawnPoints.RemoveAt(newSpawnPoints.Count - 1);
		}
		InitSpawnPoints();
	}

	/// <summary>
	/// Server only. Changes each player's spawn between rounds, and is called from
	/// ShowPostRoundInfo.
	/// </summary>
	void ShuffleSpawnPositions() {
		if (!NetManager.shared.IsServer()) {
			return;
		}

		int index = 0;

		PlayerController playerController;
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			playerController = GameState.shared.players[i].playerController;
			index = spawnPoints.IndexOf(playerController.spawnPosition);
			// Moves each player to the next entry in the sorted list, with the index kept in range
			// by Wrap's bounds of 0 and Count - 1.
			playerController.SetSpawnPosition(spawnPoints[(index + 1).Wrap(0, spawnPoints.Count - 1)]);
		}
	}

	public void ReadyIndicatorCreatedEvent(Hashtable data) {
        readyIndicators.Add((ReadyIndicator)data["readyIndicator"]);
	}

	/// <summary>
	/// Always asks first with Exit and Cancel buttons, then goes straight to the exit path on Exit.
	/// </summary>
	public void ExitMatchConfirm(string exitScene = "TitleScene") {
		UIManager.ChoiceDialog(LocaleManager.Value("notifications", "exitMatchTitle"), LocaleManager.Value("notifications", "exitMatchMessage"), LocaleManager.Value("ui", "exit"), delegate {
			ExitMatchConfirm(false, exitScene);
		}, LocaleManager.Value("ui", "cancel"),
		null, UIIconType.Warning);
	}

	public void ExitToMatchSetup() {
		// Returns to the setup scene that matches the mode: challenge or normal.
		ExitMatchConfirm(GameState.shared.mods.challengeMode ? "ChallengeSetupScene" : "MatchSetupScene");
	}

	/// <summary>
	/// Asks for disconnect confirmation only when online and not heading to the play-again scene.
	/// </summary>
	public void ExitMatch(string exitScene = "TitleScene") {
		ExitMatchConfirm(NetManager.shared.IsOnline() && exitScene != playAgainScene, exitScene);
	}

	/// <summary>
	/// With confirm true, shows a server- or client-specific disconnect prompt, and the Yes button
	/// calls back here with confirm false. Cancel returns selection to the post-match UI.
	/// </summary>
	public void ExitMatchConfirm(bool confirm = true, string exitScene = "TitleScene") {
		if (confirm) {
			UIManager.ChoiceDialog(LocaleManager.Value("notifications", "disconnectMatch" + (NetManager.shared.IsServer() ? "Server" : "Client") + "Title"), LocaleManager.Value("notifications", "disconnectMatch" + (NetManager.shared.IsServer() ? "Server" : "Client") + "Message"), LocaleManager.Value("ui", "yes"), delegate {
				UIManager.DismissAllNotices();
				ExitMatchConfirm(false, exitScene);
			}, LocaleManager.Value("ui", "cancel"), delegate {
				postMatchInfo.SelectFirstSelected();
			}, UIIconType.Warning);
			return;
		}

		// Raised before anything else so listeners learn of the exit first.
		EventManager.shared.TriggerEvent(Notifications.ExitingMatchEvent);

		// Clears any pause before the exit coroutine runs.
		Unpause();

		GameState.shared.nextScene = exitScene;

		StartCoroutine(ExitMatchCoroutine());
	}

	/// <summary>
	/// Stops the match loop and any pending countdown step, so a round cannot start during the
	/// transition.
	/// </summary>
	IEnumerator ExitMatchCoroutine() {
		isExiting = true;

		CancelInvoke("RoundCountDown");

		UIManager.ScreenTransitionOut(delegate {
            // Networking is shut down only when going to the title. Play-again keeps the session
            // alive.
            if (GameState.shared.nextScene == "TitleScene") {
                NetManager.shared.StopClient();
                NetManager.shared.StopHost();
            }
        });

        // Clients wait one extra second before fading audio.
        if (!NetManager.shared.IsServer()) {
            yield return quarterSecondWait;
            yield return quarterSecondWait;
            yield return quarterSecondWait;
            yield return quarterSecondWait;
        }

		if (GameState.shared.nextScene == playAgainScene) {
			MusicManager.shared.FadeOut(3f);
		}

		var soundbeds = FindObjectsOfType(typeof(Soundbed));
		for (int i = 0; i < soundbeds.Length; i++) {
			(soundbeds[i] as Soundbed).FadeOut(3f);
		}

		// Three seconds for the fades, so the server loads the next scene about three seconds in
		// and clients about four. nextScene stays in GameState for the scene loaded here.
		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;

		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;

		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;

		SceneManager.LoadScene("AchievementsEarnedScene");
	}

	/// <summary>
	/// Starts each round, the first one included. The order matters: rules reset first, then
	/// indicators are shown, then players reset to ReadyingUp, then the map is reset.
	/// </summary>
	void ResetRound() {
		currentRound++;

		if (rules != null) {
			rules.ResetRound();

			if (gameModeMessage != null) {
				gameModeMessage.text = rules.globalMessage;
			}
		}

		ShowReadyIndicators(true);

		ResetPlayers();
		ResetMap();
	}

	/// <summary>
	/// Restores each player's per-round setup: health, score cap, default weapon, ability and spawn
	/// target.
	/// </summary>
	void ResetPlayers() {
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			PlayerController playerController = GameState.shared.players[i].playerController;

			if (playerController == null) {
				continue;
			}

			playerController.mortality.initialHealth = Constants.PLAYER_HEALTH;

			playerController.gameObject.SetActive(true);
			// Modes with highScoreProgress get -1 as the cap. Other modes use the match modifier.
			playerController.scoreCap = DataManager.shared.CurrentGameMode.highScoreProgress ? -1f : GameState.shared.mods.modifier;
			playerController.SetWeapon(DataManager.shared.normalWeapon);
			playerController.abilityEnabled = GameState.shared.mods.abilitiesOn;
			playerController.dropsMarkers = false;
			playerController.NetworknextSpawnPosition = playerController.spawnPosition;

			if (rules != null) {
				rules.ResetPlayer(playerController);
			}

			if (!initialSpawn) {
				// Players are not spawned here on the first round, only on later ones.
				playerController.Spawn(false);
			}
		}

		initialSpawn = false;

		// Players wait in ReadyingUp with input off until all ready indicators report ready.
		matchState = QUAMEBEX.MatchState.ReadyingUp;
		GameState.shared.EnableInputForPlayers(false);
		GameState.shared.EnableVisibleMasterOverrideForPlayers(true);
	}

	void ResetMap() {
		ScreenEffects.shared.Hiccup(0.25f);

		// The loaded map must contain an object named "Map Container" with a MapInformation
		// component. Otherwise this line throws.
		GameObject mapContainer = GameObject.Find("Map Container");
		EventManager.shared.TriggerEvent(Notifications.MapResetEvent, new Hashtable() {
			{ "mapContainer", mapContainer },
			{ "mapInfo", mapContainer.GetComponent<MapInformation>().mapInfo }
		});
	}

	void ShowReadyIndicators(bool show) {
		for (int i = 0; i < readyIndicators.Count; i++) {
			if (readyIndicators[i] != null) {
				readyIndicators[i].SetEnabled(show);
			}
		}
	}

	void AllPlayersReady() {
		ShowReadyIndicators(false);
		RoundCountDown();
	}

	/// <summary>
	/// The payload is ignored, so PlayerRemovedEvent can pass null. The IsInvoking check stops
	/// several ready events within the one-second delay from scheduling more than one countdown.
	/// </summary>
	public void PlayerReadyEvent(Hashtable data) {
		int playersReady = readyIndicators.Where(ri => ri.ready).Count();
		if (playersReady >= GameState.shared.players.Count && !IsInvoking("AllPlayersReady")) {
			currentCountDown = roundCountdown;
			Invoke("AllPlayersReady", 1f);
		}
	}

	void EndOfRound() {
		// Shows a replay of the winner when the player allows replays and the mode supports them.
		// Otherwise it goes straight to post-round info.
		if (PreferencesManager.GetBool(PreferencesManager.replays) && DataManager.shared.CurrentGameMode.showsReplays) {
            screenRecorder.StartReplay(rules.Winner());
        }
        else {
			ReplayFinishedEvent(null);
		}
	}

	void NetChangeMapEvent(Hashtable data) {
		// Clears every client's ready state, then leaves for the play-again scene with no
		// confirmation.
		NetManager.shared.UnreadyAllClients();
		ExitMatch(playAgainScene);
	}

	public void ChangeMap() {
		EventSystem.current.SetSelectedGameObject(null);

		// Challenge mode replays the match scene directly, instead of going back to player setup.
		playAgainScene = GameState.shared.mods.challengeMode ? "MatchScene" : playAgainScene;
		GameState.shared.nextScene = playAgainScene;
		GameState.shared.playingAgain = true;
		NetManager.shared.SendSignal(QUAMEBEX.NetMessages.playAgain);

		characterDialog.Hide();

		if (NetManager.shared.IsServer()) {
			// Only the server waits for everyone and then triggers the map change.
			StartCoroutine("PrepareToChangeMap");
		}
	}

	/// <summary>
	/// Checks every quarter second until every player's playAgain flag is set; there is no time
	/// limit. It then re-randomizes characters and pushes mods, players and the map change to the
	/// clients.
	/// </summary>
	IEnumerator PrepareToChangeMap() {
        bool allWantToPlayAgain = false;

        while (!allWantToPlayAgain) {
            yield return quarterSecondWait;
			allWantToPlayAgain = true;
			for (int i = 0; i < GameState.shared.players.Count; i++) {
				if (!GameState.shared.players[i].playerController.playAgain) {
					allWantToPlayAgain = false;
					break;
				}
			}
		}

		GameState.shared.RandomizeCharacters(false, true);
		NetMessenger.shared.CallRpcSyncGameState(GameState.shared.mods);

		NetMessenger.shared.SyncPlayers();
		NetMessenger.shared.CallRpcChangeMap();
	}

	void ReplayStartedEvent(Hashtable data) {
		NetManager.shared.SendSignal(QUAMEBEX.NetMessages.watchingReplay);
	}

	void ReplayExportStartedEvent(Hashtable data) {
		NetManager.shared.SendSignal(QUAMEBEX.NetMessages.exportingReplay);
	}

	public void ReplayFinishedEvent(Hashtable data) {
		ScreenEffects.shared.Hiccup(0.25f);
        ShowPostRoundInfo();
	}

	/// <summary>
	/// Spawn positions are shuffled before the next round's ResetPlayers uses them.
	/// </summary>
	void ShowPostRoundInfo() {
		ShuffleSpawnPositions();

		NetManager.shared.SendSignal(QUAMEBEX.NetMessages.postRoundInfo);

		matchInfoPanel.GetComponent<Transitioner>().Transition(true);

		// The dialog can be skipped only once the round or match is over, matching the skip input
		// in HandleInput.
		characterDialog.SetSkippable(matchState == QUAMEBEX.MatchState.RoundOver || matchState == QUAMEBEX.MatchState.MatchOver);
		characterDialog.Show(rules.Winner());
		postRoundInfo.Show();
	}

	/// <summary>
	/// At match end this shows final results, plus challenge results in challenge mode. Otherwise
	/// it signals readiness and hides the panel, and the next round waits for NetNextRoundEvent.
	/// </summary>
	public void PostRoundInfoCompleteEvent(Hashtable data) {
		postRoundInfo.Hide();

		if (matchState == QUAMEBEX.MatchState.MatchOver) {
			postMatchInfo.Show(rules.Winner());
			if (GameState.shared.mods.challengeMode) {
				challengeResultsInfo.UpdateUI(oldChallengeData, newChallengeData);
			}
		} else {
			NetManager.shared.SendSignal(QUAMEBEX.NetMessages.readyForNextRound);
			matchInfoPanel.GetComponent<Transitioner>().Transition(false);
		}

		characterDialog.Hide();
	}

	void ResetReadyConnections() {
        readyConnections.Clear();
        if (NetManager.shared.IsServer()) {
            List<NetworkConnection> connections = NetManager.shared.ActiveConnections();
            for (int i = 0; i < connections.Count; i++) {
				readyConnections[NetManager.shared.GUIDForConnection(connections[i].connectionId)] = false;
            }
        }
	}

	public void SetConnectionReady(string connectionGUID, bool isReady) {
		readyConnections[connectionGUID] = isReady;
	}

	/// <summary>
	/// True only when the count of ready entries equals the active connection count. For example, 2
	/// ready out of 3 connections gives false.
	/// </summary>
	public bool AllConnectionsReady() {
		return readyConnections.Where(c => c.Value == true).Count() == NetManager.shared.ActiveConnections().Count();
	}

	/// <summary>
	/// Clears connection readiness before each new round.
	/// </summary>
	public void NetNextRoundEvent(Hashtable data) {
		ResetReadyConnections();
		ResetRound();
	}

	/// <summary>
	/// Calls itself through Invoke once a second until currentCountDown reaches 0. With
	/// roundCountdown 3 and headstart on, the first call has 3 &gt; 2, so indicators are shown. The
	/// calls after that hide them. "3", "2" and "1" appear, and the fourth call starts the round
	/// three seconds after the first. With headstart off, indicators stay visible for the whole
	/// countdown.
	/// </summary>
	public void RoundCountDown() {
		matchState = QUAMEBEX.MatchState.RoundCountdown;
		int showIndicatorsCountdown = 2;

		GameState.shared.EnableInputForPlayers(false, false, GameState.shared.mods.headstartOn);
		CommonSceneController.shared.ShowIndicatorsForPlayers(!GameState.shared.mods.headstartOn || currentCountDown > showIndicatorsCountdown);
		GameState.shared.EnableVisibleMasterOverrideForPlayers(!GameState.shared.mods.headstartOn || currentCountDown > showIndicatorsCountdown);

		EventManager.shared.TriggerEvent(Notifications.RoundCountdownStartedEvent, new Hashtable());

		if (currentCountDown > 0) {
			UIManager.BigMessage(currentCountDown.ToString(), 1f, bigMessageCanvas);
			AudioManager.Play(countdownAudio);
			currentCountDown--;

			Invoke("RoundCountDown", 1f);
		} else {
			UIManager.BigMessage(LocaleManager.Value("ui", "roundStart").ToUpper(), 1f, bigMessageCanvas);
			AudioManager.Play(roundStartAudio);

			// The rules are told first, then the state becomes RoundActive and Update starts
			// driving them.
			rules.RoundStart();
			matchState = QUAMEBEX.MatchState.RoundActive;
			MusicManager.shared.PlayMusicForPlanet(planetInfo, playNewMusic);
			playNewMusic = false;

			GameState.shared.EnableInputForPlayers(true);
			GameState.shared.EnableVisibleMasterOverrideForPlayers(false);

            CommonSceneController.shared.ShowIndicatorsForPlayers(false);

			EventManager.shared.TriggerEvent(Notifications.RoundStartedEvent, new Hashtable());
		}
	}

	void OnRespawnPlayer(PlayerController playerController) {
		playerController.Respawn();
	}

	/// <summary>
	/// Counts as a challenge failure when there is no winner or the winner is a bot.
	/// </summary>
	bool WinnerIsBotOrNull() {
		return rules.Winner() == null || rules.Winner().IsBot();
	}

	// game loop ---

	// Update is called once per frame
	void Update() {
		// After exit has begun, nothing more is handled.
		if (isExiting) {
			return;
		}

		HandleInput();

		// Rules update only during RoundActive.
		if (matchState != QUAMEBEX.MatchState.RoundActive) {
			return;
		}

		rules.UpdateState();

		if (gameModeMessage != null) {
			gameModeMessage.text = rules.globalMessage;
		}
    }

	void HandleInput() {
		// Releasing Start or Escape pauses, except while paused or after a round or match has
		// ended.
		if (!GameState.shared.paused && matchState != QUAMEBEX.MatchState.RoundOver && matchState != QUAMEBEX.MatchState.MatchOver) {
			if (ControllerManager.shared.WasReleasedByAnyone("Start") || ControllerManager.shared.WasReleasedByAnyone("Escape")) {
				Pause();
			}
		}

		// After a round ends, a Fire press skips ahead: the first press finishes the character
		// dialog, the next finishes the post-round info. With no winner anyone can press. With a
		// local winner only that winner's controller counts. With a remote winner any local press
		// counts.
		if (matchState == QUAMEBEX.MatchState.RoundOver || matchState == QUAMEBEX.MatchState.MatchOver) {
			if (rules.Winner() == null && ControllerManager.shared.WasReleasedByAnyone("Fire")) {
				if (characterDialog.isOnscreen) {
					if (!characterDialog.IsComplete()) {
						AudioManager.Play(skipInfoAudio);
						characterDialog.Finish(true);
                    }
                    else if (!postRoundInfo.IsComplete()) {
						AudioManager.Play(skipInfoAudio);
						postRoundInfo.Finish(true);
					}
				}
			} else if (rules.Winner() != null &&
			          (ControllerManager.shared.PlayerForIndex(rules.Winner().playerIndex).GetButtonUp("Fire") ||
			          (rules.Winner() != null && !rules.Winner().IsLocal() && ControllerManager.shared.WasReleasedByAnyone("Fire")))) {
				if (characterDialog.isOnscreen) {
					if (!characterDialog.IsComplete()) {
						AudioManager.Play(skipInfoAudio);
						characterDialog.Finish(true);
                    }
                    else if (!postRoundInfo.IsComplete()) {
						AudioManager.Play(skipInfoAudio);
						postRoundInfo.Finish(true);
					}
				}
			}
		}

		// In an online match, once results are fully shown, Escape offers to disconnect to the
		// title.
		if (NetManager.shared.IsOnline() && matchState == QUAMEBEX.MatchState.MatchOver && !characterDialog.isOnscreen && postRoundInfo.IsComplete() && ControllerManager.shared.WasReleasedByAnyone("Escape")) {
			ExitMatchConfirm(true, "TitleScene");
		}
	}

	void OnRoundOver() {
		matchState = QUAMEBEX.MatchState.RoundOver;
		GameState.shared.EnableInputForPlayers(false);
		GameState.shared.EnableVisibleMasterOverrideForPlayers(true);

		// Zooms only in modes that ask for it, and only if someone was killed this round.
		if (DataManager.shared.CurrentGameMode.zoomCameraAtEnd && lastPlayerKilled != null) {
			cameraControls.ZoomToPoint(lastPlayerKilled.transform.position);
		}

		StartCoroutine(LastMomentCoroutine(LocaleManager.Value("ui", "roundOver").ToUpper()));
	}

	void OnMatchOver() {
		AudioManager.Play(matchOverAudio);
		matchState = QUAMEBEX.MatchState.MatchOver;
		GameState.shared.EnableInputForPlayers(false);
		GameState.shared.EnableVisibleMasterOverrideForPlayers(true);

		// Invoke uses scaled time, so during the slow motion below this takes longer than one real
		// second.
		Invoke("LogStats", 1f);

		string message = LocaleManager.Value("ui", "matchOver").ToUpper();
		if (GameState.shared.mods.challengeMode) {
			// Challenge matches say success or failure instead of the plain match-over text.
			message = LocaleManager.Value("ui", WinnerIsBotOrNull() ? "challengeFailure" : "challengeSuccess").ToUpper();
		}

		StartCoroutine(LastMomentCoroutine(message));
	}

	/// <summary>
	/// Flashes the end indicator, drops time to a tenth of normal speed, then raises it by 0.05 per
	/// tick. Each tick is a scaled 0.05-second wait, so normal speed returns after about eighteen
	/// ticks. The message follows one second later, and EndOfRound two seconds after that.
	/// </summary>
	IEnumerator LastMomentCoroutine(string message = "OVER!") {
		endIndicator.alpha = 1f;
		endIndicator.DOFade(0f, 0.25f);

		Time.timeScale = 0.1f;

		while (Time.timeScale < 1f) {
			Time.timeScale += 0.05f;
			yield return tickWait;
		}

		// Clamps the scale, since repeated float additions can overshoot 1.
		Time.timeScale = 1f;

		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;
		yield return quarterSecondWait;

		UIManager.BigMessage(message, 2f, bigMessageCanvas);

		Invoke("EndOfRound", 2f);
	}

	/// <summary>
	/// Records results once per match, after match over. The challenge part assumes
	/// oldChallengeData and newChallengeData were created in Awake.
	/// </summary>
	void LogStats() {
		Tools.TrackStat("MatchResults", new Dictionary<string, object>() {
			{ "Winner", (rules.Winner() != null ? rules.Winner().characterInfo.Title() : string.Empty) }
		});

		if (GameState.shared.mods.challengeMode) {
			newChallengeData.isComplete = !WinnerIsBotOrNull();
			// allKills means the winner's kill total was exactly three times the match modifier.
			newChallengeData.allKills = rules.Winner() != null && rules.Winner().matchStats.matchKills == 3 * GameState.shared.mods.modifier;
			// -1 marks time and shots as not recorded for a failed attempt.
			newChallengeData.timeTaken = newChallengeData.isComplete ? rules.liveMatchTime : -1f;
			newChallengeData.shotsFired = newChallengeData.isComplete ? rules.Winner().matchStats.matchShotsFired : -1;

			// Keeps the best record: completion flags are ORed, and time and shots take the
			// smaller value, with -1 meaning no earlier success. For example, an old time of 40
			// and a new time of 35 store 35. attemptsToSucceed stops growing once an earlier
			// attempt has succeeded.
			ChallengeData currentChallengeData = new ChallengeData() {
				isComplete = oldChallengeData.isComplete || newChallengeData.isComplete,
				allKills = oldChallengeData.allKills || newChallengeData.allKills,
				timeTaken = newChallengeData.isComplete ? (oldChallengeData.timeTaken < 0 ? newChallengeData.timeTaken : Mathf.Min(oldChallengeData.timeTaken, newChallengeData.timeTaken)) : oldChallengeData.timeTaken,
				shotsFired = newChallengeData.isComplete ? (oldChallengeData.shotsFired < 0 ? newChallengeData.shotsFired : Mathf.Min(oldChallengeData.shotsFired, newChallengeData.shotsFired)) : oldChallengeData.shotsFired,
				attempts = oldChallengeData.attempts + 1,
				attemptsToSucceed = oldChallengeData.attemptsToSucceed + (oldChallengeData.isComplete ? 0 : 1)
			};

			DataManager.shared.SetChallengeDataForMap(currentChallengeData, GameState.shared.mapInfo, GameState.shared.mods.botSkill);
			DataManager.shared.SaveChallengeData();

			Tools.TrackStat("ChallengeResults", new Dictionary<string, object>() {
				{ "Difficulty", GameState.shared.mods.botSkill },
				{ "Succeeded", newChallengeData.isComplete },
				{ "Planet", GameState.shared.mods.SelectedPlanetNameForStats() },
				{ "Map", GameState.shared.mods.SelectedMapNameForStats() }
			});

			// Announces a map that is completed for the first time, unless it is the planet's last
			// map.
			if (!oldChallengeData.isComplete && newChallengeData.isComplete && GameState.shared.mods.selectedMapIndex < Tools.GetMapsForPlanet(planetInfo).Count() - 1) {
				UIManager.Notice(LocaleManager.Value("notifications", "challengeMapCompleteTitle"), string.Format(LocaleManager.Value("notifications", "challengeMapCompleteMessage"), planetInfo.Title(false), DataManager.shared.TitleForBotSkill(GameState.shared.mods.botSkill)), UIIconType.Complete);
			}

			// Announces the first time every challenge at this skill level on this planet is done,
			// unless this is already the highest skill.
			if (!challengeSkillComplete && DataManager.shared.ChallengePercentageComplete(GameState.shared.mods.botSkill, planetInfo) >= 1f && GameState.shared.mods.botSkill < Constants.MAX_BOT_SKILL) {
				UIManager.Notice(LocaleManager.Value("notifications", "challengeSkillCompleteTitle"), string.Format(LocaleManager.Value("notifications", "challengeSkillCompleteMessage"), DataManager.shared.TitleForBotSkill(GameState.shared.mods.botSkill), planetInfo.Title(false)), UIIconType.Complete);
			}
		}

		AchievementsManager.shared.IncrementStat(AchievementConditionType.MatchesPlayed, 1);
		AchievementsManager.shared.IncrementStat(AchievementConditionType.PlanetsPlayed, planetInfo.GUID);
		AchievementsManager.shared.IncrementStat(AchievementConditionType.MapsPlayed, GameState.shared.mapInfo.GUID);
		AchievementsManager.shared.IncrementStat(AchievementConditionType.ModesPlayed, DataManager.shared.CurrentGameMode.GUID);
		AchievementsManager.shared.IncrementStat(AchievementConditionType.PowerupsCollected, powerupsCollected);

		if (NetManager.shared.IsOnline()) {
			AchievementsManager.shared.IncrementStat(AchievementConditionType.OnlineMatchesPlayed, 1);
			// Adds a win only when the winner is a local player.
			AchievementsManager.shared.IncrementStat(AchievementConditionType.OnlineWins, rules.Winner() != null && rules.Winner().IsLocal() ? 1 : 0);

			int onlineMatchesPlayed = AchievementsManager.shared.stats[AchievementConditionType.OnlineMatchesPlayed].Value();
			int onlineWins = AchievementsManager.shared.stats[AchievementConditionType.OnlineWins].Value();
			// Losses are derived, not counted. For example, 10 online matches with 4 wins store 6.
			AchievementsManager.shared.SetStat(AchievementConditionType.OnlineLosses, onlineMatchesPlayed - onlineWins);
		}

		int totalSteps = 0;
		int totalShotsFired = 0;

		// Steps and shots are summed over local players only. Each local character is counted as
		// used.
		List<SIGPlayer> localPlayers = GameState.shared.LocalPlayers();
		for (int i = 0; i < localPlayers.Count; i++) {
			totalSteps += localPlayers[i].playerController.matchStats.matchSteps;
			totalShotsFired += localPlayers[i].playerController.matchStats.matchShotsFired;
			AchievementsManager.shared.IncrementStat(AchievementConditionType.CharactersUsed, localPlayers[i].characterInfo.GUID);
		}
		AchievementsManager.shared.IncrementStat(AchievementConditionType.StepsTaken, totalSteps);
		AchievementsManager.shared.IncrementStat(AchievementConditionType.ShotsFired, totalShotsFired);

		AchievementsManager.shared.CheckAndSave();
	}

	public void PlayerKilledEvent(Hashtable data) {
		// Kills are ignored outside an active round. lastPlayerKilled feeds the round-end camera
		// zoom.
		if (matchState != QUAMEBEX.MatchState.RoundActive) {
			return;
		}
		lastPlayerKilled = (PlayerController)data["playerController"];
		rules.PlayerKilledEvent(data);
	}
}

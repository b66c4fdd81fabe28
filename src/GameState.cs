/*
 * A single persistent instance holds the match setup: the chosen mods, the current and last map,
 * and the roster of SIGPlayer entries keyed by PlayerIndex. Adding or removing a player reassigns
 * controllers and raises notifications, and character selection cycles through the data manager's
 * character list, optionally skipping characters already held. After a scene loads,
 * PlayerCreatedEvent links each spawned PlayerController to its roster entry and counts them until
 * the roster is covered, then announces that all players exist. The score, kill and spawn queries
 * read those linked controllers, so several of them assume every player already has one.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using DORVOMEX;
using QUAMEBEX;

public class GameState : MonoBehaviour {
	/// <summary>
	/// Set by the first instance to wake; any later instance destroys its own GameObject in Awake.
	/// </summary>
	public static GameState shared;
	public bool useLastMatchSettings;
	public bool playingAgain;

	public MapInfo mapInfo;
	[HideInInspector]
	public MapInfo lastMapInfo;
	
	public Mods mods;

	public string nextScene;
	
	public List<SIGPlayer> players;

	public AudioMixerSnapshot pausedSnapshot;
	public AudioMixerSnapshot normalSnapshot;
	
	public bool paused { get; private set; }
	
	/// <summary>
	/// Counts PlayerCreatedEvent calls since the last reset and is compared with players.Count to
	/// decide when AllPlayersCreatedEvent fires; only ResetPlayers and ResetPlayerControllers set
	/// it back to zero.
	/// </summary>
	int numberOfPlayersCreated;

	/// <summary>
	/// Records the mods' own stats, then one "PlayerSettings" stat per player carrying that
	/// player's character title.
	/// </summary>
	public void TrackStats() {
		mods.TrackStats();

		for (int i = 0; i < players.Count; i++) {
			string eventString = "PlayerSettings";
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("Character", players[i].characterInfo.Title());

			Tools.TrackStat(eventString, properties);
		}
	}

	public void Reset() {
		useLastMatchSettings = false;
		playingAgain = false;
		ResetPlayers();
		mods.Reset();
	}

	/// <summary>
	/// Only the first instance sets the frame rate, vsync and listeners, so the scene-load and
	/// map-loaded handlers are subscribed once.
	/// </summary>
	void Awake() {
	    if (shared == null) {
	    	shared = this;
	    	Application.targetFrameRate = Constants.FRAME_RATE;
			QualitySettings.vSyncCount = 1;
			SceneManager.sceneLoaded += SceneLoaded;
			EventManager.shared.StartListening(this, Notifications.MapLoadedEvent, MapLoadedEvent);
			// The list must exist before Reset, because Reset clears it through ResetPlayers.
			players = new List<SIGPlayer>();
			paused = false;
			nextScene = string.Empty;
			Reset();
	    }
	    else if (shared != this) {
	        Destroy(gameObject);
	    }
	}

	void Start() {
		// When mapInfo has no scene name and the current scene has a map container, mapInfo is
		// filled from that container's MapInformation.
		if (string.IsNullOrEmpty(mapInfo.scene) && CommonSceneController.shared.mapContainer != null) {
			mapInfo = CommonSceneController.shared.mapContainer.GetComponent<MapInformation>().mapInfo;
		}
	}

	void MapLoadedEvent(Hashtable data) {
		// The null-coalescing keeps the previous lastMapInfo when the event carries a null
		// "mapInfo".
		lastMapInfo = (MapInfo)data["mapInfo"] ?? lastMapInfo;
	}

	/// <summary>
	/// Candidate maps are all maps when the planet is random, otherwise only the selected planet's
	/// maps. With generateNewRandom, a selectedMapIndex of -1 marks the map as random and a new
	/// index is rolled. By the final line, selectedMapIndex must be a valid index into the
	/// candidate list.
	/// </summary>
	public void UpdateMapInfo(bool generateNewRandom = false) {
		List<MapInfo> maps = DataManager.shared.allMaps;

		if (!mods.randomPlanet) {
			PlanetInfo planetInfo = DataManager.shared.allPlanets[mods.selectedPlanetIndex];
			maps = Tools.GetMapsForPlanet(planetInfo).ToList();
		}

		if (generateNewRandom) {
			mods.randomMap = mods.selectedMapIndex == -1;
			
			if (mods.randomMap) {
				// Rerolls while the pick has the same title as the last played map. Example: three
				// maps with the last one titled like maps[1] reject a roll of 1; with one map the
				// first roll is kept even if it matches.
				do {
					mods.selectedMapIndex = UnityEngine.Random.Range(0, maps.Count);
				} while (maps.Count > 1 && lastMapInfo.title == maps[mods.selectedMapIndex].title);
			}
		}
		
		mapInfo = maps[mods.selectedMapIndex];
	}

	/// <summary>
	/// Copies the received mods into the shared instance and rebuilds mapInfo without rerolling, so
	/// the sender's selectedMapIndex is used as is, then notifies listeners.
	/// </summary>
	public void SyncGameState(Mods newMods) {
		DebugManager.LOG_NET("Syncing game state...");
		GameState.shared.mods.Copy(newMods);
		GameState.shared.UpdateMapInfo(false);
		EventManager.shared.TriggerEvent(Notifications.GameStateUpdatedEvent);
	}

	/// <summary>
	/// A timeScale of 0 freezes scaled time while paused. The fade to the paused snapshot takes 0.5
	/// seconds, and unpausing uses TransitionSnapshots' default duration.
	/// </summary>
	public void SetPaused(bool isPaused) {
		paused = isPaused;
		Time.timeScale = paused ? 0.0f : 1.0f;
		
		if (paused) {
			AudioManager.shared.TransitionSnapshots(normalSnapshot, pausedSnapshot, 0.5f);
		}
		else {
			AudioManager.shared.TransitionSnapshots(pausedSnapshot, normalSnapshot);
		}

		Notifications pausedNotification = paused ? Notifications.GamePausedEvent : Notifications.GameUnpausedEvent;
		EventManager.shared.TriggerEvent(pausedNotification);
	}

	// Called when the level was loaded. Delegate.
	void SceneLoaded(Scene scene, LoadSceneMode mode) {
		// The PlayerCreatedEvent listener is registered after each scene load, so controllers
		// spawned by the new scene report back here.
		EventManager.shared.StartListening(this, Notifications.PlayerCreatedEvent, PlayerCreatedEvent);
	}

	public void SetupQuickMatch(bool randomMode = true, bool randomMap = true) {
		mods.SetDefaults();

		if (randomMode) {
			mods.selectedGameMode = UnityEngine.Random.Range(0, DataManager.shared.gameModes.Count);
			mods.ResetGameModeSpecifics(DataManager.shared.gameModes[mods.selectedGameMode]);
		}
		
		// Sets the first map from GetMaps(true) as a starting value, which SetRandomMap replaces
		// when randomMap is true.
		mapInfo = Tools.GetMaps(true)[0];
		
		if (randomMap) {
			SetRandomMap();
		}
	}

	/// <summary>
	/// Stores planetIndex as the selected planet. When mods.randomPlanet is false, planetIndex
	/// indexes allPlanets, so the default of -1 is only usable with a random planet.
	/// </summary>
	public void SetRandomMap(int planetIndex = -1) {
		mods.selectedPlanetIndex = planetIndex;
		PlanetInfo planetInfo = mods.randomPlanet ? null : DataManager.shared.allPlanets[planetIndex];
		MapInfo[] maps = mods.randomPlanet ? Tools.GetMaps(true) : Tools.GetMapsForPlanet(planetInfo).ToArray();
		mods.selectedMapIndex = UnityEngine.Random.Range(0, maps.Length);
		mods.randomMap = true;
		mapInfo = maps[mods.selectedMapIndex];
	}

	/// <summary>
	/// Adds local players at Player1 onward, all on the local connection GUID; AddPlayer ignores
	/// indices that are already taken.
	/// </summary>
	public void AddTestPlayers(int count = 4) {
		for (int i = 0; i < count; i++) {
			AddPlayer((PlayerIndex)i, SIGPlayerType.Local, NetManager.shared.GUIDForLocalConnection());
		}
	}

	/// <summary>
	/// Frees the controller of every index that has no player or a non-local player; local players
	/// keep theirs.
	/// </summary>
	void RedistributeControllers() {
		for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++) {
			SIGPlayer player = PlayerForIndex(playerIndex);

			if (player == null || player.type != SIGPlayerType.Local) {
				ControllerManager.shared.FreeUpPlayer(playerIndex);
			}
		}
	}

	// Add player
	public void AddPlayer(PlayerIndex playerIndex, SIGPlayerType playerType, string connectionGUID) {
		// Does nothing if the index is taken. Bots are locked at once and get a random character.
		// The final ChangeCharacterForPlayerIndex call steps forward with unique selection for
		// non-bots and, for local players, starts from the top of the list.
		SIGPlayer player = PlayerForIndex(playerIndex);

		if (player != null) {
			Debug.Log("Player already exists.");
			return;
		}

		player = new SIGPlayer();
		player.playerIndex = playerIndex;

		player.characterInfo = DataManager.shared.Characters()[0];

		player.type = playerType;
		player.connectionGUID = connectionGUID;
		player.characterLocked = player.type == SIGPlayerType.Bot;

		player.ReassignLocality();
		player.UpdateNickname();
		players.Add(player);

		// Runs after the add so the new player's index is seen as occupied.
		RedistributeControllers();

		if (player.type == SIGPlayerType.Bot) {
			player.characterInfo = DataManager.shared.Characters()[UnityEngine.Random.Range(0, DataManager.shared.Characters().Count)];
		}
		
		EventManager.shared.TriggerEvent(Notifications.PlayerAddedEvent, new Hashtable {
            { "player", player },
            { "playerIndex", player.playerIndex }
        });
		
		// Direction 0 steps by 1. Local players start from index -1 and land on entry 0, or on the
		// first free entry when unique. Other players step forward from their current character's
		// position in Characters(true).
		ChangeCharacterForPlayerIndex(player.playerIndex, 0, player.type != SIGPlayerType.Bot, player.type == SIGPlayerType.Local);
	}

	// Remove player
	public void RemovePlayer(PlayerIndex playerIndex) {
		// Returns without events if no player has this index. The player leaves the list before
		// RedistributeControllers runs, so its index is treated as free there.
		SIGPlayer player = PlayerForIndex(playerIndex);

		if (player != null) {
			players.Remove(player);
		}
		else {
			return;
		}

		// Destroy existing player GameObject
		if (player.playerController != null) {
			Destroy(player.playerController.gameObject);
			
			// If a controller exists, a kill event with no killer is raised for the removed player
			// before PlayerRemovedEvent.
			EventManager.shared.TriggerEvent(Notifications.PlayerKilledEvent, new Hashtable {
		    	{ "playerIndex", playerIndex },
		        { "playerController", player.playerController },
		        { "killer", null },
		        { "killerIndex", PlayerIndex.None }
		    });
		}
		
		RedistributeControllers();
		
		EventManager.shared.TriggerEvent(Notifications.PlayerRemovedEvent, new Hashtable {
            { "player", player },
            { "playerIndex", player.playerIndex }
        });
	
		player = null;
	}

	// Remove all players for connection GUID
	public void RemovePlayersForConnectionGUID(string connectionGUID) {
		// Iterates backward because RemovePlayer shrinks the list; a forward loop would skip the
		// entry after each removal.
		for (int i = players.Count-1; i >= 0; i--) {
			SIGPlayer player = players[i];

			if (player.connectionGUID == connectionGUID) {
				RemovePlayer(player.playerIndex);
			}
		}
	}
	
	// Player controller for index
	public PlayerController PlayerControllerForIndex(PlayerIndex playerIndex) {
		if (PlayerForIndex(playerIndex) != null) {
			return PlayerForIndex(playerIndex).playerController;
		}
		
		return null;
	}

	public PlayerIndex FirstUsedPlayerIndex() {
		// Scans indices in enum order from Player1 up to Count and returns None when no player is
		// found.
		for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++) {
			if (PlayerForIndex(playerIndex) != null) {
				return playerIndex;
			}
		}
		
		return PlayerIndex.None;
	}

	public PlayerIndex FirstLocalHumanPlayerIndex() {
		for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++) {
			SIGPlayer player = PlayerForIndex(playerIndex);

			if (player != null && player.type == SIGPlayerType.Local) {
				return playerIndex;
			}
		}
		
		return PlayerIndex.None;
	}

	public PlayerIndex FirstUnusedPlayerIndex() {
		for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++) {
			if (PlayerForIndex(playerIndex) == null) {
				return playerIndex;
			}
		}
		
		return PlayerIndex.None;
	}

	public PlayerIndex[] AllUnusedPlayerIndexes() {
		var unusedIndexes = new List<PlayerIndex>();

		for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++) {
			if (PlayerForIndex(playerIndex) == null) {
				unusedIndexes.Add(playerIndex);
			}
		}
		
		return unusedIndexes.ToArray();
	}
	
	// Player for index
	public SIGPlayer PlayerForIndex(PlayerIndex playerIndex) {
		// Linear search that returns the first entry with this index, or null.
		for (int i = 0; i < players.Count; i++) {
			if (players[i].playerIndex == playerIndex) {
				return players[i];
			}
		}
		
		return null;
	}

	public List<SIGPlayer> LocalPlayers() {
		List<SIGPlayer> localPlayers = new List<SIGPlayer>();

		for (int i = 0; i < players.Count; i++) {
			if (players[i].type == SIGPlayerType.Local) {
				localPlayers.Add(players[i]);
			}
		}

		return localPlayers;
	}

	// Player indexes for connection GUID
	public PlayerIndex[] PlayerIndexesForConnectionGUID(string connectionGUID) {
		var playerIndexes = new List<PlayerIndex>();

		for (int i = 0; i < players.Count; i++) {
			if (players[i].connectionGUID == connectionGUID) {
				playerIndexes.Add(players[i].playerIndex);
			}
		}
		
		return playerIndexes.ToArray();
	}

	// Set next character for player index
	public void SetNextCharacterForPlayerIndex(PlayerIndex playerIndex, bool unique = false) {
		ChangeCharacterForPlayerIndex(playerIndex, 1, unique);
	}

	// Set previous character for player index
	public void SetPreviousCharacterForPlayerIndex(PlayerIndex playerIndex, bool unique = false) {
		ChangeCharacterForPlayerIndex(playerIndex, -1, unique);
	}

	// Change character for player index
	public void ChangeCharacterForPlayerIndex(PlayerIndex playerIndex, int direction, bool unique, bool firstTime = false) {
		SIGPlayer player = PlayerForIndex(playerIndex);
		
		if (player == null) return;
		
		List<CharacterInfo> characters = DataManager.shared.Characters(true);

		if (players.Where(existingPlayer => existingPlayer.characterInfo != null).Count() >= characters.Count) return;

		List<CharacterInfo> uniqueCharacters = new List<CharacterInfo>();

		for (int i = 0; i < players.Count; i++) {
			uniqueCharacters.Add(players[i].characterInfo);
		}

		// Starts at -1 on first use or with no character, so the first step lands on 0. A
		// random-character player resumes from the random entry's slot rather than from the
		// character that was rolled.
		int characterIndex = firstTime || player.characterInfo == null ? -1 : characters.IndexOf(player.randomCharacter ? DataManager.shared.randomCharacterInfo : player.characterInfo);
		int step = direction == 0 ? 1 : direction;

		while (true) {
			characterIndex += step;
			characterIndex = characterIndex.Wrap(0, characters.Count-1);

			if (unique && uniqueCharacters.Contains(characters[characterIndex])) {
				continue;
			}
			else {
				player.characterInfo = DataManager.shared.Characters(true)[characterIndex];
				// The random flag is taken from the chosen entry, and RandomizeCharacters then
				// swaps any random-flagged player's characterInfo for a concrete character and
				// reinitializes their controller.
				player.randomCharacter = player.characterInfo.randomCharacter;
				RandomizeCharacters(true);

				EventManager.shared.TriggerEvent(Notifications.PlayerChangedCharacterEvent, new Hashtable {
		            { "player", player },
		            { "characterInfo", player.characterInfo },
		            { "playerIndex", playerIndex },
		            { "direction", direction }
		        });
				
				break;
			}
		}
	}

	// Lock character for player index
	public void LockCharacterForPlayerIndex(PlayerIndex playerIndex, bool isLocked) {
		SIGPlayer player = PlayerForIndex(playerIndex);
		
		if (player == null) return;
		
		player.characterLocked = isLocked;
		EventManager.shared.TriggerEvent(Notifications.PlayerLockedCharacterEvent,new Hashtable {
            { "player", player },
            { "isLocked", isLocked },
            { "playerIndex", player.playerIndex }
        });
	}

	// Randomize characters
	public void RandomizeCharacters(bool initPlayerController, bool randomizeBots = false) {
		// Only the server rolls; on clients this method does nothing.
		if (!NetManager.shared.IsServer()) return;
	
		for (int i = 0; i < players.Count; i++) {
			if (players[i].randomCharacter || (players[i].type == SIGPlayerType.Bot && randomizeBots)) {
				// The roll draws from Characters() without the true argument, while selection uses
				// Characters(true).
				players[i].characterInfo = DataManager.shared.Characters()[UnityEngine.Random.Range(0, DataManager.shared.Characters().Count)];
				
				if (initPlayerController && players[i].playerController != null) {
					players[i].playerController.InitializeValues(players[i].playerIndex, players[i].playerController.spawnPosition);
				}
			}
		}
	}

	// Ready to go
	public bool AllCharactersLocked() {
		// An empty roster counts as not locked, since the final check requires at least one
		// player.
		for (int i = 0; i < players.Count; i++) {
			if (!players[i].characterLocked) {
				return false;
			}
		}
		
		return players.Count > 0;
	}

	// Reset characters
	public void ResetPlayers() {
		players.Clear();
		numberOfPlayersCreated = 0;
	}
	
	/// <summary>
	/// Drops every controller link and restarts the creation count, leaving the roster intact.
	/// </summary>
	public void ResetPlayerControllers() {
		numberOfPlayersCreated = 0;
		
		for (int i = 0; i < players.Count; i++) {
			players[i].playerController = null;
		}
	}

	/// <summary>
	/// The count increases even when no roster entry matches the controller's index. Because the
	/// check is &gt;=, every call after reaching players.Count fires AllPlayersCreatedEvent again.
	/// Example: with three players, the third call fires it.
	/// </summary>
	public void PlayerCreatedEvent(Hashtable data) {
		PlayerController playerController = (PlayerController)data["playerController"];
		SIGPlayer player = PlayerForIndex(playerController.playerIndex);

		if (player != null) {
			playerController.inputs.EnableInput(true);
			player.playerController = playerController;
		}
		
		numberOfPlayersCreated++;
		
		if (numberOfPlayersCreated >= players.Count) {
			EventManager.shared.TriggerEvent(Notifications.AllPlayersCreatedEvent);
		}
	}

	/// <summary>
	/// Skips players with no controller or a dead one, then applies the optional visibility and
	/// human filters.
	/// </summary>
	public PlayerController[] LivePlayers(bool mustBeVisible = false, bool mustBeHuman = false) {
		List<PlayerController> livePlayers = new List<PlayerController>();

		for(int i = 0; i < players.Count; i++) {
			if (players[i].playerController != null && !players[i].playerController.mortality.dead) {
				if (mustBeVisible && !players[i].playerController.Visible()) continue;
				if (mustBeHuman && players[i].playerController.IsBot()) continue;
				livePlayers.Add(players[i].playerController);
			}
		}

		return livePlayers.ToArray();
	}

	public void EnableVisibleMasterOverrideForPlayers(bool enableVisibleMasterOverride) {
		for(int i = 0; i < players.Count; i++) {
    		if (players[i].playerController != null) {
    			players[i].playerController.visibleMasterOverride = enableVisibleMasterOverride;
    		}
		}
	}

	public void EnableInputForPlayers(bool enableInput) {
		for(int i = 0; i < players.Count; i++) {
    		if (players[i].playerController != null) {
				players[i].playerController.inputs.EnableInput(enableInput);
    		}
		}
	}

	public void EnableInputForPlayers(bool fireEnabled, bool abilityEnabled, bool movementEnabled) {
		for(int i = 0; i < players.Count; i++) {
    		if (players[i].playerController != null) {
				players[i].playerController.inputs.EnableInput(fireEnabled, abilityEnabled, movementEnabled);
				// Besides setting the input flags, this overload deactivates every player's
				// ability.
				players[i].playerController.ability.Deactivate();
    		}
		}
	}

	/// <summary>
	/// Compares each score with HighestScore for exact equality, and reads every player's
	/// controller without a null check.
	/// </summary>
	public List<PlayerController> HighestScoringPlayers() {
		var highestScoringPlayers = new List<PlayerController>();
		var maxScore = HighestScore();

		for (int i = 0; i < players.Count; i++) {
			if (players[i].playerController.score == maxScore) {
				highestScoringPlayers.Add(players[i].playerController);
			}
		}
		
		return highestScoringPlayers;
	}

	/// <summary>
	/// Needs at least one player. It returns null only when the first player has no controller.
	/// Scores are compared after FloorInt, and &gt;= lets a later player win a tie. Example: scores
	/// 2.4 and 5.1 floor to 2 and 5, so the second player is returned.
	/// </summary>
	public PlayerController HighestScoringPlayer() {
		if (players[0].playerController == null) {
			return null;
		}

		var highestScoringPlayer = players[0].playerController;
		var maxScore = players[0].playerController.score.FloorInt();

		for (int i = 1; i < players.Count; i++) {
			if (players[i].playerController.score.FloorInt() >= maxScore) {
				highestScoringPlayer = players[i].playerController;
				maxScore = players[i].playerController.score.FloorInt();
			}
		}
		
		return highestScoringPlayer;
	}

	/// <summary>
	/// Returns the unfloored score of the player picked by HighestScoringPlayer, or 0 when that is
	/// null.
	/// </summary>
	public float HighestScore() {
		var highestScoringPlayer = HighestScoringPlayer();
		if (highestScoringPlayer == null) {
			return 0f;
		}
		return highestScoringPlayer.score;
	}

	/// <summary>
	/// Players whose score is below HighestScore are hit with PlayerIndex.None as the source.
	/// </summary>
	public void KillLosers() {
		var maxScore = HighestScore();

		for (int i = 0; i < players.Count; i++) {
			var pc = players[i].playerController;
			
			if (pc.score < maxScore) {
				pc.Hit(PlayerIndex.None, -pc.mortality.health, 1f, true, -1.0f);	
			}
		}
	}

	// Random spawn position
	public Vector3 RandomSpawnPosition() {
		// Checks every player's spawn point and returns the one
		// whose nearest live player is farthest away
		
		Vector3 currentSpawnPosition;
		// Needs at least one live player, since the nearest one is read at index 0, and a
		// controller for every roster entry. Only strictly greater distances replace the pick, so
		// if every distance is 0, player 0's spawn is returned. Example: nearest-player distances
		// of 4 and 7 select the second spawn.
		PlayerController[] livePlayers = shared.LivePlayers();
		
		float maxShortestDistance = 0.0f;
		float distance = 0.0f;
		int indexToUse = 0;
		
		for (int i = 0; i < shared.players.Count; i++) {
			currentSpawnPosition = shared.players[i].playerController.spawnPosition;
			PlayerController shortestPlayer = livePlayers.OrderBy(p => Vector3.Distance(p.transform.position, currentSpawnPosition)).ToArray()[0];
			distance = Vector3.Distance(shortestPlayer.transform.position, currentSpawnPosition);
			
			if (distance > maxShortestDistance) {
				maxShortestDistance = distance;
				indexToUse = i;
			}
		}
		
		return shared.players[indexToUse].playerController.spawnPosition;
	}
}

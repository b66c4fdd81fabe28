/*
 * Keeps per-match state across rounds: a round counter, the live match time and whether the time
 * warning has shown, the last two reset on the first ResetRound. UpdateState checks last player
 * standing first, then the timed high-score clock, then the score cap, and stops at the first one
 * that ends the round. EndRound raises the C# event before the notifications. Only the server
 * spawns powerups as time passes. Marker ownership rewrites every player's score to match the
 * number of markers they own.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

//
//  GameModeRules.cs
//
//  The rules of a game mode, on the prefab GameMode.rulesObject. MatchSceneController
//  calls ResetRound, ResetPlayer, RoundStart, UpdateState (every frame of RoundActive)
//  and PlayerKilledEvent; the rules answer with OnRoundOver, OnMatchOver or OnRespawnPlayer.
//  Elimination: the last player standing wins the round and scores a point.
//  Otherwise players score through the map's objectives (zones, carriers, treasure, markers)
//  up to the score cap, or for mods.modifier seconds when the mode has highScoreProgress.
//

public class GameModeRules : MonoBehaviour {
	[Header("Rounds")]
	public bool lastPlayerStandingWins = true;

	[Header("Objectives")]
	public bool respawnsPlayers;
	public float respawnTime = 3f;
	public bool dropsMarkers;                // players drop markers and score the markers they own
	public float timeWarning = 10f;          // seconds left when the time warning shows (timed modes)

	public event Action OnRoundOver;
	public event Action OnMatchOver;
	public event Action<PlayerController> OnRespawnPlayer;

	public string globalMessage { get; private set; }
	public float liveMatchTime { get; private set; }

	PlayerController winner;
	int round;
	bool roundOver;
	bool timeWarningShown;
	float powerupTime;

	void Awake() {
		globalMessage = string.Empty;

		EventManager.shared.StartListening(this, Notifications.MarkerOwnedEvent, MarkerOwnedEvent);
		EventManager.shared.TriggerEvent(Notifications.RulesCreatedEvent, new Hashtable() {
			{ "rules", this }
		});
	}

	public PlayerController Winner() {
		return winner;
	}

	public void ResetRound() {
		// Stopping coroutines cancels respawns still pending from the previous round.
		StopAllCoroutines();
		winner = null;
		roundOver = false;
		// round starts at 0, so the first reset makes it 1 and clears the match clock and the
		// warning.
		round++;

		if (round == 1) {
			liveMatchTime = 0f;
			timeWarningShown = false;
			EventManager.shared.TriggerEvent(Notifications.MatchResetEvent);
		}

		// Elimination modes show the round number; other modes show the timer text, which is empty
		// unless the mode is timed.
		globalMessage = lastPlayerStandingWins ? string.Format(LocaleManager.Value("ui", "roundNumber"), round) : TimeMessage();
	}

	public void ResetPlayer(PlayerController playerController) {
		playerController.dropsMarkers = dropsMarkers;
	}

	public void RoundStart() {
		roundOver = false;
		// The powerup clock restarts each round, so the first drop comes a full timer after the
		// round starts.
		powerupTime = 0f;
	}

	public void UpdateState() {
		if (roundOver) {
			return;
		}

		liveMatchTime += Time.deltaTime;
		SpawnPowerups();

		if (lastPlayerStandingWins) {
			PlayerController[] livePlayers = GameState.shared.LivePlayers();
			// The round ends when nobody is alive (no winner) or when one player is left in a
			// match of more than one; a solo match never ends this way.
			if (livePlayers.Length == 0 || (livePlayers.Length == 1 && GameState.shared.players.Count > 1)) {
				winner = livePlayers.Length == 1 ? livePlayers[0] : null;
				if (winner != null) {
					winner.Scored(1f);
				}
				// The survivor scores before the cap check so that the check sees the new point;
				// e.g. with a cap of 3, a third round win ends the match.
				EndRound(winner != null && ReachedScoreCap(winner));
				return;
			}
		}

		if (DataManager.shared.CurrentGameMode.highScoreProgress) {
			// In timed modes mods.modifier is the match length in seconds.
			float timeLeft = GameState.shared.mods.modifier - liveMatchTime;
			globalMessage = TimeMessage();

			if (!timeWarningShown && timeLeft <= timeWarning) {
				timeWarningShown = true;
				UIManager.TimeWarning(string.Format(LocaleManager.Value("ui", "timeWarning"), SecondsLeft()));
			}

			if (timeLeft <= 0f) {
				winner = GameState.shared.HighestScoringPlayer();
				GameState.shared.KillLosers();
				// Running out of time always ends the whole match, not just the round.
				EndRound(true);
			}
			// Timed modes return here, so the score-cap check below never applies to them.
			return;
		}

		PlayerController leader = GameState.shared.HighestScoringPlayer();
		if (leader != null && ReachedScoreCap(leader)) {
			winner = leader;
			EndRound(true);
		}
	}

	public void PlayerKilledEvent(Hashtable data) {
		PlayerController playerController = (PlayerController)data["playerController"];
		if (respawnsPlayers && playerController != null) {
			StartCoroutine(RespawnCoroutine(playerController));
		}
	}

	bool ReachedScoreCap(PlayerController playerController) {
		// A cap of 0 or less means there is no cap.
		return playerController.scoreCap > 0f && playerController.score >= playerController.scoreCap;
	}

	void EndRound(bool matchOver) {
		roundOver = true;

		if (matchOver) {
			// A match end raises only OnMatchOver, not OnRoundOver, yet both notifications fire,
			// RoundOver first.
			if (OnMatchOver != null) {
				OnMatchOver();
			}
		} else if (OnRoundOver != null) {
			OnRoundOver();
		}

		EventManager.shared.TriggerEvent(Notifications.RoundOverEvent, new Hashtable() { { "winner", winner } });
		if (matchOver) {
			EventManager.shared.TriggerEvent(Notifications.MatchOverEvent, new Hashtable() { { "winner", winner } });
		}
	}

	IEnumerator RespawnCoroutine(PlayerController playerController) {
		yield return new WaitForSeconds(respawnTime);

		// Checked again after the wait: there is no respawn if the round has ended, the player was
		// destroyed or is already alive, or nothing listens.
		if (!roundOver && playerController != null && playerController.mortality.dead && OnRespawnPlayer != null) {
			OnRespawnPlayer(playerController);
		}
	}

	string TimeMessage() {
		if (!DataManager.shared.CurrentGameMode.highScoreProgress) {
			return string.Empty;
		}
		int secondsLeft = SecondsLeft();
		// Example: 125 seconds left gives 2:05.
		return string.Format("{0}:{1:00}", secondsLeft / 60, secondsLeft % 60);
	}

	// whole seconds left of a timed match, rounded up
	int SecondsLeft() {
		// Negating the floor of the negative remainder rounds up: 10.3 s played of 60 gives
		// -floor(-49.7) = 50. Once time is past, the result is clamped to 0.
		return Mathf.Max(0, -(int)Mathf.Floor(liveMatchTime - GameState.shared.mods.modifier));
	}

	// the server drops one powerup every mods.powerupsTimer seconds, at most one of each kind at a time
	void SpawnPowerups() {
		Mods mods = GameState.shared.mods;
		// Only the server spawns powerups, and a timer at MAX_POWERUPS_TIMER means none.
		if (!NetManager.shared.IsServer() || !mods.powerupsOn || mods.powerupsTimer >= Constants.MAX_POWERUPS_TIMER) {
			return;
		}

		powerupTime += Time.deltaTime;
		if (powerupTime < mods.powerupsTimer) {
			return;
		}
		powerupTime = 0f;

		List<string> presentPowerups = DataManager.shared.ObjectsOfType<Powerup>().Select(p => p.localeID).ToList();
		// Kinds already on the map, matched by localeID, are left out.
		List<GameObject> candidates = DataManager.shared.powerups.Where(p => !presentPowerups.Contains(p.GetComponent<Powerup>().localeID)).ToList();
		if (candidates.Count == 0 || CommonSceneController.shared.mapInformation == null) {
			return;
		}

		// The position is snapped to the tile grid.
		Vector3 position = CommonSceneController.shared.mapInformation.GetRandomNonBlocker(true).Round();
		GameObject powerup = Instantiate(candidates[UnityEngine.Random.Range(0, candidates.Count)], position, Quaternion.identity);
		// NetworkServer.Spawn makes the powerup exist on the clients too.
		NetworkServer.Spawn(powerup);
	}

	void MarkerOwnedEvent(Hashtable data) {
		// Events flagged not to modify scores are ignored.
		if (!dropsMarkers || !(bool)data["modifyScores"]) {
			return;
		}

		List<Marker> markers = DataManager.shared.ObjectsOfType<Marker>();
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			PlayerController playerController = GameState.shared.players[i].playerController;
			if (playerController == null) {
				continue;
			}
			// points is the difference that brings the score to the player's marker count, and it
			// is negative when markers were lost; e.g. 2 markers on a score of 3 gives -1.
			float points = markers.Count(m => m.owner == playerController) - playerController.score;
			playerController.score += points;
			EventManager.shared.TriggerEvent(Notifications.PlayerScoredEvent, new Hashtable() {
				{ "playerIndex", playerController.playerIndex },
				{ "playerController", playerController },
				{ "points", points }
			});
		}
	}
}

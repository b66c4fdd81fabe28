using System.Collections.Generic;
using UnityEngine;

// The match settings chosen in the setup scenes. A struct of plain values, so it can be an RPC argument (NetMessenger.RpcSyncGameState).
[System.Serializable]
public struct Mods
{
	public int selectedGameMode;       // -1: none chosen (MatchScene then sets up a quick match)
	public int selectedPlanetIndex;    // -1: random planet
	public int selectedMapIndex;       // -1: random map
	public bool randomPlanet;
	public bool randomMap;

	public int modifier;               // the mode's goal: rounds or points to win, or seconds of play (GameMode.modifierLimits)
	public int powerupsTimer;          // seconds between powerups; Constants.MAX_POWERUPS_TIMER means none
	public bool powerupsOn;
	public bool abilitiesOn;
	public bool headstartOn;
	public int numberOfBotsAllowed;
	public int botSkill;
	public bool privateServer;
	public bool challengeMode;

	// the setup scenes start on the first mode, planet and map (a challenge can't be played on a random one)
	public void Reset()
	{
		SetDefaults();
		selectedGameMode = 0;
		selectedPlanetIndex = 0;
		selectedMapIndex = 0;
		randomPlanet = false;
		randomMap = false;
	}

	public void SetDefaults()
	{
		selectedPlanetIndex = -1;
		selectedMapIndex = -1;
		randomPlanet = true;
		randomMap = true;
		modifier = 3;
		powerupsTimer = 20;
		powerupsOn = true;
		abilitiesOn = true;
		headstartOn = false;
		numberOfBotsAllowed = 0;
		botSkill = 1;
		privateServer = false;
		challengeMode = false;
	}

	public void ResetGameModeSpecifics(GameMode gameMode)
	{
		modifier = Mathf.Clamp(gameMode.modifierDefault, (int)gameMode.modifierLimits.x, (int)gameMode.modifierLimits.y);
	}

	public void Copy(Mods otherMods)
	{
		this = otherMods;
	}

	public string SelectedPlanetNameForStats()
	{
		return randomPlanet ? "Random" : DataManager.shared.allPlanets[selectedPlanetIndex].localeID;
	}

	public string SelectedMapNameForStats()
	{
		return randomMap ? "Random" : GameState.shared.mapInfo.title;
	}

	public void TrackStats()
	{
		Tools.TrackStat("MatchSettings", new Dictionary<string, object>() {
			{ "GameMode", DataManager.shared.CurrentGameMode.localeID },
			{ "Planet", SelectedPlanetNameForStats() },
			{ "Map", SelectedMapNameForStats() },
			{ "Modifier", modifier },
			{ "PowerupsTimer", powerupsOn ? powerupsTimer : -1 },
			{ "Abilities", abilitiesOn },
			{ "Bots", numberOfBotsAllowed },
			{ "BotSkill", botSkill },
			{ "Challenge", challengeMode },
			{ "Online", NetManager.shared.IsOnline() }
		});
	}
}

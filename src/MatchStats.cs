//
//  MatchStats.cs
//
//  A player's counts for the match (PlayerController.matchStats; MatchStatsDetail shows
//  them). Kills of the live round stay in roundKills until the round ends.
//

public class MatchStats {
	public int matchKills;
	public int roundKills;
	public int matchSteps;
	public int matchShotsFired;
	public int matchPowerupsCollected;
	public int matchAbilityUsed;
	public int matchBumps;

	public void EndRound() {
		matchKills += roundKills;
		roundKills = 0;
	}

	// whether nobody else in the match has more of the named stat (and the player has some)
	public bool HasHighest(PlayerController player, string statName) {
		int value = Value(statName);
		if (value <= 0) {
			return false;
		}
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			PlayerController other = GameState.shared.players[i].playerController;
			if (other != null && other != player && other.matchStats.Value(statName) > value) {
				return false;
			}
		}
		return true;
	}

	int Value(string statName) {
		switch (statName) {
			case "matchKills": return matchKills;
			case "matchSteps": return matchSteps;
			case "matchShotsFired": return matchShotsFired;
			case "matchPowerupsCollected": return matchPowerupsCollected;
			case "matchAbilityUsed": return matchAbilityUsed;
			case "matchBumps": return matchBumps;
		}
		return 0;
	}
}

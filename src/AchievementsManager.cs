/*
 * Achievements are loaded from assets in Awake, and every condition type gets a stat before the
 * saved file is read, so lookups by type never miss. Callers raise stats through the increment and
 * set methods. CheckAndSave then earns each non-Special achievement whose progress has reached 1,
 * writes the file and asks the Steam manager to save. CheckSpecial earns Special achievements at
 * the moment a hit happens instead. Each earned achievement is recorded in its stat and also
 * queued in newAchievements.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

//
//  AchievementsManager.cs
//
//  Keeps the player's stats (one AchievementStat per AchievementConditionType), earns the
//  achievements whose condition the stats meet (also on Steam), and saves both to
//  <PersistentDataPath>/achievements.txt, one stat a line: type|value|collection|earned.
//

public class AchievementsManager : MonoBehaviour {
	public static AchievementsManager shared;
	public static string achievementsFile = "achievements.txt";

	public List<Achievement> achievements { get; private set; }
	public Dictionary<AchievementConditionType, AchievementStat> stats { get; private set; }
	public List<Achievement> newAchievements { get; private set; }

	void Awake() {
		// The first instance becomes shared; any other instance whose Awake runs while shared is
		// set destroys its own game object, so only one keeps stats.
		if (shared == null) {
			shared = this;

			achievements = Tools.LoadAssets<Achievement>("Achievements");
			newAchievements = new List<Achievement>();
			stats = new Dictionary<AchievementConditionType, AchievementStat>();
			foreach (AchievementConditionType type in Enum.GetValues(typeof(AchievementConditionType))) {
				stats[type] = new AchievementStat(type);
			}

			// Load runs after every stat exists, because it writes into existing entries rather
			// than adding new ones.
			Load();
		}
		else if (shared != this) {
			Destroy(gameObject);
		}
	}

	// ------------------------------------------------ stats

	public void IncrementStat(AchievementConditionType type, int amount) {
		stats[type].value += amount;
	}

	public void IncrementStat(AchievementConditionType type, string collectionValue) {
		// Collection stats hold distinct values, so a repeated value is ignored.
		if (!stats[type].collectionValue.Contains(collectionValue)) {
			stats[type].collectionValue.Add(collectionValue);
		}
	}

	public void SetStat(AchievementConditionType type, int value) {
		stats[type].value = value;
	}

	// ------------------------------------------------ achievements

	bool IsEarned(Achievement achievement) {
		return stats[achievement.type].achievementsEarned.Contains(achievement.GUID);
	}

	public float PercentComplete(Achievement achievement) {
		if (IsEarned(achievement)) {
			return 1f;
		}

		AchievementStat stat = stats[achievement.type];
		// Special achievements report no progress; they are earned only through CheckSpecial.
		if (achievement.type == AchievementConditionType.Special) {
			return 0f;
		}
		if (achievement.collection != null && achievement.collection.Length > 0) {
			// Example: a collection of 4 names with 3 already collected gives 0.75.
			return achievement.collection.Count(c => stat.collectionValue.Contains(c)) / (float)achievement.collection.Length;
		}

		switch (achievement.condition) {
			case AchievementConditionTest.Exactly:
				return stat.Value() == achievement.conditionValue ? 1f : 0f;
			case AchievementConditionTest.AtMost:
				return stat.Value() <= achievement.conditionValue ? 1f : 0f;
			default:
				// AtLeast gives the fraction of conditionValue reached, e.g. 7 of 10 gives 0.7,
				// and a conditionValue of 0 or less counts as met. Exactly and AtMost are all or
				// nothing.
				return achievement.conditionValue <= 0 ? 1f : Mathf.Clamp(stat.Value() / (float)achievement.conditionValue, 0f, 1f);
		}
	}

	// a projectile of owner hit a player: Special achievements name the owner's state they need in conditionData
	public void CheckSpecial(PlayerController owner) {
		// Only hits by a local human player count; bots and remote players are ignored.
		if (owner == null || !owner.IsLocal() || owner.IsBot()) {
			return;
		}

		for (int i = 0; i < achievements.Count; i++) {
			Achievement achievement = achievements[i];
			if (achievement.type == AchievementConditionType.Special && !IsEarned(achievement) && SpecialConditionMet(achievement.conditionData, owner)) {
				Earn(achievement);
			}
		}
	}

	bool SpecialConditionMet(string condition, PlayerController owner) {
		switch (condition) {
			case "ghost":
				return owner.isGhost;
			case "hidden":
				return !owner.Visible();
			default:
				return string.IsNullOrEmpty(condition);
		}
	}

	public void CheckAndSave() {
		for (int i = 0; i < achievements.Count; i++) {
			// Special achievements are skipped here because their progress is always 0.
			if (achievements[i].type != AchievementConditionType.Special && !IsEarned(achievements[i]) && PercentComplete(achievements[i]) >= 1f) {
				Earn(achievements[i]);
			}
		}

		Save();

		// Without a Steam manager, achievements are kept only in the file.
		if (SteamworksManager.shared != null) {
			SteamworksManager.shared.SaveAchievements();
		}
	}

	void Earn(Achievement achievement) {
		// IsEarned checks this GUID list, so the earned state persists through Save.
		stats[achievement.type].achievementsEarned.Add(achievement.GUID);
		newAchievements.Add(achievement);

		if (SteamworksManager.shared != null && !string.IsNullOrEmpty(achievement.steamworksID)) {
			SteamworksManager.shared.EarnAchievement(achievement.steamworksID);
		}
	}

	// ------------------------------------------------ file

	string FilePath() {
		return Tools.PersistentDataPath() + Path.DirectorySeparatorChar + achievementsFile;
	}

	void Load() {
		if (!File.Exists(FilePath())) {
			return;
		}

		foreach (string line in File.ReadAllLines(FilePath())) {
			string[] parts = line.Split('|');
			// A line that does not have four fields, or that names an unknown type, is skipped and
			// leaves that stat at its defaults.
			if (parts.Length != 4 || !Enum.IsDefined(typeof(AchievementConditionType), parts[0])) {
				continue;
			}

			AchievementStat stat = stats[(AchievementConditionType)Enum.Parse(typeof(AchievementConditionType), parts[0])];
			// An unreadable number leaves value at 0, since TryParse sets its out argument to 0
			// when it fails.
			int.TryParse(parts[1], out stat.value);
			// RemoveEmptyEntries turns an empty field into an empty list rather than a list
			// holding one empty name.
			stat.collectionValue = parts[2].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			stat.achievementsEarned = parts[3].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}
	}

	void Save() {
		// Writes one line per stat, including stats that are still at zero.
		File.WriteAllLines(FilePath(), stats.Values.Select(stat =>
			string.Join("|", new string[] {
				stat.type.ToString(),
				stat.value.ToString(),
				string.Join(",", stat.collectionValue.ToArray()),
				string.Join(",", stat.achievementsEarned.ToArray())
			})).ToArray());
	}
}

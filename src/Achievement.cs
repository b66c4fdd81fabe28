/*
 * Defines a serializable progress record for one achievement condition and a ScriptableObject
 * asset describing one achievement. AchievementStat holds either a plain counter or a list of
 * string entries. Value prefers the list count once the list is non-empty. MaximumValue reports
 * the size of the matching game content for planets, maps, modes and characters, and zero for
 * other types. Achievement assets resolve their title and description through the locale table,
 * keyed by GUID.
 */
using UnityEngine;
using System.Collections.Generic;

// NOTE: Keys are completely deprecated, and will be removed
public enum AchievementConditionType { Keys, TotalKills, PlayerKills, EnemyKills, EnemyTypeKills, HazardKills, Points, Time, PerfectChallenges, Hazards, DodgePercentage, Collectables, Deaths, CooperativePoints, Wins, MapsPlayed, PlanetsPlayed, CharactersUsed, ModesPlayed, MatchesPlayed, StepsTaken, ShotsFired, PowerupsCollected, OnlineMatchesPlayed, OnlineWins, OnlineLosses, Special }


[System.Serializable]
public class AchievementStat
{
	public AchievementConditionType type;
	
	// Single Values
	public int value;
	
	// Collections
	public List<string> collectionValue;
	public List<string> achievementsEarned;

	public AchievementStat(AchievementConditionType type)
	{
		this.type = type;
		value = 0;
		Initialize();
	}

	/// <summary>
	/// Only creates the lists when they are null and never clears existing entries, so it can be
	/// called again without losing progress.
	/// </summary>
	public void Initialize()
	{
		if (collectionValue == null) collectionValue = new List<string>();
		if (achievementsEarned == null) achievementsEarned = new List<string>();
	}
	
	public int Value()
	{
		// Once any collection entry exists, its count replaces the single counter: a stat with
		// value 7 and three entries reports 3.
		if (collectionValue.Count > 0) return collectionValue.Count;
		return value;
	}


	public int MaximumValue()
	{
		switch (type)
		{
			case AchievementConditionType.PlanetsPlayed: return Tools.GetPlanets().Length;
			case AchievementConditionType.MapsPlayed: return Tools.GetMaps().Length;
			case AchievementConditionType.ModesPlayed: return DataManager.shared.gameModes.Count;
			case AchievementConditionType.CharactersUsed: return DataManager.shared.Characters().Count;
			// Types with no content-derived ceiling report 0.
			default: return 0;
		}
	}

}


// Asset Creation
[CreateAssetMenu(menuName = "SIG - Achievement", fileName = "New Achievement", order = 0)]
[System.Serializable]
public class Achievement : ScriptableObject
{
	[UniqueIdentifier] public string GUID;
	public string steamworksID;
	
	[Header("General Info")]
	public Sprite icon;
	
	public AchievementConditionTest condition;
	public string[] collection;

	[Header("Conditions")]
	public AchievementConditionType type = AchievementConditionType.TotalKills;
	public int conditionValue = 1;
	public string conditionData = string.Empty;
	
	
	public string Title()
	{
		return LocaleManager.Value("achievements", GUID + "-title");
	}
	
	public string Description()
	{
		return LocaleManager.Value("achievements", GUID + "-description");
	}

}

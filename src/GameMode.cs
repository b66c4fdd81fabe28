/*
 * Describes a game mode as an asset: its identity, the prefab holding its rules, the modifier
 * range and how scores are presented. Every label is read from the gameModes locale table under
 * localeID plus a fixed suffix.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SIG - Game Mode", fileName = "New Game Mode", order = 0)]
[System.Serializable]
public class GameMode : ScriptableObject
{
	[UniqueIdentifier] public string GUID;

	public string localeID;
	public Sprite icon;
	public bool published = true;

	[Header("Rules")]
	public GameObject rulesObject;
	public bool highScoreProgress;
	/// <summary>
	/// x and y are the lower and upper bounds of the modifier; Mods.ResetGameModeSpecifics clamps
	/// modifierDefault into them.
	/// </summary>
	public Vector2 modifierLimits = new Vector2(1, 10);
	public int modifierIncrement = 1;
	public int modifierDefault = 3;

	[Header("Presentation")]
	public ScoreFormatType scoreFormatType = ScoreFormatType.Integer;
	public ScoreSuffixType scoreSuffixType = ScoreSuffixType.ModifierValue;
	public bool showMatchKills;
	public bool showsReplays = true;
	public bool zoomCameraAtEnd;


	public string Title(bool challengeMode = false)
	{
		// Example: localeID "duel" gives the key "duel-challengeTitle" in challenge mode and
		// "duel-title" otherwise.
		return LocaleManager.Value("gameModes", localeID + (challengeMode ? "-challengeTitle" : "-title"));
	}

	public string Description(bool challengeMode = false)
	{
		return LocaleManager.Value("gameModes", localeID + (challengeMode ? "-challengeDescription" : "-description"));
	}

	// label of the modifier option, e.g. "Points to win"
	public string Modifier()
	{
		return LocaleManager.Value("gameModes", localeID + "-modifier");
	}

	public string UnitsShort()
	{
		return LocaleManager.Value("gameModes", localeID + "-unitsShort");
	}

	public string UnitsLong()
	{
		return LocaleManager.Value("gameModes", localeID + "-unitsLong");
	}

	public string ScoreShort()
	{
		return LocaleManager.Value("gameModes", localeID + "-scoreShort");
	}

	public string ScoreLong()
	{
		return LocaleManager.Value("gameModes", localeID + "-scoreLong");
	}
}

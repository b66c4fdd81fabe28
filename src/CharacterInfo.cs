/*
 * Asset describing a playable character: its voice, ability, animator, images and per-player trim
 * colours. Title, description and difficulty label are looked up through the locale manager from
 * localeID and difficultyRating.
 */
using UnityEngine;
using UnityEngine.Audio;

using Rewired;
using QUAMEBEX;


[CreateAssetMenu(menuName = "SIG - Character", fileName = "New Character", order = 0)]
[System.Serializable]
public class CharacterInfo : ScriptableObject
{
	[UniqueIdentifier] public string GUID;

	public int order;
	public string localeID;
	
	public AudioEvent voiceSound;
	public BaseAbility ability;
	public RuntimeAnimatorController animator;
	
	public Sprite[] poseImages;
	public Sprite[] mugImages;
	public Color[] trimColors;
	public Color[] trimColors2;
	
	public Sprite outlineImage;
	
	public PlayerIndex defaultColorIndex;
	
	public bool randomCharacter;
	
	public bool published = true;
	
	[TextArea(3, 20)]
	public string demoCommands = string.Empty;
	
	[Range(1, 3)]
	public int difficultyRating = 1;
	

	public string Title()
	{
		return LocaleManager.Value("characters", localeID + "-title");
	}


	public string Description()
	{
		return LocaleManager.Value("characters", localeID + "-description");
	}


	public string DifficultyLabel()
	{
		// difficultyRating is limited to 1–3 in the inspector, so the key is difficulty_1,
		// difficulty_2 or difficulty_3.
		return LocaleManager.Value("ui", "difficulty_" + difficultyRating);
	}

	
	public Color TrimColorForPlayerIndex(PlayerIndex playerIndex)
	{
		// Only player indices strictly between Unassigned and PlayerFive index the array, and
		// anything else falls back to white, so trimColors needs at least (int)PlayerFive entries.
		if (playerIndex >= PlayerIndex.PlayerFive || playerIndex <= PlayerIndex.Unassigned) return Color.white;
		return trimColors[(int)playerIndex];
	}
	
	public Color TrimColor2ForPlayerIndex(PlayerIndex playerIndex)
	{
		// Same range rule as TrimColorForPlayerIndex, applied to trimColors2.
		if (playerIndex >= PlayerIndex.PlayerFive || playerIndex <= PlayerIndex.Unassigned) return Color.white;
		return trimColors2[(int)playerIndex];
	}
}

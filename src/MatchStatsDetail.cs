using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using QUAMEBEX;

/// <summary>
/// Script for showing match stats of a character
/// </summary>
public class MatchStatsDetail : MonoBehaviour
{
	// Components
	public PlayerIndex playerIndex;
	public Image characterLabelBG;
	public Image frame;
	public Text characterLabel;
	public Text killsLabel;
	public Text stepsLabel;
	public Text shotsLabel;
	public Text powerupsLabel;
	public Text abilityLabel;
	public Text bumpsLabel;
	public AudioEvent statAudio;
	public Image winnerIcon;

	// The player associated with the stats
	private PlayerController owner;
	// THe character color
	private Color characterColor;
	// All the labels in the stats
	private Text[] allLabels;
	// The container holding the alpha values
	private CanvasGroup canvasGroup;

	// Save off the values and initialize
	void Awake()
	{
		// Kill this if the player for this index hasn't been set
		if (GameState.shared.PlayerForIndex(playerIndex) == null)
		{
			// Destroy only takes effect at the end of the frame, and disabling here keeps OnEnable
			// from running UpdateUI without a player.
			Destroy(gameObject);
			enabled = false;
			return;
		}

		// Listen for the player removed event so we can destroy ourselves if that happens
		EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);

		// Save all child text component for transitioning
		allLabels = GetComponentsInChildren<Text>().Where(t => t != characterLabel).ToArray();

		// Cache the canvas group used to transition alpha
		canvasGroup = GetComponent<CanvasGroup>();
	}

	// Update the labels whenever the screen is shown
	void OnEnable()
	{
		// UpdateUI caches the owner itself, so this works even though nothing else sets owner
		// before the first enable.
		UpdateUI();
	}

	#region Notifications
	// A player was removed from the game
	private void PlayerRemovedEvent(Hashtable data)
	{
		PlayerIndex index = (PlayerIndex)data["playerIndex"];

		if (index == playerIndex)
		{
			Destroy(gameObject);
		}
	}
	#endregion

	// Update the player portions and the stats screen
	public void UpdateUI()
	{
		// This must run first, because it caches owner and characterColor, which the stats and
		// colour updates read.
		UpdatePlayerUI();
		UpdateStatsUI();

		UpdateColors();

		// The coroutine was started by name, so stopping it by name works. A refresh
		// mid-transition then restarts from hidden instead of running two staggers at once.
		StopCoroutine("Transition");
		StartCoroutine("Transition");
	}

	// Set the stat values
	private void UpdateStatsUI()
	{
		killsLabel.text = owner.matchStats.matchKills.ToString();
		stepsLabel.text = owner.matchStats.matchSteps.ToString();
		shotsLabel.text = owner.matchStats.matchShotsFired.ToString();
		powerupsLabel.text = owner.matchStats.matchPowerupsCollected.ToString();
		abilityLabel.text = owner.matchStats.matchAbilityUsed.ToString();
		bumpsLabel.text = owner.matchStats.matchBumps.ToString();
	}

	// Set the player values
	private void UpdatePlayerUI()
	{
		// Cache data
		owner = GameState.shared.PlayerControllerForIndex(playerIndex);
		characterColor = DataManager.ColorForPlayerIndex(playerIndex);

		// Update all the labels
		characterLabel.text = owner.characterInfo.Title().ToUpper();

		// Only show the winner icon if a match scene is showing AND the character won
		winnerIcon.enabled = MatchSceneController.shared != null && MatchSceneController.shared.rules.Winner() == owner;
	}

	// Update all the colors in the UI
	private void UpdateColors()
	{
		characterLabelBG.color = characterColor;
		frame.color = characterColor;
		for (int i = 0; i < allLabels.Length; i++)
		{
			allLabels[i].color = characterColor;
			// Each label is expected to have a Shadow and a parent Image; a missing one throws
			// here. The parent Image is the highlight background, drawn at half alpha.
			allLabels[i].GetComponent<Shadow>().effectColor = characterColor.SetAlpha(Constants.TEXT_SHADOW_ALPHA);
			allLabels[i].GetComponentInParent<Image>().color = characterColor.SetAlpha(0.5f);
		}
	}

	// Transition elements in
	private IEnumerator Transition()
	{
		// Initialize all visibility to hidden
		canvasGroup.alpha = 0;
		characterLabel.color = characterLabel.color.SetAlpha(0);
		for (int i = 0; i < allLabels.Length; i++)
		{
			allLabels[i].color = allLabels[i].color.SetAlpha(0);
			// Backgrounds stay off until the highest-value check at the end of the transition.
			allLabels[i].GetComponentInParent<Image>().enabled = false;
		}

		// Wait a bit for transitioning
		yield return new WaitForSeconds(1f + ((int)playerIndex) * 0.5f);

		// Fade in the main container
		canvasGroup.DOFade(1f, 0.25f);

		// Show the character title typed out
		characterLabel.color = characterLabel.color.SetAlpha(1);
		characterLabel.GetComponent<TypedText>().Type(characterLabel.text);

		// Show the labels one at a time with a delay
		for (int i = 0; i < allLabels.Length; i++)
		{
			// The delay grows with each label. With six labels the waits are 0, 0.1 … 0.5 s, so
			// the last one appears 1.5 s after the first.
			yield return new WaitForSeconds(i * 0.1f);
			allLabels[i].color = allLabels[i].color.SetAlpha(1);

			// Play audio
			AudioManager.Play(statAudio);
		}

		// Show if this character has the highest value (which in turn shows the background image on them)
		killsLabel.GetComponentInParent<Image>().enabled = owner.matchStats.HasHighest(owner, "matchKills");
		stepsLabel.GetComponentInParent<Image>().enabled = owner.matchStats.HasHighest(owner, "matchSteps");
		shotsLabel.GetComponentInParent<Image>().enabled = owner.matchStats.HasHighest(owner, "matchShotsFired");
		powerupsLabel.GetComponentInParent<Image>().enabled = owner.matchStats.HasHighest(owner, "matchPowerupsCollected");
		abilityLabel.GetComponentInParent<Image>().enabled = owner.matchStats.HasHighest(owner, "matchAbilityUsed");
		bumpsLabel.GetComponentInParent<Image>().enabled = owner.matchStats.HasHighest(owner, "matchBumps");
	}
}

using DG.Tweening;
using UnityEngine;

/// <summary>
/// Handles showing and fading the indicator of a player's index
/// </summary>
public class PlayerIndicator:MonoBehaviour
{
	// The owner (so we know what color it should be)
	private PlayerController owner;

	// The sprites representing the different player indexes
	public Sprite[] indexIndicators;

	// The speed of the fade in animation
	public float fadeTime = 0.25f;

	// The sprite renderer to render the indicator to
	private SpriteRenderer spriteRenderer;

	// Save off stuff on awake
	void Awake()
	{
		// It starts transparent, so the first Show(true) fades in from zero.
		spriteRenderer = GetComponent<SpriteRenderer> ();

		// Hide it on start
		spriteRenderer.color = Color.white.SetAlpha (0f);
	}

	/// <summary>
	/// Sets the owner.
	/// </summary>
	/// <param name="newOwner">New owner.</param>
	public void SetOwner(PlayerController newOwner)
	{
		owner = newOwner;

		// There must be one sprite per player index. The enum value is used directly as the array
		// index, and a missing entry throws.
		spriteRenderer.sprite = indexIndicators [(int)newOwner.playerIndex];
		// Reading material gives this renderer its own copy, so the mask colour doesn't change
		// other indicators.
		spriteRenderer.material.SetColor ("_MaskColor", DataManager.ColorForPlayerIndex(owner.playerIndex));
	}

	/// <summary>
	/// Show the the UI with the passed in value
	/// </summary>
	/// <param name="shouldShow">Value to determine state of the UI</param>
	public void Show(bool shouldShow)
	{
		// Stop the running fade if interrupted
		spriteRenderer.DOKill (false);

		if (shouldShow) {
			// DOKill(false) leaves alpha where it stopped, so the new fade continues from there.
			spriteRenderer.DOFade (1f, fadeTime);
		} else {
			spriteRenderer.DOFade (0f, fadeTime);
		}
	}
}

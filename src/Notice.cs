using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Handles the logic for animating After Battle notification
/// </summary>
public class Notice:MonoBehaviour
{
	// Components
	public CanvasGroup container;
	public UIIcon icon;
	public Text messageText;
	public AudioEvent noticeAudio;

	// The current type
	private UIIconType iconType;

	// The current start position
	private Vector3 startPosition;

	// This notice's current index
	private int noticeIndex;

	// The amount of time on screen after animation before dismissing
	public float screenTime = 5f;

	// Save off references
	void Awake()
	{
		// It starts at -1 so the first UpdateIndex brings it to 0, which is the start position
		// itself.
		noticeIndex = -1;
		iconType = UIIconType.None;

		// Hide yurself
		gameObject.SetActive(false);
	}

	#region Initialization

	/// <summary>
	/// Initialize a notice with the passed in values
	/// </summary>
	/// <param name="newTitle">Optional title for the notice.</param>
	/// <param name="newMessage">The new message for the notice.</param>
	/// <param name="newType">The notice type (influences the icon shown)</param>
	public void Initialize(string newTitle = "", string newMessage = "", UIIconType newType = UIIconType.None) {
		SetType (newType);

		// Use the title passed in if one exists otherwise use the type
		string titleCode = string.IsNullOrEmpty(newTitle) ? string.Empty : Constants.CALLOUT_CODE_BEGIN + newTitle.ToUpper() + Constants.CALLOUT_CODE_END + "\n";

		// (Formatting just Handles custom characters)
		messageText.text = Tools.FormatText(titleCode + newMessage);
	}

	/// <summary>
	/// Sets the UI state for the specific type
	/// </summary>
	/// <param name="newType">New type.</param>
	private void SetType(UIIconType newType)
	{
		iconType = newType;
		icon.SetType (iconType);
	}

	#endregion

	#region Animation

	/// <summary>
	/// Show the notice with animation
	/// </summary>
	public void Show()
	{
		AudioManager.Play (noticeAudio);

		gameObject.SetActive (true);

		// Animate the notice
		startPosition = transform.localPosition;
		// The notice starts one height below its resting spot. It is UpdateIndex's move that
		// brings it up to startPosition plus index times height.
		transform.localPosition = startPosition + Vector3.down * GetComponent<RectTransform> ().rect.height;
		container.alpha = 0;
		// The tween ignores timeScale, so the notice still fades in while the game is paused.
		container.DOFade (1f, 0.25f).SetUpdate (UpdateType.Normal, true);

		// After a time, dismiss the notice
		DOVirtual.DelayedCall (screenTime, Dismiss, ignoreTimeScale: true).SetId("delayedDismiss_" + this.GetInstanceID());
	}

	/// <summary>
	/// Moves the notices index up and moves the notice up
	/// </summary>
	public void UpdateIndex()
	{
		noticeIndex++;

		// Kill all running animations for this notice
		transform.DOKill();
		float y = GetComponent<RectTransform> ().rect.height;
		// The target is relative to the position saved in Show, so Show must run first. For
		// example, with a height of 80 and index 2, it moves 160 above the start.
		transform.DOLocalMove (startPosition + Vector3.up * noticeIndex * y, 0.25f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutSine);
	}

	/// <summary>
	/// Animate and remove the notice
	/// </summary>
	public void Dismiss()
	{
		// Kill the script that automatically dismisses the notice after a time
		DOTween.Kill("delayedDismiss_" + this.GetInstanceID());

		// Forcing full alpha means a dismiss during the fade-in still fades out from fully
		// visible.
		container.alpha = 1f;
		container.DOFade (0f, 0.25f).SetUpdate (UpdateType.Normal, true).OnComplete (() => {
			// There's no event fired when a notice is removed from the screen.
			Destroy(gameObject);
		});
	}
	#endregion
}

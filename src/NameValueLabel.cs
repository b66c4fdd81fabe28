using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Handles logic for the Label class
/// </summary>
public class NameValueLabel:MonoBehaviour
{
	[Header("Components")]
	public Text nameLabel;
	public Text valueLabel;
	public TypedText typedText;

	public TextAnchor nameAlignment = TextAnchor.MiddleLeft;
	public TextAnchor valueAlignment = TextAnchor.MiddleRight;

	// Save off stuff on awake
	void Awake()
	{
		// Alignment is applied once, so changing the fields after Awake has no effect.
		nameLabel.alignment = nameAlignment;
		valueLabel.alignment = valueAlignment;
	}

	/// <summary>
	/// Sets the nameLabel and valueLabel based on the passed in type
	/// </summary>
	/// <param name="newName">New name.</param>
	/// <param name="newValue">New value.</param>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	public void SetNameValue(string newName = "", string newValue = "", bool animated = true)
	{
		// Type the title, then show the value
		typedText.Type(newName);
		if(!animated)
		{
			// Finishing right after Type shows the whole name at once, with no typing animation.
			typedText.Finish();
		}
		valueLabel.text = newValue;
	}
}

/*
 * Shows three credit columns built from JSON resources and, after a pause without input, scrolls
 * them slowly between top and bottom. Awake loads the lists and clears the texts; Start types the
 * columns out and puts the scroll at the top. Up and Down input calls DidManuallyScroll, which
 * records a direction and time and stops any auto-scroll. Update starts ScrollContent toward that
 * direction once scrollDelay has passed, and each finished scroll chains the next one the other
 * way.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class CreditsController : MenuController
{
	#region Locals
	
	public float populateSpeed = 0.1f;
	public float scrollDelay = 3f;
	public float scrollTime = 10f;
	public float scrollbarSensitivity = 2f;
	
	public Text creditsText1;
	public Text creditsText2;
	public Text creditsText3;
	
	public ScrollRect scroller;
	public Scrollbar scrollbar;
	
	private List<object> creditsSet1;
	private List<object> creditsSet2;
	private List<object> creditsSet3;
	
	private TypedText typedText1;
	private TypedText typedText2;
	private TypedText typedText3;
	
	private float lastScrollTime;
	/// <summary>
	/// The scrollbar value auto-scroll heads for next: Up sets 1, the top, and Down sets 0, the
	/// bottom.
	/// </summary>
	private float lastScrollDirection;
	
	private Tween scrollTween;
	
	#endregion
	
	#region Setup & Shutdown
	
	public override void Awake()
	{
		base.Awake();
		
		lastScrollTime = Time.time;
		
		TextAsset creditsFile1 = (TextAsset)Resources.Load("credits1");
		creditsSet1 = MiniJSON.Json.Deserialize(creditsFile1.text) as List<object>;
		creditsText1.text = string.Empty;
		
		TextAsset creditsFile2 = (TextAsset)Resources.Load("credits2");
		creditsSet2 = MiniJSON.Json.Deserialize(creditsFile2.text) as List<object>;
		creditsText2.text = string.Empty;
		
		TextAsset creditsFile3 = (TextAsset)Resources.Load("credits3");
		creditsSet3 = MiniJSON.Json.Deserialize(creditsFile3.text) as List<object>;
		creditsText3.text = string.Empty;
		
		typedText1 = creditsText1.GetComponent<TypedText>();
		typedText2 = creditsText2.GetComponent<TypedText>();
		typedText3 = creditsText3.GetComponent<TypedText>();
	}
	
	private void Start()
	{
		PopulateCredits(creditsSet1, typedText1);
		PopulateCredits(creditsSet2, typedText2);
		PopulateCredits(creditsSet3, typedText3);
		
		typedText3.Finish();
		
		scroller.verticalNormalizedPosition = 1f;
		scrollbar.value = 1f;
		
		// Direction 0 makes the first auto-scroll, after scrollDelay, head for the bottom.
		DidManuallyScroll(0);
	}
	
	private void OnDisable()
	{
		// The tween is killed on disable so its completion callback does not keep chaining
		// scrolls.
		scrollTween.Kill();
	}
	
	public void DidManuallyScroll(float direction)
	{
		lastScrollDirection = direction;
		lastScrollTime = Time.time;
		
		scrollTween.Kill();
		
		// The step count is taken from the third column's lines only.
		scrollbar.numberOfSteps = (int)(creditsText3.text.Split('\n').Length / scrollbarSensitivity);
	}
	
	private void ScrollContent(float percentage, float delay)
	{
		// Steps are cleared while tweening so the value moves smoothly; DidManuallyScroll sets
		// them again.
		scrollbar.numberOfSteps = 0;
		
		// Duration grows with distance, e.g. with scrollTime 10, going from 1 to 0 takes 10 s and
		// from 0.5 to 0 takes 5 s.
		float amount = scrollTime * (percentage > scrollbar.value ? percentage - scrollbar.value : scrollbar.value - percentage);
		
		scrollTween = DOTween.To(() => scrollbar.value, x => scrollbar.value = x, percentage, amount)
							 .SetRelative(false)
							 .SetDelay(delay)
							 .SetEase(Ease.Linear)
							 .OnComplete(() => {
			// Reaching 0 starts a tween toward 1 after scrollDelay, and the reverse; only a kill
			// ends the chain.
			ScrollContent(1f - percentage, scrollDelay);
		});
	}
	
	private void Update()
	{
		if (ControllerManager.shared.WasPressedByAnyone("Cancel"))
		{
			Back();
		}
		if (ControllerManager.shared.IsHeldByAnyone("Up", false))
		{
			DidManuallyScroll(1f);
		}
		if (ControllerManager.shared.IsHeldByAnyone("Down", false))
		{
			DidManuallyScroll(0f);
		}
		
		if (Time.time - lastScrollTime > scrollDelay)
		{
			// An auto-scroll starts only when none is running.
			if (scrollTween == null || !scrollTween.IsActive())
			{
				ScrollContent(lastScrollDirection, 0f);
			}
		}
	}
	
	#endregion
	
	#region Custom Methods
	
	private void PopulateCredits(List<object> creditsSet, TypedText typedText)
	{
		string result = string.Empty;
		for (int i = 0; i < creditsSet.Count; i++)
		{
			// Each group needs a "localeID" string for its header and a "names" list; a missing
			// key or wrong type throws.
			Dictionary<string, object> creditsGroup = (Dictionary<string, object>)creditsSet[i];
			string header = Tools.FormatText(Constants.CALLOUT_CODE_BEGIN + LocaleManager.Value("credits", (string)creditsGroup["localeID"]).ToUpper() + Constants.CALLOUT_CODE_END);
			result += header + "\n";
			List<object> names = (List<object>)creditsGroup["names"];
			for (int j = 0; j < names.Count; j++)
			{
				result += (string)names[j];
				
				// Newlines go only between names and blank lines only between groups, so no
				// trailing break is typed.
				if (j < names.Count - 1)
				{
					result += "\n";
				}
			}
			
			if (i < creditsSet.Count - 1)
			{
				result += "\n\n";
			}
		}
		
		typedText.Type(result);
	}
	
	#endregion
	
	#region State Controls
	
	public void Back()
	{
		SetNextScene("TitleScene");
	}
	
	#endregion
}

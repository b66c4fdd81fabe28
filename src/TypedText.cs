/*
 * Reveals a UI Text one token at a time, pausing longer after punctuation and playing a blip at
 * most once per length of the first clip. The phrase is first laid out with the text generator,
 * and explicit line breaks are inserted at its wrap points, so the partial text wraps where the
 * full text would. Colour-tagged runs are split so that each visible character carries its own
 * opening and closing tag. Type restarts the reveal with a new phrase or the current one, and
 * Finish shows the whole phrase and sets done.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using RDG;
using Rewired;
using MEC;
using Coroutine = MEC.Timing;


public class TypedText : MonoBehaviour
{

	public AudioEvent blipSound;

	// Variables
	[HideInInspector] public bool done;
	public float speed = 0.025f;
	public bool playSound = true;
	public float autoTypeAfterTime = -1;

	private Text text;
	private string phrase = string.Empty;
	private int characterIndex;
	private float lastSoundTime;
	private List<string> tokens = new List<string>();
	private WaitForSeconds speedWait;
	private WaitForSeconds beatWait;


	private void Awake()
	{
		text = GetComponent<Text>();
		speedWait = new WaitForSeconds(speed);
		beatWait = new WaitForSeconds(0.25f);
		// The text set in the scene becomes the default phrase, and Reset then clears what is
		// shown.
		phrase = text.text;
		Reset();
	}
	
	
	private void Start()
	{
		// A negative autoTypeAfterTime turns automatic typing off.
		if (autoTypeAfterTime >= 0f) Invoke(nameof(AutoType), autoTypeAfterTime);
	}
	
	
	private void AutoType()
	{
		Type();
	}
	
	
	// Resets Values
	private void Reset()
	{
		ParsePhrase(phrase);
		characterIndex = 0;
		text.text = string.Empty;
		done = false;
	}
	
	
	public string GetPhrase()
	{
		return phrase;
	}
	
	
	public void Type(string newPhrase = "", AudioEvent voiceSound = null)
	{
		// Coroutines cannot run on an inactive object, so the call does nothing then.
		if (gameObject == null || !gameObject.activeInHierarchy) return;

		if (voiceSound != null)
		{
			blipSound = voiceSound;
		}
		
		// An empty newPhrase retypes the current phrase.
		phrase = newPhrase != string.Empty ? newPhrase : phrase;
		
		Reset();
		// Stopping first means a repeated call restarts the reveal instead of running two at once.
		StopCoroutine(nameof(TypeCoroutine));
		StartCoroutine(nameof(TypeCoroutine));
	}
	
	
	// Display Full Text
	public void Finish()
	{
		StopCoroutine(nameof(TypeCoroutine));
		done = true;
		if (text != null) text.text = phrase;
	}

	private IEnumerator TypeCoroutine()
	{
		while(characterIndex < tokens.Count)
		{
			// Play Sound
			if (blipSound != null && (Time.time - lastSoundTime > blipSound.audioClips[0].length))
			{
				// The timestamp and the typed event still update when playSound is false, so
				// listeners are notified at the same rate.
				if (playSound) AudioManager.Play(blipSound);
				lastSoundTime = Time.time;
				
				EventManager.shared.TriggerEvent(Notifications.UITextTypedEvent);
			}

			switch (tokens[characterIndex])
			{
				// Short (, )
				case ",":
				text.text += tokens[characterIndex];
				// A comma adds one 0.25 s beat and sentence-ending marks add two, on top of the
				// normal per-token speed wait.
				yield return beatWait;
				break;

				// Long (. ! ?)
				case ".":
				case "!":
				case "?":
				text.text += tokens[characterIndex];
				yield return beatWait;
				yield return beatWait;
				break;

				default:
				text.text += tokens[characterIndex];
				break;
			}
			
			characterIndex++;
			// Pause
			yield return speedWait;
		}
		Finish();
	}
	
	private void ParsePhrase(string phraseToParse)
	{
		// Workaround to get line info since Text.cachedTextGenerator is (almost) empty
		var rectSize = new Vector2(text.rectTransform.rect.width, text.rectTransform.rect.height);
		text.cachedTextGenerator.Populate(phraseToParse, text.GetGenerationSettings(rectSize));
		
		// Populate each character with a new line if needed
		var numberOfNewLines = 0;
		var lines = text.cachedTextGenerator.GetLinesArray();
		for (var lineIndex = 0; lineIndex < lines.Length; lineIndex++)
		{
			// numberOfNewLines shifts later line starts by the breaks already inserted. A line
			// starting at 0 or right after a '\n' gets no new break.
			var characterIndex = lines[lineIndex].startCharIdx + numberOfNewLines;
			if (characterIndex <= 0 || phraseToParse[characterIndex-1] == '\n') continue;
			phraseToParse = phraseToParse.Insert(characterIndex, "\n");
			numberOfNewLines++;
		}
		
		// Process clean string with colors.
		tokens.Clear();
		var startString = string.Empty;
		var endString = string.Empty;
		var colorTokens = new List<string>();
		for (var characterIndex = 0; characterIndex < phraseToParse.Length; characterIndex++)
		{
			startString = string.Empty;
			endString = string.Empty;
			colorTokens.Clear();
			// A tagged run such as <color=red>ab</color> becomes two tokens, <color=red>a</color>
			// and <color=red>b</color>, so every partial string stays valid rich text.
			if (phraseToParse[characterIndex] == '<' && phraseToParse.Contains(">"))
			{
				startString += phraseToParse[characterIndex];
				// Collects the opening tag up to and including its '>', stopping at the last
				// character of the phrase.
				while(phraseToParse[characterIndex] != '>' && characterIndex < phraseToParse.Length - 1)
				{
					characterIndex++;
					startString += phraseToParse[characterIndex];
				}
				characterIndex++;
				while(characterIndex < phraseToParse.Length && phraseToParse[characterIndex] != '<')
				{
					colorTokens.Add(phraseToParse[characterIndex].ToString());
					characterIndex++;
				}
				while(characterIndex < phraseToParse.Length && phraseToParse[characterIndex] != '>')
				{
					endString += phraseToParse[characterIndex];
					characterIndex++;
				}
				// Appends the closing tag's '>' only when the phrase has one.
				if (characterIndex < phraseToParse.Length) endString += phraseToParse[characterIndex];
				for (var i = 0; i < colorTokens.Count; i++)
				{
					tokens.Add(startString + colorTokens[i] + endString);
				}
			}
			else
			{
				tokens.Add(phraseToParse[characterIndex].ToString());
			}
		};
	}


}

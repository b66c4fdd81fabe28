/*
 * Plays audio events at this object's position when it is enabled or disabled, and on demand by
 * tag through Play or PlayCentered. Each skip flag swallows exactly one call of its kind and then
 * clears itself.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AudioPlayerEvent
{
    public string tag;
    public AudioEvent audioEvent;
}

public class AudioPlayer : MonoBehaviour
{
	public bool skipFirstPlay;
	public AudioEvent enableAudioEvent;
	public AudioEvent disableAudioEvent;
	public AudioPlayerEvent[] customEvents;
	public bool skipFirstEnable;
	public bool skipFirstDisable;

	void OnEnable()
	{
		if(skipFirstEnable)
		{
			skipFirstEnable = false;
			return;
		}

		if(enableAudioEvent != null)
		{
			StartCoroutine("PlayOnNextFrame", enableAudioEvent);
		}
	}

	void OnDisable()
	{
		if(skipFirstDisable)
		{
			skipFirstDisable = false;
			return;
		}

		if(disableAudioEvent != null)
		{
			AudioManager.Play(disableAudioEvent, transform.position);
		}
	}

	IEnumerator PlayOnNextFrame(AudioEvent audioEvent)
	{
		yield return new WaitForEndOfFrame();

		AudioManager.Play(audioEvent, transform.position);
	}

	public void Play(string tag, bool usePosition = true)
	{
		// The skip is used up even when the tag matches no entry.
		if(skipFirstPlay)
		{
			skipFirstPlay = false;
			return;
		}

		for(int i = 0; i < customEvents.Length; i++)
		{
			AudioPlayerEvent customEvent = customEvents[i];

			// Only the first entry with a matching tag and an audio event plays; later entries
			// with the same tag are never reached.
			if(customEvent.tag == tag && customEvent.audioEvent != null)
			{
				if(usePosition)
				{
					AudioManager.Play(customEvent.audioEvent, transform.position);
				}
				else
				{
					AudioManager.Play(customEvent.audioEvent, null);
				}

				return;
			}
		}
	}

	public void PlayCentered(string tag)
	{
		Play(tag, false);
	}
}

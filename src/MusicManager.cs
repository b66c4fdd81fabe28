/*
 * A single instance plays one music track at a time on its AudioSource. Play fades out any current
 * track through a chain of mixer snapshots while tweening the pitch down, then a coroutine
 * restores the normal snapshot and pitch and starts the new clip. PlayMusicForPlanet remembers
 * which of each planet's clips was played last.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using DORVOMEX;

[ RequireComponent( typeof( AudioSource ) ) ]
public class MusicManager : MonoBehaviour {
	public static MusicManager shared;
	
	public AudioMixer audioMixer;
	public AudioMixerSnapshot normalSnapshot;
	public AudioMixerSnapshot[] noMusicSnapshots;
	
	AudioSource musicSource;
	
	/// <summary>
	/// Maps a planet GUID to the index of the clip last played for that planet.
	/// </summary>
	Dictionary<string, int> planetMusicIndexes;
	
	void Awake() {
	    if (shared == null) {
	        shared = this;
				planetMusicIndexes = new Dictionary<string, int>();
	    } else if (shared != this) {
	        Destroy(gameObject);
	        return;
	    }
	    
	    musicSource = GetComponent<AudioSource>();
	}
	
	void Start() {
		SetVolume(PreferencesManager.GetFloat(PreferencesManager.musicVolume));
	}

	public void SetVolume(float newValue) {
		// The stored linear volume is converted to decibels for the mixer's "musicVolume"
		// parameter.
		audioMixer.SetFloat("musicVolume", AudioManager.shared.LinearToDecibels(newValue));
	}

	public void ResetPitch() {
		// The tween id includes the instance id, so Kill only stops this manager's pitch tween.
		DG.Tweening.DOTween.Kill("pitchTween_" + GetInstanceID());
		musicSource.pitch = 1.0f;
	}

	public void SetPitch(float newPitch, float time = 0.5f) {
		// The previous pitch tween is killed first so two tweens do not drive the pitch at once.
		DG.Tweening.DOTween.Kill("pitchTween_" + GetInstanceID());
		DG.Tweening.DOTween.To(() => {
			return musicSource.pitch;
		}, x => musicSource.pitch = x, newPitch, time).SetId("pitchTween_" + GetInstanceID());
	}
	
	public void PlayMusicForPlanet(PlanetInfo planetInfo, bool newTrack = false) {
		if (!planetMusicIndexes.ContainsKey(planetInfo.GUID)) {
			planetMusicIndexes.Add(planetInfo.GUID, 0);
		}
		
		// The first request for a planet uses index 0, and newTrack advances it by one. The
		// planet's musicVolume is treated as a percentage.
		planetMusicIndexes[planetInfo.GUID] += newTrack ? 1 : 0;
		planetMusicIndexes[planetInfo.GUID] = planetMusicIndexes[planetInfo.GUID].Wrap(0, planetInfo.musicClips.Length-1);
		
		MusicManager.shared.Play(planetInfo.musicClips[planetMusicIndexes[planetInfo.GUID]], planetInfo.musicVolume / 100f);
	}

	public void Play(AudioClip musicClip = null, float clipVolume = 1.0f) {
		// Requesting the clip that is already playing does not restart it.
		if (musicClip == null || (musicSource.isPlaying && musicClip == musicSource.clip)) {
			return;
		}
		
		// A playing track fades over 1 second and the new clip starts 1.1 seconds after the call;
		// from silence it starts after 0.1 seconds.
		float delayTime = musicSource.isPlaying ? 1.0f : 0.0f;
		FadeOut(delayTime);
		StartCoroutine(PlayCoroutine(musicClip, clipVolume, delayTime + 0.1f));
	}
	
	/// <summary>
	/// Restores the normal snapshot at once and resets the pitch, which the preceding FadeOut had
	/// lowered.
	/// </summary>
	IEnumerator PlayCoroutine(AudioClip musicClip, float clipVolume, float delayTime) {
		yield return new WaitForSeconds(delayTime);
		
		musicSource.Stop();
		normalSnapshot.TransitionTo(0);
		
		ResetPitch();
		
		musicSource.volume = clipVolume;
		musicSource.clip = musicClip;
		musicSource.Play();
	}

	public void Stop() {
		musicSource.Stop();
	}

	public void FadeOut(float time = 5.0f) {
		// Cancels any pending PlayCoroutine or earlier fade. Play calls FadeOut before starting
		// its own coroutine, so swapping those two calls would cancel the new track.
		StopAllCoroutines();
		StartCoroutine(LogFadeOut(time));
		SetPitch(0.5f, time);
	}

	IEnumerator LogFadeOut(float time = 5.0f) {
		// Splits the time evenly across the snapshots, then stops the source. Example: 5 seconds
		// over 4 snapshots gives 1.25 seconds per step.
		float stepTime = time / noMusicSnapshots.Length;
		
		for (int i = 0; i < noMusicSnapshots.Length; i++) {
			noMusicSnapshots[i].TransitionTo(stepTime);
			yield return new WaitForSeconds(stepTime);
		}
		
		Stop();
	}
}

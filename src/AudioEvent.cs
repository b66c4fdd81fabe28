/*
 * Asset describing how a sound is played: mixer group, clips, nested events, random or
 * simultaneous play mode, volume, and Vector2 ranges for pitch and start delay.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;


[CreateAssetMenu(menuName = "SIG - Audio Event", fileName = "New Audio Event", order = 0)]
[System.Serializable]
public class AudioEvent : ScriptableObject
{
	public enum PlayMode { Random, Simultaneous }
	
	public AudioMixerGroup audioMixerGroup;
	public int limit;
	public PlayMode playMode;
	public List<AudioClip> audioClips;
	public List<AudioEvent> audioEvents;
	public bool omitFromReplays;
	
    [Range(0, 1)]
	public float volume = 1f;
	public Vector2 pitchRange = Vector2.one;
	public Vector2 delayRange = Vector2.zero;
}

/*
 * Loops its AudioSource, fades it in from silence to a volume scaled by the player's preferences,
 * and can fade it back out.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(AudioSource))]
public class Soundbed : MonoBehaviour
{
    public float fadeTime = 3.0f;
    public float volume = 1f;

    private AudioSource audioSource;
    private float maxVolume = 1f;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.volume = 0f;
        audioSource.loop = true;

        // The target volume is the field times the effects preference. When a match scene
        // controller exists, it is further scaled by one minus the music preference: 1 × 0.8 × (1
        // − 0.25) = 0.6.
        maxVolume  = volume * PreferencesManager.GetFloat(PreferencesManager.effectsVolume);
        maxVolume = (MatchSceneController.shared == null) ? maxVolume : maxVolume * (1.0f - PreferencesManager.GetFloat(PreferencesManager.musicVolume));
    }

    private void OnDestroy()
    {
        // Both fades are tagged with this component through SetTarget, so this stops any fade
        // still running.
        DOTween.Kill(this);
    }

    // Use this for initialization
    private void Start()
    {
        DOTween.To(() => {
            return audioSource.volume;
        }, x => audioSource.volume = x, maxVolume, fadeTime).SetTarget(this);
    }

    public void FadeOut(float fadeTime = 3.0f)
    {
        DOTween.To(() => {
            return audioSource.volume;
        }, x => audioSource.volume = x, 0.0f, fadeTime).SetTarget(this);
    }
}

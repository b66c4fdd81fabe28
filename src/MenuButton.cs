/*
 * Plays the select sound whenever the button is selected, except for the first selection when
 * skipFirstSelectedAudio is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuButton : MonoBehaviour, ISelectHandler
{
    public AudioEvent selectedAudio;
    public bool skipFirstSelectedAudio;

    public void OnSelect(BaseEventData eventData)
    {
        if (skipFirstSelectedAudio) {
            skipFirstSelectedAudio = false;
            return;
        }
        AudioManager.Play(selectedAudio);
    }
}

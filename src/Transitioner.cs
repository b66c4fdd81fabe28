/*
 * Slides and fades a UI element in or out through its CanvasGroup, and plays audio when the
 * movement begins. An entrance activates the object, snaps it to the offset position and
 * alphaRange.x, then tweens to the home position and alphaRange.y. An exit does the reverse and
 * can deactivate the object at the end.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class Transitioner : MonoBehaviour
{
    public AudioEvent inAudio;
    public AudioEvent outAudio;
    public bool disableAfterOut;
    public float transitionTime = 0.5f;
    public Ease easeIn = Ease.OutSine;
    public Ease easeOut = Ease.InSine;
    public Vector3 slideDistance = Vector3.zero;
    public Vector2 alphaRange = Vector2.one;
    public float delay;

    private CanvasGroup canvasGroup;
    private Vector3 homePosition;
    private Vector3 transitionPosition;
    private bool firstTransition = true;

    void Awake()
    {
        firstTransition = true;
    }

    public bool IsTransitioning()
    {
        // Checks only tweens on the transform, meaning the move and not the fade.
        return DOTween.IsTweening(transform);
    }

    public void Transition(bool entrance = true)
    {
        if(entrance)
        {
            gameObject.SetActive(true);
        }

        // The home position and offset are captured on the first call only. For example, with home
        // (0,0,0) and slideDistance (0,-100,0), every entrance starts from (0,-100,0).
        if(firstTransition)
        {
            firstTransition = false;

            homePosition = transform.localPosition;
            transitionPosition = homePosition + slideDistance;
            canvasGroup = GetComponent<CanvasGroup>();
        }

        transform.localPosition = (entrance) ? transitionPosition : homePosition;
        canvasGroup.alpha = (entrance) ? alphaRange.x : alphaRange.y;

        transform.DOLocalMove((entrance) ? homePosition : transitionPosition, transitionTime)
                 .SetDelay(delay)
                 .SetEase((entrance) ? easeIn : easeOut).SetUpdate(UpdateType.Normal, true)
                 .OnStart(() =>
                 {
                     AudioManager.Play((entrance) ? inAudio : outAudio);
                 })
                 .OnComplete(() =>
                 {
                     if(!entrance && disableAfterOut)
                     {
                         gameObject.SetActive(false);
                     }
                 });

        canvasGroup.DOFade((entrance) ? alphaRange.y : alphaRange.x, transitionTime)
                   .SetDelay(delay)
                   .SetEase((entrance) ? easeIn : easeOut).SetUpdate(UpdateType.Normal, true);
    }
}

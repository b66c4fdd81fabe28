/*
 * Fades a CanvasGroup with a tween that ignores the time scale, so it also runs while the game is
 * paused. Each transition kills any running fade and starts from the opposite alpha. At the end
 * the callback runs, and after a fade to 0 the object destroys itself.
 */
using System;
using UnityEngine;
using DG.Tweening;

// Covers the screen between scenes: FadeIn covers it, FadeOut uncovers it and removes itself.
[RequireComponent(typeof(CanvasGroup))]
public class ScreenTransitioner : MonoBehaviour
{
    public float time = 0.5f;

    public void FadeIn(Action postTransitionDelegate = null)
    {
        Transition(1f, postTransitionDelegate);
    }

    public void FadeOut(Action postTransitionDelegate = null)
    {
        Transition(0f, postTransitionDelegate);
    }

    void Transition(float targetAlpha, Action postTransitionDelegate)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        // Stops an earlier fade so its callback and destroy do not fire during this one.
        DOTween.Kill(canvasGroup);
        canvasGroup.alpha = 1f - targetAlpha;
        canvasGroup.DOFade(targetAlpha, time).SetUpdate(true).OnComplete(() => {
            if (postTransitionDelegate != null) {
                postTransitionDelegate();
            }
            // Only FadeOut, whose target is 0, removes the object; after FadeIn it stays to cover
            // the screen.
            if (targetAlpha < 1f) {
                Destroy(gameObject);
            }
        });
    }

    void OnDestroy()
    {
        // Kills the tween so its completion cannot run after the object is gone.
        DOTween.Kill(GetComponent<CanvasGroup>());
    }
}

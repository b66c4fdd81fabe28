using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

// controls the screen fader

[RequireComponent(typeof(Image))]
public class ScreenFader : MonoBehaviour
{
    public int steps = 10;
    public float time = 0.5f;
    
    // PRIVATE -----
    
    private Image fader;
    private Action postFadeMethod;

    private WaitForSeconds stepWait;

    private void Awake()
    {
        // Built once from the values at Awake. With 0.5 s over 10 steps, each wait is 0.05 s, and
        // later edits to time or steps don't change it.
        stepWait = new WaitForSeconds(time / steps);
        fader = GetComponent<Image>();
    }

    private void OnEnable()
    {
        // prevent freezing
        Tools.EnabledEvent(this);
    }

    private void OnDisable()
    {
        // prevent freezing
        Tools.DisabledEvent(this);
    }

    // set the fade-out to a specific alpha, which matches what the object's original alpha would be
    void SetAlpha(float newAlpha)
    {
        var newColor = fader.color;
        newColor.a = newAlpha;
        fader.color = newColor;
    }
    
    public void FadeIn(Action postFadeDelegate = null)
    {
        postFadeMethod = postFadeDelegate;
        
        // Cancels an unfinished fade. Its callback was already replaced above, so the old callback
        // never runs.
        StopAllCoroutines();
        StartCoroutine(FadeCoroutine(0f));
    }

    public void FadeOut(Action postFadeDelegate = null)
    {
        postFadeMethod = postFadeDelegate;
        
        StopAllCoroutines();
        StartCoroutine(FadeCoroutine(1f));
    }

    private IEnumerator FadeCoroutine(float targetAlpha)
    {
        // Every fade starts from the opposite extreme, whatever the current alpha. A fade-out
        // therefore always climbs by 0.1 per step with 10 steps.
        SetAlpha(1-targetAlpha);
        var alphaStep = (targetAlpha - fader.color.a) / steps;
        
        for (var step = 0; step < steps; ++step)
        {
            var newColor = fader.color;
            newColor.a += alphaStep;
            fader.color = newColor;
            yield return stepWait;
        }
        
        // force it to some exact values so things don't break, clean everything up
        SetAlpha(targetAlpha);
        postFadeMethod?.Invoke();
        // The callback runs before this. A finished fade-in destroys the fader, so each instance
        // fades in only once.
        if(targetAlpha < 1f) Destroy(gameObject);
    }
}

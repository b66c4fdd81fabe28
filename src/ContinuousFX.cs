/*
 * Applies ongoing random jitter to a sprite or UI element. Positional shake, scale squash and
 * cumulative wiggle run on each physics step, and optional coroutines swap colours or flicker
 * alpha at fixed intervals. OnEnable records the resting position, scale and alpha and starts the
 * coroutines. OnDisable puts position and scale back. When a RectTransform is present, its
 * anchored position replaces the local position for both shake and restore.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class ContinuousFX : MonoBehaviour
{
	//--------------------------------------------------------------
	// Public

    public float shakeAmount                        = 0.0f;
    public float squashAmount                       = 0.0f;

    /// <summary>
    /// Per-step translation range for each axis. Unlike shake, it is added to the current position,
    /// so the offsets accumulate instead of returning to rest.
    /// </summary>
    public Vector2 wiggleRange                      = Vector2.zero;

    public bool randomizeColor                      = false;
    /// <summary>
    /// When this array is empty, UpdateColor generates random light colours instead.
    /// </summary>
    public Color[] colorsToRandomize 	            = default(Color[]);

    public bool flickers                            = false;
    public float flickerRate                        = 0.025f;

    /// <summary>
    /// Min-max alpha ranges. Each flicker tick picks one of the two with equal odds.
    /// </summary>
    public Vector2 flickerOnRange                   = Vector2.one;
    public Vector2 flickerOffRange                  = Vector2.zero;

	//--------------------------------------------------------------
	// Private
	
    private WaitForSeconds flickerRateWait;

    /// <summary>
    /// Seconds between colour changes.
    /// </summary>
    private float updateInterval                    = 0.05f;
    private WaitForSeconds updateIntervalWait;

    private Vector3 originalPosition;
    private Vector3 originalScale;

    private Vector2 originalRectPosition;

    private float originalAlpha                     = 1.0f;

    private SpriteRenderer spriteRenderer           = null;
    private Image image                             = null;
    private RectTransform rectTransform             = null;

	//--------------------------------------------------------------
	// Awake
    public void Awake()
    {
        spriteRenderer                              = GetComponent<SpriteRenderer>();
        image                                       = GetComponent<Image>();
        rectTransform                               = GetComponent<RectTransform>();
    }

    //--------------------------------------------------------------
    // OnEnable
    private void OnEnable()
    {
        // Original
        originalPosition                            = transform.localPosition;
        originalScale                               = transform.localScale;

        if(rectTransform != null)
        {
            originalRectPosition                    = rectTransform.anchoredPosition;
        }

        // Sprite alpha takes priority over Image alpha, and 1 is used when neither exists. Only
        // generated random colours reuse this value.
        originalAlpha                               = (spriteRenderer != null) ? spriteRenderer.color.a : (image != null) ? image.color.a : 1.0f;

        // Create Wait Objects
        flickerRateWait                             = new WaitForSeconds(flickerRate);
        // The waits are rebuilt on every enable, so a changed flickerRate takes effect the next
        // time the object is enabled. Stopping coroutines first keeps a re-enable from running a
        // second copy of each loop.
        updateIntervalWait                          = new WaitForSeconds(updateInterval);
        
        // Cleanup
        StopAllCoroutines();

        // Start Routines
        if(randomizeColor)
        {
            StartCoroutine("UpdateColor");
        }

        if(flickers)
        {
            StartCoroutine("UpdateFlicker");
        }
    }

    private void OnDisable()
    {
        if (rectTransform != null)
        {
            // Only one of the two positions is restored, the same one FixedUpdate shakes.
            rectTransform.anchoredPosition = originalRectPosition;
        }
        else
        {
            transform.localPosition = originalPosition;
        }

        transform.localScale = originalScale;
    }

    private IEnumerator UpdateFlicker()
    {
        while(true)
        {
            float onAlpha                           = Random.Range(flickerOnRange.x, flickerOnRange.y);
            float offAlpha                          = Random.Range(flickerOffRange.x, flickerOffRange.y);

            // With the default ranges the on value is always 1 and the off value 0, so the object
            // blinks fully on or fully off.
            float alpha                             = (Random.value < 0.5f) ? offAlpha : onAlpha;

            if(spriteRenderer != null)
            {
                spriteRenderer.color                = spriteRenderer.color.SetAlpha(alpha);
            }

            if(image != null)
            {
                image.color                         = image.color.SetAlpha(alpha);
            }

            yield return flickerRateWait;
        }
    }
    private IEnumerator UpdateColor()
    {
        while(true)
        {
            // Generated colours keep each channel between 0.5 and 1 and use the resting alpha.
            // Colours from the array are used as they are, alpha included.
            Color randomColor                       = (colorsToRandomize.Length == 0) ? new Color(Random.Range(0.5f, 1.0f), Random.Range(0.5f, 1.0f), Random.Range(0.5f, 1.0f), originalAlpha) : colorsToRandomize[Random.Range(0, colorsToRandomize.Length)];

            if(spriteRenderer != null)
            {
                spriteRenderer.color                = randomColor;
            }

            if(image != null)
            {
                image.color                         = randomColor;
            }

            yield return updateIntervalWait;
        }
    }

    /// <summary>
    /// Shake and squash are recomputed from the stored rest values on each step, so they never
    /// drift. Wiggle is cumulative.
    /// </summary>
    public void FixedUpdate()
    {
        if(shakeAmount > 0)
        {
            if (rectTransform != null)
            {
                rectTransform.anchoredPosition      = new Vector2(originalRectPosition.x + Random.value * shakeAmount - shakeAmount / 2, originalRectPosition.y + Random.value * shakeAmount - shakeAmount / 2);
            }
            else
            {
                transform.localPosition             = new Vector3(originalPosition.x + Random.value * shakeAmount - shakeAmount / 2, originalPosition.y + Random.value * shakeAmount - shakeAmount / 2, originalPosition.z);
            }
        }

        if(squashAmount > 0)
        {
            // The z scale stays at rest. A squash of 0.4 on scale 1 gives x and y each between 0.8
            // and 1.2, picked independently.
            transform.localScale                    = new Vector3(originalScale.x + Random.value * squashAmount - squashAmount / 2, originalScale.y + Random.value * squashAmount - squashAmount / 2, originalScale.z);
        }

        if(wiggleRange != Vector2.zero)
        {
            // Float Random.Range includes both ends. A range of (-0.01, 0.01) moves up to 0.01 per
            // axis per physics step.
            transform.Translate(Random.Range(wiggleRange.x, wiggleRange.y), Random.Range(wiggleRange.x, wiggleRange.y), 0);
        }
    }
}

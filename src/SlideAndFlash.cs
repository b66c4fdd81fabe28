/*
 * Plays an entrance effect on a sprite or UI graphic. After a fixed delay and then a random one,
 * the object appears offset from its resting position and slides back while tweening from
 * startColor to endColor. It then flashes several times by switching colour and a shader
 * brightness value. The resting position is taken from the local position in Awake, and the
 * animation starts automatically there. Animate restarts the sequence, and FinishAnimating snaps
 * to the final state. Both stop the coroutine and the DOTween tweens on the transform and on this
 * component, which OnDisable also kills.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

using DG;
using DG.Tweening;
using Rewired;
using MEC;
using Coroutine = MEC.Timing;


public class SlideAndFlash : MonoBehaviour
{

    #region -= VARIABLES =-

    // Public
    public float speedMultiplier = 1f;
    public Vector2 delayTime = Vector2.zero;
    public float preDelayTime = 0f;
    public float slideTime = 1f;
    public Vector2 distance = Vector2.zero;

    public bool flashToBlack = false;
    public int flashTimes = 5;
    public Color startColor = Color.white;
    public Color endColor = Color.white;

    public float brightness
    {
	    // The material must expose a _BrightnessAmount float; the flash sets it to 2 for the
	    // bright phase and 1 for normal.
	    get { return material.GetFloat("_BrightnessAmount"); }
	    set { material.SetFloat("_BrightnessAmount", value); }
    }

    public Color color
    {
	    // Uses the SpriteRenderer when one exists, otherwise the UI graphic found in Awake.
	    get { return spriteRenderer ? spriteRenderer.color : image.color; }
	    set { if (spriteRenderer) spriteRenderer.color = value; else image.color = value; }
    }

    public AudioEvent beginAudio;
    public AudioEvent endAudio;

    // Private
    private SpriteRenderer spriteRenderer;
    private MaskableGraphic image;
    private Material material
    {
	    // UI graphics take their material from the CanvasRenderer, and the setter only affects
	    // sprites.
	    get { return spriteRenderer == null ? GetComponent<CanvasRenderer>().GetMaterial() : spriteRenderer.material; }
	    set { if (spriteRenderer != null) spriteRenderer.material = value; }
    }

    private Material sharedMaterial
    {
	    get { return spriteRenderer == null ? GetComponent<CanvasRenderer>().GetMaterial() : spriteRenderer.sharedMaterial; }
	    set { if (spriteRenderer == null) GetComponent<CanvasRenderer>().SetMaterial(value, 0); else spriteRenderer.sharedMaterial = value; }
    }
    private Vector3 startPosition;
    private Vector3 endPosition;

    private Material defaultMaterial;

    private int direction = 1;

    // Coroutines
    private WaitForSeconds preDelayTimeWait;
    private WaitForSeconds slideTimeWait;
    private WaitForSeconds flashTimeWait;

    #endregion

    #region -= UNITY METHODS =-

    // Use this for initialization
    void Awake ()
	{
		// Setup to flash sprites and images
		spriteRenderer = GetComponent<SpriteRenderer>();
		image = GetComponent<MaskableGraphic>();

		endPosition = transform.localPosition;

		// Kept so FinishAnimating can restore the material that was in use at startup.
		defaultMaterial = sharedMaterial;

		preDelayTimeWait = new WaitForSeconds(preDelayTime);
		// The waits are built once here, so later changes to preDelayTime, slideTime or
		// speedMultiplier do not change them, while the random delay and the tween durations read
		// the current values.
		slideTimeWait = new WaitForSeconds(slideTime * speedMultiplier);
		flashTimeWait = new WaitForSeconds(0.02f);

		Animate(1);
	}


	void OnDisable()
	{
		DOTween.Kill(transform, false);
		DOTween.Kill(this, false);
		StopAllCoroutines();
	}
    #endregion

    #region -= METHODS =-

	public void SetVisible(bool isVisible)
	{
		if (spriteRenderer != null) spriteRenderer.enabled = isVisible;
		else image.enabled = isVisible;
	}

	public void SetStartPosition()
	{
		startPosition = endPosition;
		// direction flips the offset: with distance (5, 0) and direction -1, an end at (0, 0)
		// gives a start at (-5, 0).
		startPosition.x += distance.x * direction;
		startPosition.y += distance.y * direction;
	}


	public void Animate(int fromDirection = 1)
	{
		direction = fromDirection;
		// Clears any running sequence first, so two coroutines never drive the same object.
		FinishAnimating();
		StartCoroutine(nameof(AnimateCoroutine));
	}
	
	
	private IEnumerator AnimateCoroutine()
	{
		// Pre-Delay Wait
		SetStartPosition();
		SetVisible(false);
		yield return preDelayTimeWait;

		// Delay Wait
		yield return new WaitForSeconds(UnityEngine.Random.Range(delayTime.x, delayTime.y) * speedMultiplier);
		
		// Start
		SetVisible(true);
		transform.localPosition = startPosition;
		
		AudioManager.Play(beginAudio);
		
		// Set position tweens
		if (slideTime > 0f)
		{
			// With slideTime 0 no slide or colour tween runs, and the object waits at the start
			// position until FinishAnimating moves it.
			transform.DOLocalMove(endPosition, slideTime * speedMultiplier).SetEase(Ease.OutSine);
			color = startColor;
			DOTween.To(() => color, x => { color = x; }, endColor, slideTime * speedMultiplier).SetTarget(this);
		}
		
		yield return slideTimeWait;
		
		// Flash
		AudioManager.Play(endAudio);

		// Each flash takes two 0.02-second waits, so the default five flashes last about 0.2
		// seconds.
		for (var i = 0; i < flashTimes; i++)
		{
			color = Color.white;
			brightness = 2;
			yield return flashTimeWait;
			color = flashToBlack ? Color.black : endColor;
			brightness = 1;
			yield return flashTimeWait;
		}
		
		color = endColor;
		// Snaps position, colour and material to their final values.
		FinishAnimating();
	}
	
	
	private void FinishAnimating()
	{
		StopCoroutine(nameof(AnimateCoroutine));
		DOTween.Kill(transform, false);
		DOTween.Kill(this, false);

		transform.localPosition = endPosition;
		color = endColor;
		material = defaultMaterial;
	}

    #endregion
}

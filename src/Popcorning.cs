/*
 * Animates a floating label. It slides by `travelDistance` over `lifeTime`, fades to clear over
 * `fadeTime`, then destroys itself. The defaults give 1 s of travel, 0.25 s of fade and
 * destruction at 1.25 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class Popcorning : MonoBehaviour 
{
	public Text textLabel = null;
	private RectTransform rectTransform = null;

	public Vector2 travelDistance = Vector2.zero;
	public float lifeTime = 1f;
	public float fadeTime = 0.25f;

	private void Start()
	{
		rectTransform = GetComponent<RectTransform> ();
		StartCoroutine ("Popcorn");
	}

	private void OnDisable()
	{
		// Kills the tweens so they do not keep animating a disabled or destroyed object.
		DOTween.Kill (rectTransform);
		DOTween.Kill (textLabel);
	}

	private IEnumerator Popcorn()
	{
		rectTransform.DOAnchorPos (travelDistance, lifeTime).SetRelative (true).SetEase (Ease.OutQuart);
		textLabel.DOColor (Color.clear, fadeTime).SetDelay (lifeTime);

		yield return new WaitForSeconds (lifeTime + fadeTime);
		DOTween.Kill (rectTransform);
		DOTween.Kill (textLabel);
		GameObject.Destroy (gameObject);
	}
}

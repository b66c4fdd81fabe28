/*
 * Wanders the object between random nearby points with smoothstep easing. Each leg picks a target
 * within `distanceRange` on both axes and a duration within `timeRange`, then starts the next leg.
 * Half a second after it goes off screen, the current leg is cancelled and a tween moves it back
 * toward the origin, after which wandering resumes.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class RandomFlight : MonoBehaviour 
{
	public Vector2 distanceRange = new Vector2 (-5f, 5f);
	public Vector2 timeRange = new Vector2 (5f, 15f);

	void OnEnable()
	{
		StartCoroutine ("MoveToNewPoint");
	}

	void OnDisable()
	{
		DOTween.Kill (transform);
		StopAllCoroutines ();
	}

	private IEnumerator MoveToNewPoint()
	{
		// Reseeds Unity's shared `Random` state, which every other user of `Random` also reads.
		Random.InitState (Random.Range (0, GetInstanceID ()));

	    Vector3 startingPoint = transform.position;
		Vector3 targetPoint = new Vector3 (startingPoint.x + Random.Range (distanceRange.x, distanceRange.y), startingPoint.y + Random.Range (distanceRange.x, distanceRange.y), startingPoint.z);

		float flightTime = Random.Range (timeRange.x, timeRange.y);
		float elapsedTime = 0f;

		while (elapsedTime < flightTime)
		{
			// Smoothstep eases in and out. Halfway through the time the object is at exactly half
			// the distance.
			transform.position = Vector3.Lerp (startingPoint, targetPoint, Mathf.SmoothStep (0f, 1f, elapsedTime / flightTime));
			elapsedTime += Time.deltaTime;
			yield return new WaitForEndOfFrame ();
		}

		StartCoroutine ("MoveToNewPoint");
	}

	private void OnBecameInvisible() 
	{
		if (!Application.isPlaying)
			return;

		Invoke ("MoveBackInView", 0.5f);
	}

	private void MoveBackInView()
	{
		// With the default (-5,5) this is 5, so the return moves 1–5 units on each axis.
		float absDistanceExtreme = Mathf.Abs(Mathf.Max (distanceRange.x, distanceRange.y));
		// Moves in the direction of the origin on each axis: positive when the coordinate is
		// negative, negative otherwise.
		float xValue = transform.position.x < 0f ? Random.Range(1f, absDistanceExtreme) : Random.Range(-1f, -absDistanceExtreme);
		float yValue = transform.position.y < 0f ? Random.Range(1f, absDistanceExtreme) : Random.Range(-1f, -absDistanceExtreme);
		
		StopCoroutine ("MoveToNewPoint");
		DOTween.Kill (transform);
		if (transform != null) 
		{
			// The move is relative, so the offsets above are added to the current position over 5
			// s.
			transform.DOMove (new Vector3(xValue, yValue, transform.position.z), 5f).SetRelative (true).SetEase(Ease.InOutSine).OnComplete (() =>
				{
					StartCoroutine ("MoveToNewPoint");
				});
		}
	}
}

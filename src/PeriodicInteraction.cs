/*
 * While visible, repeatedly calls `Interact(false)` on this object's `Tile`, if it has one, and
 * invokes `unityEvent` at random intervals. Going off screen stops all coroutines, so each return
 * to view starts again from `initialDelay`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PeriodicInteraction : MonoBehaviour 
{
	public UnityEvent unityEvent = null;
	public float initialDelay = 0f;

	public Vector2 periodTimeRange = Vector2.one;
	private float periodTime = 1f;

	private Tile target = null;

	void Start()
	{
		target = GetComponent<Tile> ();
	}

	private void OnBecameVisible()
	{
		StartCoroutine ("InteractCoroutine");
	}

	private void OnBecameInvisible()
	{
		StopAllCoroutines ();
	}

	private IEnumerator InteractCoroutine()
	{
		yield return new WaitForSeconds (initialDelay);
		// The first wait uses half the range. With `periodTimeRange` (2,6) the first action comes
		// 1–3 s after the delay and later ones every 2–6 s.
		periodTime = Random.Range (periodTimeRange.x / 2f, periodTimeRange.y / 2f);
		yield return new WaitForSeconds (periodTime);

		while (true)
		{
			if (target != null)
			{
				target.Interact (false);
			}

			unityEvent.Invoke ();

			periodTime = Random.Range (periodTimeRange.x, periodTimeRange.y);
			yield return new WaitForSeconds (periodTime);
		}
	}
}

/*
 * Moves the object back and forth around its starting local position with chained sine tweens.
 * Each completed tween calls `UpdateOffset`, which picks the next offset and starts the next
 * tween. Targets alternate between the low and high ends of `xRange` and `yRange`, and the first
 * move covers only half the distance. Disabling kills the tweens; enabling starts the cycle again.
 */
using UnityEngine;
using DG.Tweening;

public class Oscillation : MonoBehaviour 
{
	public bool randomizeDistance = false;

	[HideInInspector]
	private Vector3 startPosition = Vector3.zero;
	private Vector3 newOffset = Vector3.zero;
	private bool directionToggle = false;
	private bool initialOffset = false;

	public Vector2 xRange = Vector2.zero;
	public Vector2 yRange = Vector2.zero;

	public float time = 1f;

	void Awake()
	{
		startPosition = transform.localPosition;
	}

	void OnEnable()
	{
		newOffset = Vector3.zero;
		// Set to true so the flip in `UpdateOffset` makes the first target the high end of the
		// ranges.
		directionToggle = true;
		initialOffset = true;
		UpdateOffset ();
	}

	void OnDisable()
	{
		DOTween.Kill (transform);
	}

	void UpdateOffset()
	{
		directionToggle = !directionToggle;

		if (randomizeDistance) 
		{
			// Random mode picks between the current offset and the range end in the current
			// direction, so each swing can be shorter than the full range.
			newOffset.x = directionToggle ? Random.Range(xRange.x, newOffset.x) : Random.Range(newOffset.x, xRange.y);
			newOffset.y = directionToggle ? Random.Range(yRange.x, newOffset.y) : Random.Range(newOffset.y, yRange.y);
		}
		else
		{
			// With `xRange` (-2,2) the targets go +1 (the halved first move), then -2, +2, -2 and
			// so on.
			newOffset.x = directionToggle ? xRange.x : xRange.y;
			newOffset.y = directionToggle ? yRange.x : yRange.y;
		}

		if (initialOffset) 
		{
			newOffset *= 0.5f;
			initialOffset = false;
		}

		transform.DOLocalMove (startPosition + newOffset, time).SetEase (Ease.InOutSine).OnComplete (() =>
			{
				UpdateOffset();
			});
	}
}

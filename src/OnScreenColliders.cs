/*
 * Disables this object's box and circle colliders while its renderer is off screen and re-enables
 * them when it shows again. A collider type that is absent is skipped.
 */
using UnityEngine;

public class OnScreenColliders : MonoBehaviour 
{
	private BoxCollider2D boxCollider2D = null;
	private CircleCollider2D circleCollider2D = null;

	private void Awake()
	{
		boxCollider2D = GetComponent<BoxCollider2D> ();
		circleCollider2D = GetComponent<CircleCollider2D> ();
	}

	private void OnBecameInvisible()
	{
		if (boxCollider2D != null) 
		{
			boxCollider2D.enabled = false;
		}

		if (circleCollider2D != null) 
		{
			circleCollider2D.enabled = false;
		}
	}

	void OnBecameVisible()
	{
		if (boxCollider2D != null) 
		{
			boxCollider2D.enabled = true;
		}

		if (circleCollider2D != null) 
		{
			circleCollider2D.enabled = true;
		}
	}
}

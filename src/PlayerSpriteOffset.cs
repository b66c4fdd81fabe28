/*
 * While a collider with a `PlayerController` in its parents stays inside this trigger, sets that
 * player's `spriteOffset` on every physics step.
 */
using UnityEngine;

public class PlayerSpriteOffset : MonoBehaviour 
{
	public Vector2 spriteOffset = Vector2.zero;

	private void OnTriggerStay2D(Collider2D other)
	{
		PlayerController playerController = other.gameObject.GetComponentInParent<PlayerController> ();
		if (playerController != null) 
		{
			playerController.spriteOffset = spriteOffset;
		}
	}
}

/*
 * Scales the velocity of a projectile-tagged object by `velocityMultiplier` when it hits or enters
 * this object's collider. Solid colliders and triggers are handled the same way.
 */
using UnityEngine;
using QUAMEBEX;

public class ProjectileDamping : MonoBehaviour 
{
	public float velocityMultiplier = 0.5f;

	void OnCollisionEnter2D(Collision2D collision2D)
	{
		CheckProjectileCollision (collision2D.gameObject);
	}

	void OnTriggerEnter2D(Collider2D collider2D)
	{
		CheckProjectileCollision (collider2D.gameObject);
	}

	private void CheckProjectileCollision(GameObject projectileObject)
	{
		if (projectileObject.CompareTag (Constants.Tag_Projectile)) 
		{
			// Searches parents too, because the tagged collider may sit on a child of the
			// `Projectile`.
			Projectile projectile = projectileObject.GetComponentInParent<Projectile> ();
			if (projectile != null) 
			{
				projectile.MultiplyVelocity (velocityMultiplier);
			}
		}
	}
}

/*
 * Checks its particle system every frame. When no particles are left alive, it deactivates the
 * object if `deactivate` is set and destroys it otherwise. The check is skipped when no particle
 * system was found.
 */
using UnityEngine;

public class ParticleSystemAutoDestroyer : MonoBehaviour 
{
	public bool deactivate = false;

	private ParticleSystem particles = null;

	public void Start()
	{
		particles = GetComponent<ParticleSystem>();
    }

	public void Update () 
	{
		if (particles && !particles.IsAlive())
		{
			if (deactivate) 
			{
				particles.gameObject.SetActive (false);
			}
			else 
			{
				GameObject.Destroy(gameObject);
			}
		}
	}
}

/*
 * On `Awake`, restarts this object's particle system with a random seed from 0 to 999. The seed is
 * applied while the system is stopped, so copies of one prefab play out differently.
 */
using UnityEngine;

public class ParticleSeedRandomizer : MonoBehaviour 
{
	private ParticleSystem particles = null;

	private void Awake()
	{
		particles = GetComponent<ParticleSystem> ();

		if (particles != null) 
		{
			particles.Stop ();
			particles.randomSeed = (uint)Random.Range (0, 1000);
			particles.Simulate (0f, true, true);
			particles.Play ();
		}
	}
}

/*
 * On each client start, gives the effects a palette from the synced colors and stuns players
 * around a point pulled toward those nearby.
 */
using UnityEngine;
using UnityEngine.Networking;

#pragma warning disable CS0618

public class BlastBarrier : NetworkBehaviour {

	[SyncVar] public Color color1;
	[SyncVar] public Color color2;

	public ContinuousFX[] fxTargets;

	public float stunRadius = 0.5f;
	public float stunForce = 500;
	public float stunTime = 0.5f;

	public override void OnStartClient () {
		for (int i = 0; i < fxTargets.Length; i++) {
			// Palette: both colors, each halfway to white, and plain white.
			fxTargets[i].colorsToRandomize = new Color[]{color1, color2, Color.Lerp(color1, Color.white, 0.5f), Color.Lerp(color2, Color.white, 0.5f), Color.white };
		}

		// Find center of any players
		Vector3 center = transform.position;
		Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, stunRadius);
    for (int i = 0; i < hits.Length; i++) {
      if (hits[i].CompareTag(Constants.Tag_Player)) {
        // Halfway averaging weighs later hits most: with the barrier at x=0 and players at 2 then
        // 4, the center becomes 1, then 2.5.
        center = (center + hits[i].GetComponentInParent<PlayerController>().transform.position) / 2;
      }
    }
		Tools.StunPlayers(center, stunRadius, stunForce, null, stunTime, false);
	}
}

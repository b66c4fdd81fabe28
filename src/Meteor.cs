/*
 * Drops a meteor sprite from a fixed height onto its shadow, then stuns players around the impact.
 * In Awake the server picks a random downward speed, which reaches clients through a SyncVar;
 * Awake then lifts the sprite and starts Fall. Fall moves the meteor each unpaused frame and grows
 * and darkens the shadow as it nears. On landing the server stuns players, shows the destruction
 * effects and destroys the object. Clients show the effects through OnNetworkDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(DestructionEffects))]
public class Meteor : NetworkBehaviour
{
	public GameObject meteor;
	public GameObject shadow;
	public ParticleSystem trail;
	public DestructionEffects destructionEffects;
	public AudioEvent fallingAudio;

	public float impactRadius = 3.0f;
	public float impactForce = 500.0f;
	/// <summary>
	/// Units per frame, not per second, because Translate is applied once per frame. At 0.02 the
	/// 15-unit drop takes 750 frames.
	/// </summary>
	public Vector2 speedRange = new Vector2 (0.02f, 0.03f);
	public float audioLoopTime = 0.1f;
	public float stunTime = 2.0f;

	[SyncVar]
	private Vector3 speed;

	private SpriteRenderer shadowSpriteRenderer;
	private Vector3 initialShadowScale;
	private float initialDistance = 15.0f;
	private float lastAudioTime = 0.0f;

	void Awake ()
	{
		shadowSpriteRenderer = shadow.GetComponent <SpriteRenderer> ();

		if (NetManager.shared.IsServer ()) {
			float s = Random.Range (speedRange.x, speedRange.y);
			speed = new Vector3 (0.0f, -s);
		}

		meteor.transform.Translate (0, initialDistance, 0);
		initialShadowScale = shadow.transform.localScale;
		StartCoroutine (Fall ());
	}

	public override void OnNetworkDestroy ()
	{
		base.OnNetworkDestroy ();
		Died ();
	}

	void Died ()
	{
		// Moving the trail off the meteor keeps it alive when the meteor is deactivated, so its
		// particles can fade out.
		trail.transform.parent = transform;
		trail.Stop ();
		meteor.SetActive (false);
		shadow.SetActive (false);
		destructionEffects.SpawnEffects (transform.position);
		Tools.CameraShake (0.5f);
	}

	IEnumerator Fall ()
	{
		// The speed is purely vertical, so the loop ends once the meteor reaches the shadow's
		// height.
		while (meteor.transform.position.y > shadow.transform.position.y) {
			if (!GameState.shared.paused) {
				meteor.transform.Translate (speed);
				shadow.transform.position = new Vector3 (meteor.transform.position.x, shadow.transform.position.y, shadow.transform.position.z);

				Color c = Color.white;
				// t is the fraction fallen. Halfway down (7.5 units above) t = 0.5, which gives
				// alpha 0.35 and half scale. At the start, t = 0 gives scale zero and alpha 0.1.
				float t = (shadow.transform.position.y + initialDistance - meteor.transform.position.y) / initialDistance;
				c.a = 0.1f + t * 0.5f;
				shadowSpriteRenderer.color = c;
				shadow.transform.localScale = initialShadowScale * t;

				if (Time.time - lastAudioTime > audioLoopTime) {
					AudioManager.Play (fallingAudio, transform.position);
					lastAudioTime = Time.time;
				}
			}
			yield return new WaitForEndOfFrame ();
		}

		if (NetManager.shared.IsServer ()) {
			// Only the server applies the stun and destroys the object.
			Tools.StunPlayers (transform.position, impactRadius, impactForce, null, stunTime);
			Died ();
			Destroy (gameObject);
		}
	}
}

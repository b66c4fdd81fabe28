/*
 * Runs a physics mine cart that rolls along a single axis. It is pushed by Interact impulses and
 * collisions. Awake freezes rotation and the off-axis position, orients the particles and records
 * the start position for map resets. FixedUpdate caps the speed, eases a nearly stopped cart
 * toward whole-number coordinates and pins the off-axis coordinate. LateUpdate spins the wheels
 * and scales particles and track sounds with speed. Collisions destroy builder blocks or clear
 * teleport targets, and touching a player pushes players away.
 */
using UnityEngine;

public class MineCart : MonoBehaviour
{
	public SpriteRenderer[] wheels;
	public bool isHorizontal = true;
	public AudioEvent trackAudio;
	public float audioRate = 5.0f;
	public ParticleSystem particles;
	public Vector3 particlesPositive = Vector3.zero;
	public Vector3 particlesNegative = Vector3.zero;
	public float particleRate = 5.0f;
	public float stunTime = 1.0f;
	public Collider2D stunCollider;
	public float lerpSpeed = 5.0f;
	public float maxVelocity = 5.0f;
	public bool destroysBuilderBlocks = true;
	public bool destroysTeleporterTargets = true;

	private float lastTrackAudioTime;
	private Rigidbody2D rbody2D;
	private ParticleSystem.EmissionModule emitter;
	private Vector3 correctedPosition;
	private Vector3 startPosition;

	void Awake ()
	{
		rbody2D = GetComponent <Rigidbody2D> ();
		// Horizontal carts freeze Y and vertical carts freeze X, leaving one axis free.
		rbody2D.constraints = RigidbodyConstraints2D.FreezeRotation | (isHorizontal ? RigidbodyConstraints2D.FreezePositionY : RigidbodyConstraints2D.FreezePositionX);
		emitter = particles.emission;
		// Horizontal carts turn their particles 90 degrees.
		particles.transform.eulerAngles = new Vector3 (0.0f, 0.0f, isHorizontal ? 90.0f : 0.0f);

		correctedPosition = startPosition = this.transform.position;

		EventManager.shared.StartListening (this, Notifications.MapResetEvent, MapResetEvent);
	}

	void MapResetEvent (System.Collections.Hashtable data)
	{
		rbody2D.isKinematic = true;
		transform.position = startPosition;
		rbody2D.isKinematic = false;
	}
	
	public void Interact (float forceRange)
	{
		// The impulse is random on both axes within ±forceRange. The frozen axis ignores its part.
		rbody2D.AddForce (new Vector2 (Random.Range (-forceRange, forceRange), Random.Range (-forceRange, forceRange)), ForceMode2D.Impulse);
	}

	void LateUpdate ()
	{
		for (int i = 0; i < wheels.Length; i++) {
			if (isHorizontal) {
				// Only horizontal carts spin their wheels, by -velocity.x degrees each frame.
				wheels [i].transform.Rotate (0, 0, -rbody2D.velocity.x);
			}
		}

		// Emission scales with speed: at speed 5 with particleRate 5 the multiplier is 1.
		emitter.rateOverTimeMultiplier = rbody2D.velocity.magnitude / particleRate;
		// The positive offset is used when moving toward +x or +y. Otherwise, including at rest,
		// the negative offset is used.
		particles.transform.localPosition = (rbody2D.velocity.x > 0 || rbody2D.velocity.y > 0) ? particlesPositive : particlesNegative;

		if (rbody2D.velocity.magnitude > 0.0f) {
			// The sound interval shrinks with speed. With audioRate 5, a speed of 5 plays once a
			// second and a speed of 2.5 plays every two seconds.
			if (Time.time - lastTrackAudioTime > audioRate / rbody2D.velocity.magnitude) {
				AudioManager.Play (trackAudio, transform.position);
				lastTrackAudioTime = Time.time;
			}
		}
	}

	void FixedUpdate ()
	{
		rbody2D.velocity = Vector2.ClampMagnitude (rbody2D.velocity, maxVelocity);

		if (rbody2D.velocity.magnitude < 0.25f) {
			//clamp the cart to snap to the center of a tile
			rbody2D.isKinematic = true; //cheesin' dat physics
			rbody2D.velocity = Vector2.zero;
			// Each step covers part of the remaining distance. With lerpSpeed 5 and a 0.02 step,
			// that is 10%.
			transform.position = Vector3.Lerp (transform.position, transform.position.Round (), Time.deltaTime * lerpSpeed);
			rbody2D.isKinematic = false;
		}

		//maintain the position of the cart along the perpendicular axis
		correctedPosition.x = isHorizontal ? transform.position.x : correctedPosition.x;
		correctedPosition.y = isHorizontal ? correctedPosition.y : transform.position.y;
		// The off-axis coordinate is set only in Awake, so the cart cannot drift sideways.
		transform.position = correctedPosition;
	}

	/*
	 * Interactions
	 */

	void OnCollisionEnter2D (Collision2D collision2D)
	{
		// A builder block hit returns early, so the teleport target check is skipped.
		if (destroysBuilderBlocks) {
			BuilderBlock builderBlock = collision2D.gameObject.GetComponentInParent <BuilderBlock> ();
			if (builderBlock != null) {
				builderBlock.GetComponent <Mortality> ().Kill ();
				return;
			}
		}

		if (destroysTeleporterTargets) {
			TeleportTarget teleportTarget = collision2D.gameObject.GetComponentInParent <TeleportTarget> ();
			if (teleportTarget != null) {
				teleportTarget.Clear ();
				return;
			}
		}
	}

	void OnTriggerEnter2D (Collider2D collider2D)
	{
		if (collider2D.gameObject.CompareTag (Constants.Tag_Player)) {
			// Players are pushed away from the touching player's position, not from the cart.
			Tools.PushPlayersAway (collider2D.transform.position, stunTime, 0.25f);
			return;
		}
	}
}

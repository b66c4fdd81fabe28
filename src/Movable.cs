/*
 * Drives a physics body along `speed` and reverses it whenever it runs into a tile. `Update`
 * applies force and clamps velocity, but only when not mid-bump and, if `trigger` is set, only
 * after a matching trigger event. `OnCollisionEnter2D` restores the pre-impact velocity, runs the
 * `Bump` coroutine and calls `Hit` on any player found at the averaged contact point. `Bump`
 * pauses motion for `changeTime`, then flips `speed`. A map reset puts the object back at its
 * start position, with the direction left as it is.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QUAMEBEX;

[RequireComponent (typeof(Collider2D))]
[RequireComponent (typeof(Rigidbody2D))]
[RequireComponent (typeof(Rumble))]
public class Movable : MonoBehaviour 
{
	/// <summary>
	/// Force direction and strength. Each frame adds speed × 1000 × deltaTime; with speed (2,0) and
	/// a 0.016 s frame that is a force of 32 along x.
	/// </summary>
	public Vector2 speed = Vector2.zero;
	/// <summary>
	/// Cap on the velocity magnitude, applied after every force step.
	/// </summary>
	public float maxVelocity = 0.1f;
	
	/// <summary>
	/// When non-empty, motion waits until a `TriggerEvent` carries this exact string.
	/// </summary>
	public string trigger = string.Empty;
	/// <summary>
	/// Pause in seconds before the direction flips. It is read once in `Awake`, so later edits have
	/// no effect.
	/// </summary>
	public float changeTime = 1f;
	
	public AudioEvent bumpAudio;
	
	/// <summary>
	/// When set, a bump snaps x back to its spawn value so the object stays on its line.
	/// </summary>
	public bool fixedX = false;
	public bool fixedY = false;

	private bool isBumping = false;
	private Rumble rumble = null;
	private Rigidbody2D _rigidbody2D = null;
	private Vector3 originalPosition = Vector3.zero;

	/// <summary>
	/// Set by a matching trigger and cleared by each bump, so a triggered mover needs a new trigger
	/// for every leg.
	/// </summary>
	private bool triggered = false;
	/// <summary>
	/// Velocity from the last `Update`, used to undo the response physics applies on impact.
	/// </summary>
	private Vector2 lastVelocity = Vector2.zero;

	private WaitForSeconds changeTimeWait = null;

	private void Awake()
	{
		rumble = GetComponent<Rumble> ();
		_rigidbody2D = GetComponent<Rigidbody2D> ();
		originalPosition = transform.position;

		_rigidbody2D.isKinematic = false;
		_rigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
		// Cached once and reused by every bump.
		changeTimeWait = new WaitForSeconds (changeTime);

		EventManager.shared.StartListening(this, Notifications.TriggerEvent, TriggerEvent);
		EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
	}

	private void OnEnable()
	{
		// Coroutines stop when the object is disabled, so a bump cut short would leave this stuck
		// at true without the reset.
		isBumping = false;
	}

	private void Update()
	{
		if (isBumping)
		{
			return;
		}

		if (!string.IsNullOrEmpty(trigger) && !triggered)
		{
			return;
		}

		_rigidbody2D.AddForce(speed * 1000f * Time.deltaTime);
		// Clamp after adding force, so the speed never builds past `maxVelocity`.
		_rigidbody2D.velocity = Vector2.ClampMagnitude (_rigidbody2D.velocity, maxVelocity);
		lastVelocity = _rigidbody2D.velocity;
	}

	private IEnumerator Bump()
	{
		isBumping = true;
		triggered = false;
		AudioManager.Play (bumpAudio, transform.position, 1f);

		// Stops the body for the pause. `Update` stays idle while `isBumping` is true.
		_rigidbody2D.velocity = Vector2.zero;

		transform.position = new Vector3 (fixedX ? originalPosition.x : transform.position.x, fixedY ? originalPosition.y : transform.position.y, transform.position.z);

		rumble.StartRumble (1f);
		yield return changeTimeWait;
		// Negating `speed` makes the next leg run opposite to the last.
		speed *= -1f;
		isBumping = false;
	}

	void OnCollisionEnter2D(Collision2D other)
	{
		// Ignores contacts during a bump or rumble, so one impact cannot start overlapping bumps.
		if (rumble.isRumbling || isBumping) 
		{
			return;
		}
			
		// Cancels the velocity change the collision just caused, keeping motion steady against
		// non-tile contacts.
		_rigidbody2D.velocity = lastVelocity;

		if (other.gameObject.CompareTag (Constants.Tag_Tile) && !isBumping) 
		{
			StartCoroutine (Bump ());

			Vector2 contactPoint = Vector2.zero;
			// Averages the contact points. For points (0,0) and (2,0) the check runs at (1,0).
			for(int i = 0; i < other.contacts.Length; i++)
			{
				contactPoint += other.contacts [i].point;
			}
			contactPoint /= other.contacts.Length;

			Collider2D[] hits = Tools.CollidersAtPosition (contactPoint, -1, false, LayerMask.NameToLayer ("Dead"));
			for (int i = 0; i < hits.Length; i++)
			{
				if (hits [i].gameObject.CompareTag (Constants.Tag_Player)) 
				{
					PlayerController playerController = hits [i].GetComponentInParent<PlayerController>();
					playerController.Hit (QUAMEBEX.PlayerIndex.None);
				}
			}
		}
	}
		
	/// <summary>
	/// Compares the payload's `trigger` entry with this object's `trigger` string. A missing entry
	/// compares as null and never matches a set trigger.
	/// </summary>
	public void TriggerEvent(Hashtable data)
	{
		if (((string)data["trigger"]) == trigger)
		{
			triggered = true;
		}
	}

	public void MapResetEvent(Hashtable data)
	{
		transform.position = originalPosition;
	}
}

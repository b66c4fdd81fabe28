/*
 * Carriable object that a player picks up by touching it. The server decides each pickup, drop and
 * leap-off and relays it by ClientRpc; clients that are also the server skip the Rpc, so a host
 * acts once. While carried, the object follows its owner, blocks firing and abilities as
 * configured, and sets the owner's carrier speed. During an active round it credits the owner with
 * the time carried through lastTimes. A hit, a kill or a map or round reset drops it, and a reset
 * also returns it to its start position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using DG.Tweening;
using QUAMEBEX;

public class Carrier : NetworkBehaviour
{
	public bool preventsFiring = true;
	public bool preventsAbilities = true;
	public AudioEvent pickupAudio;
	public AudioEvent dropAudio;
	public float runVelocityMultiplier = 2f;
	public bool canPickupWhileBouncing = true;
	public GameObject mainSprite;
	public Vector2 spriteOffset = Vector2.zero;
	public float maxAnimationSpeed = 1f;
	public float minAnimationSpeed;
	public float animationLerp = 1f;
	public int dropDistance = 2;
	public float dropForce = 500f;
	public float leapTime = 0.25f;
	public bool allowDismount;

	private Vector3 startPosition = Vector3.zero;

	private int enabledLayer;
	private int disabledLayer;

	public PlayerController owner { get; private set; }

	/// <summary>
	/// Static, so every Carrier shares it, and each Awake replaces it with an empty dictionary. It
	/// holds the last time a player's carried time was scored.
	/// </summary>
	private static Dictionary<PlayerIndex, float> lastTimes;
	private Sequence leapOffSequence;

	private Bounce bounce;
	private Rigidbody2D _rigidbody2D;
	private Collider2D _collider;
	private Animator animator;
	private YSorting ySorting;

	private ParticleSystem particles;
	private ParticleSystem.EmissionModule emitter;

	private EffectSpawner effectSpawner;

	#region init
	void Awake()
	{
		bounce = GetComponentInChildren<Bounce>();
		_rigidbody2D = GetComponent<Rigidbody2D>();
		_collider = GetComponent<Collider2D>();
		animator = GetComponentInChildren<Animator>();
		ySorting = GetComponentInChildren<YSorting>();
		particles = GetComponentInChildren<ParticleSystem>();
		emitter = particles.emission;
		effectSpawner = GetComponent<EffectSpawner>();

		lastTimes = new Dictionary<PlayerIndex, float>();

		startPosition = transform.position;

		// Pickup is on while the collider is on the Enemies layer and off while it is on the Dead
		// layer.
		enabledLayer = LayerMask.NameToLayer("Enemies");
		disabledLayer = LayerMask.NameToLayer("Dead");

		EventManager.shared.StartListening(this, Notifications.PlayerHitEvent, PlayerHitEvent);
		// A kill uses the hit handler, so both drop the object with a bounce.
		EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerHitEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerAttemptedFireEvent, PlayerAttemptedAction);
		EventManager.shared.StartListening(this, Notifications.PlayerAttemptedAbilityEvent, PlayerAttemptedAction);
		EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
		EventManager.shared.StartListening(this, Notifications.RoundStartedEvent, MapResetEvent);
		EventManager.shared.StartListening(this, Notifications.RoundCountdownStartedEvent, MapResetEvent);
	}

	void OnEnable()
	{
		Tools.EnabledEvent(this);
	}

	void OnDisable()
	{
		Tools.DisabledEvent(this);
	}

	void Update()
	{
		// Animation
		animator.speed = Mathf.Lerp(animator.speed, (_rigidbody2D.velocity.magnitude > 0.5f || (owner != null && owner.rbody2D.velocity.magnitude > 0.5f)) ? maxAnimationSpeed : minAnimationSpeed, animationLerp * Time.deltaTime);

		// YSorting
		ySorting.offset = owner != null ? -1 : 0;
		// Particles only emit while the object is carried.
		emitter.enabled = owner != null;

		if(owner == null)
		{
			return;
		}

		if(MatchSceneController.shared != null && MatchSceneController.shared.matchState == MatchState.RoundActive)
		{
			// Credits the time since the last frame, for example 0.016s at 60fps. DoPickup adds
			// the key, so it exists whenever an owner is set.
			owner.Scored(Time.time - lastTimes[owner.playerIndex]);
		}
		// The time is updated outside active rounds too, so time spent before a round starts is
		// not credited later.
		lastTimes[owner.playerIndex] = Time.time;

		// Synchronize positions
		mainSprite.transform.localPosition = Vector3.zero;
		// The object only follows the owner while the owner is inside the map bounds.
		if(CommonSceneController.shared.mapInformation.InsideMap(owner.transform.position))
		{
			transform.position = owner.transform.position;
		}
		owner.spriteOffset = spriteOffset;
	}
	#endregion

	#region owner action prevention
	public void PlayerHitEvent(Hashtable data)
	{
		PlayerController playerController = (PlayerController)data["playerController"];
		if(playerController == owner)
		{
			Drop(true);
		}
	}

	public void PlayerAttemptedAction(Hashtable data)
	{
		if(owner == null)
		{
			return;
		}

		// Firing or using an ability only leaps off when allowDismount is set. DoLeapOff stuns and
		// animates the owner but does not clear owner.
		if((PlayerIndex)data["playerIndex"] == owner.playerIndex && allowDismount)
		{
			LeapOff(owner.playerIndex);
		}
	}

	void LeapOff(PlayerIndex playerIndex)
	{
		if(NetManager.shared.IsServer())
		{
			RpcLeapOff(playerIndex);
			DoLeapOff(playerIndex);
		}
	}

	[ClientRpc]
	void RpcLeapOff(PlayerIndex playerIndex)
	{
		if(!NetManager.shared.IsServer())
		{
			DoLeapOff(playerIndex);
		}
	}

	void DoLeapOff(PlayerIndex playerIndex)
	{
		PlayerController controller = GameState.shared.PlayerControllerForIndex(playerIndex);
		if(controller == null)
		{
			return;
		}

		controller.ClearInputs();
		// Locks the player to their rounded position for leapTime. The tweens then raise the
		// sprite y offset to 0.5 and return it to 0, each over half of leapTime; for example, 0.25
		// gives 0.125s per half.
		controller.StunToPosition(controller.transform.position.Round(), leapTime, false, -1f);
		leapOffSequence = DOTween.Sequence();
		leapOffSequence.Append(DOTween.To(() => { return controller.spriteOffset.y; }, x => controller.spriteOffset = new Vector2(0f, x), 0.5f, leapTime / 2f).SetEase(Ease.OutSine));
		leapOffSequence.Append(DOTween.To(() => { return controller.spriteOffset.y; }, x => controller.spriteOffset = new Vector2(0f, x), 0f, leapTime / 2f).SetEase(Ease.InSine));
		leapOffSequence.Play();
	}
	#endregion

	#region pickup
	public void MapResetEvent(Hashtable data)
	{
		// Dropping without a bounce, then making the body kinematic with zero velocity, stops
		// physics from moving the object while it is placed back at startPosition.
		Drop(false);
		_rigidbody2D.isKinematic = true;
		_rigidbody2D.velocity = Vector2.zero;

		DisablePickup();
		transform.position = startPosition;
		EnablePickup();
		_rigidbody2D.isKinematic = false;
	}

	void EnablePickup()
	{
		TogglePickup(true);
	}

	void DisablePickup()
	{
		TogglePickup(false);
	}

	void TogglePickup(bool isEnabled)
	{
		// The layer is set on the collider's GameObject, which may differ from this one.
		_collider.gameObject.layer = isEnabled ? enabledLayer : disabledLayer;
	}

	void Pickup(PlayerIndex playerIndex)
	{
		if(NetManager.shared.IsServer())
		{
			RpcPickup(playerIndex);
			DoPickup(playerIndex);
		}
	}

	[ClientRpc]
	void RpcPickup(PlayerIndex playerIndex)
	{
		if(!NetManager.shared.IsServer())
		{
			DoPickup(playerIndex);
		}
	}

	void DoPickup(PlayerIndex playerIndex)
	{
		DisablePickup();
		particles.GetComponent<ParticleSystemRenderer>().material.SetColor("_MaskColor", DataManager.ColorForPlayerIndex(playerIndex));

		owner = GameState.shared.PlayerControllerForIndex(playerIndex);
		owner.SetVisibleOverride(true);
		owner.allowedToFire = !preventsFiring;
		owner.abilityEnabled = !preventsAbilities;

		// Scales the owner's speed while carrying; DoDrop sets it back to 1.
		owner.powerups.carrierVelocity = runVelocityMultiplier;

		// The body is kinematic while carried, so only Update's position copy moves it.
		_rigidbody2D.isKinematic = true;
		_rigidbody2D.velocity = Vector2.zero;
		bounce.StopBouncing();

		effectSpawner.Spawn("pickup", owner.transform.position);
		AudioManager.Play(pickupAudio, owner.transform.position);

		// Makes sure Update's lookup of the owner's time finds a key.
		if(!lastTimes.ContainsKey(owner.playerIndex))
		{
			lastTimes.Add(owner.playerIndex, Time.time);
		}
		lastTimes[owner.playerIndex] = Time.time; // reset time

		EventManager.shared.TriggerEvent(Notifications.CarrierPickedUpEvent, new Hashtable() {{ "playerController", owner }});
	}
	#endregion

	#region dropping
	public void Drop(bool bounces)
	{
		if(NetManager.shared.IsServer())
		{
			// Only the server picks the bounce direction: toward the nearest open cell within
			// dropDistance of the rounded position. The same vector goes to clients, so every
			// instance bounces the same way. If the nearest cell is the current one, the direction
			// is zero and no push is applied.
			Vector3 closest = CommonSceneController.shared.mapInformation.ClosestOpenLocation(transform.position.Round(), false, false, dropDistance);
			Vector3 direction = (closest - transform.position.Round()).normalized;
			RpcDrop(bounces, direction);
			DoDrop(bounces, direction);
		}
	}

	[ClientRpc]
	void RpcDrop(bool bounces, Vector2 bounceDirection)
	{
		if(!NetManager.shared.IsServer())
		{
			DoDrop(bounces, bounceDirection);
		}
	}

	void DoDrop(bool bounces, Vector2 bounceDirection)
	{
		EnablePickup();
		animator.speed = maxAnimationSpeed;

		// With no owner, for example on a reset while the object lies free, only the pickup layer
		// and the bounce run.
		if(owner != null)
		{
			effectSpawner.Spawn("drop", owner.transform.position);
			AudioManager.Play(dropAudio, owner.transform.position);

			owner.SetVisibleOverride(false);
			owner.allowedToFire = true;
			owner.abilityEnabled = true;
			owner.powerups.carrierVelocity = 1f;

			EventManager.shared.TriggerEvent(Notifications.CarrierDroppedEvent, new Hashtable() {{ "playerController", owner }});
			// owner is cleared after the event fires, so listeners still receive the controller.
			owner = null;
		}

		if(bounces)
		{
			_rigidbody2D.isKinematic = false;
			_rigidbody2D.velocity = Vector2.zero;
			// An impulse of dropForce along the unit direction; with 500, the push has a magnitude
			// of 500.
			_rigidbody2D.AddForce(bounceDirection * dropForce, ForceMode2D.Impulse);
			bounce.StartBouncing();
		}
	}
	#endregion

	#region detect player collisions
	void OnCollisionEnter2D(Collision2D other)
	{
		// Touches are ignored while the object is already carried.
		if(owner != null)
		{
			return;
		}

		if(!canPickupWhileBouncing && bounce.IsBouncing())
		{
			return;
		}

		// Increase animation speed if hit by projectile
		if(other.gameObject.CompareTag(Constants.Tag_Projectile))
		{
			animator.speed = maxAnimationSpeed;
		}

		PlayerController playerController = other.gameObject.GetComponentInParent<PlayerController>();
		// Dead players and ghosts cannot pick the object up.
		if(playerController == null || playerController.mortality.dead || playerController.isGhost)
		{
			return;
		}

		// Pickup only acts on the server; on clients this call does nothing.
		Pickup(playerController.playerIndex);
	}
	#endregion
}

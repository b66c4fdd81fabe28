/*
 * Drives one networked, pooled shot that flies with a minimum speed, optionally accelerates, arcs
 * and fades, and loses health on each hit until its Mortality dies and the server returns it to
 * the object pool. The server fills the SyncVars through NetInit, and OnStartClient feeds them
 * into InitializeValues, which sets owner, health boost, velocity and fade tweens. Velocity and
 * reflection changes start on the server and are mirrored to clients by ClientRpc. Physics
 * callbacks store touched objects in per-type lists. Both Update and FixedUpdate then drain those
 * lists in Projectile, Player, Object order, where hasCollided lets one contact per pass take
 * effect. OnEnable resets every per-shot field, because a pooled object is reused without Awake
 * running again.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using QUAMEBEX;

/// <summary>
/// Awake and OnEnable use Mortality without a null check; its health is the number of hits this
/// shot can take.
/// </summary>
[RequireComponent(typeof(Mortality))]
public class Projectile : NetworkBehaviour
{
	/// <summary>
	/// Buckets for collisionList, so CheckCollisions can handle other projectiles before players
	/// and both before anything else.
	/// </summary>
	enum CollisionType
	{
		Object,
		Projectile,
		Player,
	}

	/// <summary>
	/// Zero turns off both the arc effect and the range kill in Update.
	/// </summary>
	public float maxRange = 0f;
	/// <summary>
	/// Sprite height at the middle of maxRange; the sprite's scale grows by half this amount at the
	/// same point.
	/// </summary>
	public float maxHeight = 1f;
	/// <summary>
	/// Zero means no time limit; when fadesOut is set, InitializeValues overwrites it.
	/// </summary>
	public float maxLifeTime = 0f;
	/// <summary>
	/// Applied in FixedUpdate as a compounding factor on lastVelocity, and only when
	/// usesAcceleration is set.
	/// </summary>
	public float acceleration = 1f;
	/// <summary>
	/// DoSetVelocity raises any slower nonzero velocity to this speed.
	/// </summary>
	public float minimumVelocity = 1f;
	public bool usesAcceleration = false;
	public bool fadesOut = false;
	/// <summary>
	/// x and y are the min and max of the random delay before fading starts.
	/// </summary>
	public Vector2 fadeOutDelayRange = Vector2.zero;
	public float fadeOutTime = 0f;
	public bool orientToTrajectory = true;
	public GameObject particleSystemObject;
	public bool usesOwnerColor = false;
	public SpriteRenderer lightRenderer = null;
	public GameObject sprite;
	public GameObject powerSprite = null;
	public bool noCollision = false;
	public float impactForce = 50f;
	public int damage = 1;
	public float stunTime = 1f;
	public GameObject blastBarrier;
	[HideInInspector]
    public PlayerController owner = null;

    /// <summary>
    /// These flags are cleared in OnEnable; a teleported or reflected shot skips ignoring its
    /// owner's other shots in SetOwner.
    /// </summary>
    [SyncVar]
	[HideInInspector]
    public bool wasSplit = false;
    [HideInInspector]
	[SyncVar]
    public bool wasTeleported = false;
    [HideInInspector]
	[SyncVar]
    public bool wasReflected = false;



    Mortality mortality;
	ParticleSystem particles;
	/// <summary>
	/// Local position at enable, from which Update measures distance travelled for maxRange.
	/// </summary>
	Vector3 startPosition;
	Vector3 startScale;
	GameObject shadow;
	float startTime;
	Color startColor;
	Color startLightColor;
	PrefabSpawner prefabSpawner;
	EffectSpawner effectSpawner;
	/// <summary>
	/// FixedUpdate holds back acceleration until this delay has passed.
	/// </summary>
	float fadeOutDelay;
	AudioPlayer audioPlayer;

	/// <summary>
	/// Objects this collider currently ignores, so ResetIgnoredCollisions can undo every physics
	/// ignore it set.
	/// </summary>
	List<GameObject> ignoredCollisions = new List<GameObject>();
	/// <summary>
	/// Layers probed at the landing spot when a reflection ends.
	/// </summary>
	string[] reflectionCollisionLayers = { "Players", "Tiles", "Projectiles", "StunnedPlayers", "GhostPlayers" };
    Dictionary<CollisionType, List<GameObject>> collisionList = new Dictionary<CollisionType, List<GameObject>>();
	/// <summary>
	/// Set by the collision handlers to stop further CheckCollision calls; cleared at the end of
	/// each Update and FixedUpdate pass.
	/// </summary>
	[HideInInspector]
	public bool hasCollided = false;

	/// <summary>
	/// lastVelocity is sampled in FixedUpdate; lastNonZeroVelocity keeps the last direction while
	/// the shot is stopped, such as mid-reflection; lastFrameVelocity copies lastVelocity in
	/// LateUpdate.
	/// </summary>
	public Vector2 lastVelocity { get; private set; }
	public Vector2 lastNonZeroVelocity { get; private set; }
	public Vector2 lastFrameVelocity { get; private set; }
	public Rigidbody2D rbody2D { get; private set; }
	public Collider2D mainCollider { get; private set; }

	/// <summary>
	/// Runs once per pooled object, so the particle instance and the event listeners are created
	/// only once and reused on each enable.
	/// </summary>
	void Awake()
	{
		mortality = GetComponent<Mortality>();
		rbody2D = GetComponent<Rigidbody2D>();
		mainCollider = GetComponent<Collider2D>();
		prefabSpawner = GetComponent<PrefabSpawner>();
		effectSpawner = GetComponent<EffectSpawner>();
		audioPlayer = GetComponent<AudioPlayer>();
		// Creates all three lists so the direct dictionary indexing in AddCollision and
		// CheckCollisions never misses a key.
		ClearCollisionList();
		if (particleSystemObject != null)
		{
			particles = Instantiate(particleSystemObject).GetComponent<ParticleSystem>();
			particles.gameObject.AddComponent<ParticleSystemAutoDestroyer>();
			particles.transform.position = sprite.transform.position;
			particles.transform.SetParent(sprite.transform);
		}
		// Colours captured here are restored in OnEnable, since the fade tweens change them during
		// use.
		startColor = sprite.GetComponent<SpriteRenderer>().color;
		if (lightRenderer != null)
		{
			startLightColor = lightRenderer.color;
		}
		EventManager.shared.StartListening(this, Notifications.ObjectScreenWrappedEvent, ObjectScreenWrappedEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);
	}

	void Start()
	{
		startScale = sprite.transform.localScale;
	}

	/// <summary>
	/// Resets every per-shot value because pooled objects come back through OnEnable.
	/// </summary>
	void OnEnable()
	{
		mortality.OnDeath += OnDeath;
		mortality.OnHealthDown += OnHealthDown;

		hasCollided = false;
		mortality.DoRevive();

		startTime = Time.time;
		// Captured before InitializeValues sets any velocity, so range is measured from the spawn
		// point.
		startPosition = transform.localPosition;

		wasSplit = false;
		wasTeleported = false;
		wasReflected = false;
		ClearCollisionList();
		owner = null;
		sprite.GetComponent<SpriteRenderer>().color = startColor;
		if (lightRenderer != null)
		{
			lightRenderer.color = startLightColor;
		}
		if (powerSprite != null)
		{
			powerSprite.GetComponent<SpriteRenderer>().color = startColor;
		}
		// Undoes ignores left from the previous use; the ignore list still holds them even though
		// owner was just cleared.
		ResetIgnoredCollisions();
		if (particles != null)
		{
			// MoveParticlesOut detaches the particles on disable, so they are put back under the
			// sprite here.
			particles.transform.position = sprite.transform.position;
			particles.transform.SetParent(sprite.transform);
			particles.Play();
		}
		if (prefabSpawner != null)
		{
			// The fade tween lowers chance, so it starts at 1 again.
			prefabSpawner.chance = 1f;
		}

		Tools.EnabledEvent(this);
	}

	void OnDisable()
	{
		mortality.OnDeath -= OnDeath;
        mortality.OnHealthDown -= OnHealthDown;

		// Kills the fade tweens, all of which were given this component as their target.
		DOTween.Kill(this);
		// Detached particles can keep playing out after the projectile is disabled.
		MoveParticlesOut();
		Tools.DisabledEvent(this);
	}

	/// <summary>
	/// On the server, kills this shot when the player who owns it is removed.
	/// </summary>
	void PlayerRemovedEvent(Hashtable data)
	{
		PlayerIndex playerIndex = (PlayerIndex)data["playerIndex"];
		if (playerIndex == OwnerPlayerIndex() && NetManager.shared.IsServer())
		{
			mortality.Kill();
		}
	}

	public PlayerIndex OwnerPlayerIndex()
	{
		return owner == null ? PlayerIndex.None : owner.playerIndex;
	}

	/// <summary>
	/// The sprites are tinted through the material's _MaskColor property; the light takes the new
	/// colour but keeps its own alpha.
	/// </summary>
	public void SetColor(Color newColor)
	{
		sprite.GetComponent<SpriteRenderer>().material.SetColor("_MaskColor", newColor);
		if (powerSprite != null)
		{
			powerSprite.GetComponent<SpriteRenderer>().material.SetColor("_MaskColor", newColor);
		}
		if (lightRenderer != null)
		{
			float alpha = lightRenderer.color.a;
			lightRenderer.color = newColor.SetAlpha(alpha);
		}
	}

	/// <summary>
	/// Lifts the ignore on the previous owner, then looks up the new one; an unknown index leaves
	/// owner null and sets no ignores.
	/// </summary>
	public void SetOwner(PlayerIndex playerIndex)
	{
		if (owner != null)
		{
			IgnoreCollision(owner.gameObject, false);
		}
		owner = GameState.shared.PlayerControllerForIndex(playerIndex);
		if (owner == null)
		{
			return;
		}
		if (usesOwnerColor)
		{
			SetColor(DataManager.ColorForPlayerIndex(playerIndex));
		}
		IgnoreCollision(owner.gameObject, true);
		// A fresh shot ignores the owner's other fresh shots so they don't hit each other at
		// launch; after 0.25 seconds AllowOwnerProjectileCollisions lifts those ignores.
		if (!wasTeleported && !wasReflected)
		{
			var projectiles = Tools.ProjectilesForPlayer(owner);
			for (int i = 0; i < projectiles.Length; ++i)
			{
				if (!projectiles[i].wasReflected && !projectiles[i].wasTeleported)
				{
					IgnoreCollision(projectiles[i].gameObject, true);
				}
			}
		}
		// Cancelling first means only the latest owner change schedules the release.
		CancelInvoke("AllowOwnerProjectileCollisions");
		Invoke("AllowOwnerProjectileCollisions", .25f);
		// Ghost players belonging to the same owner are also ignored.
		var ghostPlayers = DataManager.shared.ObjectsOfType<GhostPlayer>().ToArray();
		for (int i = 0; i < ghostPlayers.Length; ++i)
		{
			if (ghostPlayers[i].owner == owner)
			{
				IgnoreCollision(ghostPlayers[i].gameObject, true);
			}
		}
		if (particles != null)
		{
			ParticleSystem.MainModule psMain = particles.main;
			psMain.startColor = DataManager.ColorForPlayerIndex(owner.playerIndex);
		}
		EventManager.shared.TriggerEvent(Notifications.ProjectileOwnerChangedEvent, new Hashtable()
		{
			{"projectile", this},
			{"owner", owner},
		});
	}

	/// <summary>
	/// Spawn parameters that reach clients through SyncVar state.
	/// </summary>
	[SyncVar]
	private PlayerIndex netPlayerIndex;
	[SyncVar]
	private float netDirectionX;
	[SyncVar]
	private float netDirectionY;
	[SyncVar]
	private float netVelocity;
	[SyncVar]
	private int netHealthBoost;

	/// <summary>
	/// Called on the server before spawning, so OnStartClient reads these values.
	/// </summary>
	public void NetInit(PlayerIndex playerIndex, float directionX, float directionY, float velocity, int healthBoost = 0)
	{
		netPlayerIndex = playerIndex;
		netDirectionX = directionX;
		netDirectionY = directionY;
		netVelocity = velocity;
		netHealthBoost = healthBoost;
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		InitializeValues(netPlayerIndex, netDirectionX, netDirectionY, netVelocity, netHealthBoost);
	}

	/// <summary>
	/// Example: direction (1, 0) with velocity 8 gives (8, 0) for all three stored velocities and
	/// the rigidbody.
	/// </summary>
	public void InitializeValues(PlayerIndex playerIndex, float directionX, float directionY, float velocity, int healthBoost = 0)
	{
		// The collider is enabled only on the server, and only when noCollision is false.
		mainCollider.enabled = NetManager.shared.IsServer() && !noCollision;
		SetOwner(playerIndex);
		if (mortality != null)
		{
			// Extra health lets the shot take more hits; Update shows powerSprite while health is
			// above 1.
			mortality.DoModifyHealth(healthBoost, PlayerIndex.None);
		}
		lastFrameVelocity = new Vector2(directionX, directionY) * velocity;
		lastNonZeroVelocity = lastVelocity = new Vector2(directionX, directionY) * velocity;
		SetVelocity(lastVelocity);
		audioPlayer.Play(healthBoost > 0 ? "powerShot" : "shot");
		if (particles != null && owner != null)
		{
			// Particles face along x for mostly horizontal travel and are turned 90 degrees for
			// mostly vertical travel.
			particles.transform.eulerAngles = new Vector3(Mathf.Abs(lastVelocity.x) > Mathf.Abs(lastVelocity.y) ? 0 : 90, 90, 0);
		}
		if (fadesOut)
		{
			if (audioPlayer != null)
			{
				audioPlayer.disableAudioEvent = null;
			}
			// Example: range (1, 2) picks, say, 1.5; with fadeOutTime 0.5, maxLifeTime is 2.5, so
			// the shot dies half a second after the fade ends.
			fadeOutDelay = Random.Range(fadeOutDelayRange.x, fadeOutDelayRange.y);
			maxLifeTime = fadeOutDelay + (fadeOutTime * 2);
			var spriteRenderer = sprite.GetComponent<SpriteRenderer>();
			spriteRenderer
				.DOFade(0f, fadeOutTime)
				.SetTarget(this)
				.SetDelay(fadeOutDelay)
				.OnUpdate(() =>
				{
					if (prefabSpawner != null)
					{
						// Spawn chance tracks sprite alpha, going from 1 down to 0 over the fade.
						prefabSpawner.chance = spriteRenderer.color.a;
					}
				});
			if (lightRenderer != null)
			{
				lightRenderer
					.DOFade(0f, fadeOutTime)
					.SetTarget(this)
					.SetDelay(fadeOutDelay);
			}
			if (powerSprite != null)
			{
				powerSprite.GetComponent<SpriteRenderer>()
					.DOFade(0f, fadeOutTime)
					.SetTarget(this)
					.SetDelay(fadeOutDelay);
			}
			if (particles != null)
			{
				ParticleSystem.MainModule psMain = particles.main;

				// The fade target is the owner's colour, or white when there is no owner, with
				// alpha 0.
				Color fadeColor = owner == null ? Color.white.SetAlpha(0f) : DataManager.ColorForPlayerIndex(owner.playerIndex).SetAlpha(0f);
				// Writes through the MainModule apply to the particle system, so tweening
				// startColor fades newly emitted particles.
				DOTween.To(() => psMain.startColor.color, x => psMain.startColor = x, fadeColor, fadeOutTime)
					.SetTarget(this)
					.SetRelative(false)
					.SetDelay(fadeOutDelay);
			}
		}
		EventManager.shared.TriggerEvent(Notifications.ProjectileCreatedEvent, new Hashtable()
		{
			{"projectile", this},
		});
	}

    /// <summary>
    /// Rounds both positions, then returns true when the other object lies roughly on the same row
    /// or column and ahead along the current velocity. Example: the shot is at (2, 3) moving +x; an
    /// object at (5, 3) gives true and one at (1, 3) gives false. Zero velocity gives false.
    /// </summary>
    public bool IsInPath(GameObject otherObject, float range = 0.25f)
	{
		bool result = false;
		Vector3 otherPosition = otherObject.transform.position.Round();
		Vector3 projectilePosition = transform.position.Round();
		if (Mathf.Abs(otherPosition.y - projectilePosition.y) < range)
		{
			if ((otherPosition.x > projectilePosition.x && rbody2D.velocity.x > 0) || (otherPosition.x < projectilePosition.x && rbody2D.velocity.x < 0))
			{
				result = true;
			}
		}
		if (Mathf.Abs(otherPosition.x - projectilePosition.x) < range)
		{
			if ((otherPosition.y > projectilePosition.y && rbody2D.velocity.y > 0) || (otherPosition.y < projectilePosition.y && rbody2D.velocity.y < 0))
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Does nothing once dead. The server broadcasts and then applies the change locally; a client
	/// call applies only locally.
	/// </summary>
	public void SetVelocity(Vector2 newVelocity)
	{
		if (mortality.dead)
		{
			return;
		}

		if (NetManager.shared.IsServer())
		{

			RpcSetVelocity(newVelocity);

		}
		DoSetVelocity(newVelocity);
	}

	[ClientRpc]
	private void RpcSetVelocity(Vector2 newVelocity)
	{
		// The server already applied the value in SetVelocity.
		if (NetManager.shared.IsServer())
		{
			return;
		}
		DoSetVelocity(newVelocity);
	}

	private void DoSetVelocity(Vector2 newVelocity)
	{
		// Example: minimumVelocity 1 and (0.3, 0.4) with magnitude 0.5 becomes (0.6, 0.8); a zero
		// vector stays zero, since it normalises to zero.
		rbody2D.velocity = newVelocity.magnitude < minimumVelocity ? newVelocity.normalized * minimumVelocity : newVelocity;
	}

	/// <summary>
	/// Scales the last recorded velocity, not the live rigidbody value; the non-zero option lets a
	/// stopped shot resume its old direction.
	/// </summary>
	public void MultiplyVelocity(float amount, bool useLastNonZeroVelocity = false)
	{
		SetVelocity((useLastNonZeroVelocity ? lastNonZeroVelocity : lastVelocity) * amount);
	}

	/// <summary>
	/// After turning the velocity, nudges the shot one unit along its new direction.
	/// </summary>
	public void Rotate(float degrees)
	{
		SetVelocity(rbody2D.velocity.Rotate(degrees));
		transform.position += rbody2D.velocity.normalized.ToVector3();
	}

	public void Teleport(Vector3 teleportationTarget, float teleportationTime, float velocityMultiplier = 1f)
	{
		// Stopping all coroutines cancels any teleport or reflection still running.
		StopAllCoroutines();
		StartCoroutine(TeleportCoroutine(teleportationTarget, teleportationTime, velocityMultiplier));
	}

	/// <summary>
	/// Clears ignores, shows effects and parks the shot offscreen for teleportationTime, then
	/// restores speed from lastNonZeroVelocity and places it at the target.
	/// </summary>
	IEnumerator TeleportCoroutine(Vector3 teleportationTarget, float teleportationTime, float velocityMultiplier = 1f)
	{
		ResetIgnoredCollisions();
		wasTeleported = true;
		effectSpawner.Spawn("dust");
		effectSpawner.Spawn("teleportation", DataManager.ColorForPlayerIndex(owner.playerIndex));
		audioPlayer.Play("teleport");
		Tools.MoveOffscreen(gameObject);
		yield return new WaitForSeconds(teleportationTime);
		MultiplyVelocity(velocityMultiplier, true);
		transform.position = teleportationTarget;
		effectSpawner.Spawn("dust");
		effectSpawner.Spawn("teleportation", DataManager.ColorForPlayerIndex(owner.playerIndex));
		audioPlayer.Play("teleport");
	}

	/// <summary>
	/// Only the server starts a reflection; clients get it through RpcReflect.
	/// </summary>
	public void Reflect(float velocityMultiplier, float reflectionTime, GameObject reflector, PlayerIndex newOwner = PlayerIndex.None)
	{
		if (NetManager.shared.IsServer())
		{
			RpcReflect(velocityMultiplier, reflectionTime, reflector, newOwner);
			DoReflect(velocityMultiplier, reflectionTime, reflector, newOwner);
		}
	}

	[ClientRpc]
	private void RpcReflect(float velocityMultiplier, float reflectionTime, GameObject reflector, PlayerIndex newOwner)
	{
		if (NetManager.shared.IsServer())
		{
			return;
		}
		DoReflect(velocityMultiplier, reflectionTime, reflector, newOwner);
	}

	private void DoReflect(float velocityMultiplier, float reflectionTime, GameObject reflector, PlayerIndex newOwner)
	{
		StartCoroutine(ReflectCoroutine(velocityMultiplier, reflectionTime, reflector, newOwner));
	}

	/// <summary>
	/// Example: lastNonZeroVelocity (6, 0) with multiplier 1.5 gives (-9, 0) and direction (-1, 0),
	/// so the shot lands one tile to the reflector's left.
	/// </summary>
	IEnumerator ReflectCoroutine(float velocityMultiplier, float reflectionTime, GameObject reflector, PlayerIndex newOwner)
	{
		// Setting hasCollided blocks other collisions from being handled in the pass where the
		// reflection starts.
		hasCollided = true;
		wasReflected = true;
		Vector2 reflectionVelocity = -lastNonZeroVelocity * velocityMultiplier;
		Vector2 reflectionDirection = reflectionVelocity;
		reflectionDirection.Normalize();
		Vector3 adjacentSpot = transform.position.Round() + reflectionDirection.ToVector3().Round();
		if (reflector != null)
		{
			AddCollision(reflector);
			adjacentSpot = reflector.transform.position.Round() + reflectionDirection.ToVector3().Round();
			BuilderBlock builderBlock = reflector.GetComponentInParent<BuilderBlock>();
			if (builderBlock != null)
			{
				// The player who owns the reflecting block is ignored while the shot turns.
				IgnoreCollision(builderBlock.owner.gameObject, true);
			}
		}
		IgnoreCollision(reflector, true);
		transform.position = adjacentSpot;
		// The shot is held still for reflectionTime, split into two halves around Rotate.
		SetVelocity(Vector2.zero);
		WaitForSeconds reflectionTimeWait = new WaitForSeconds(reflectionTime * .5f);
		yield return reflectionTimeWait;
		Rotate(180f);
		yield return reflectionTimeWait;
		SetVelocity(reflectionVelocity);
		// After the pause, all ignores are cleared except the reflector, so the shot cannot hit it
		// on the way out.
		ResetIgnoredCollisions();
		IgnoreCollision(reflector, true);
		if (newOwner != PlayerIndex.None)
		{
			SetOwner(newOwner);
		}
		// Objects already sitting at the landing spot are checked directly.
		var colliders = Tools.CollidersAtPosition(adjacentSpot, reflectionCollisionLayers);
		for (int i = 0; i < colliders.Length; ++i)
		{
			CheckCollision(colliders[i].gameObject);
		}
    }

    public void ObjectScreenWrappedEvent(Hashtable data)
    {
        // Only this projectile's own wraps clear the ignores.
        ScreenWrapping screenWrapping = (ScreenWrapping)data["screenWrapping"];
        if (screenWrapping.gameObject == gameObject)
        {
            // Fix collision with own projectile about to hit another player
            ResetIgnoredCollisions();
        }
    }

    /// <summary>
    /// Creates each list the first time and clears it afterwards, so the same list objects are
    /// reused.
    /// </summary>
    void ClearCollisionList()
	{
		if (!collisionList.ContainsKey(CollisionType.Projectile))
		{
			collisionList[CollisionType.Projectile] = new List<GameObject>();
		}
		else
		{
			collisionList[CollisionType.Projectile].Clear();
		}
		if (!collisionList.ContainsKey(CollisionType.Player))
		{
			collisionList[CollisionType.Player] = new List<GameObject>();
		}
		else
		{
			collisionList[CollisionType.Player].Clear();
		}
		if (!collisionList.ContainsKey(CollisionType.Object))
		{
			collisionList[CollisionType.Object] = new List<GameObject>();
		}
		else
		{
			collisionList[CollisionType.Object].Clear();
		}
	}

	/// <summary>
	/// Physics ignores are set only when the target is active and this collider is enabled, and
	/// only for box and circle colliders; the ignore list is updated either way.
	/// </summary>
	void IgnoreCollision(GameObject ignoreTarget, bool shouldIgnore)
	{
		if (ignoreTarget != null && ignoreTarget.activeSelf && mainCollider.enabled)
		{
			Tools.IgnoreColliderWithColliders(mainCollider, ignoreTarget.GetComponentsInChildren<BoxCollider2D>(), shouldIgnore);
			Tools.IgnoreColliderWithColliders(mainCollider, ignoreTarget.GetComponentsInChildren<CircleCollider2D>(), shouldIgnore);
		}
		if (shouldIgnore && !ignoredCollisions.Contains(ignoreTarget))
		{
			ignoredCollisions.Add(ignoreTarget);
		}
		else if (!shouldIgnore && ignoredCollisions.Contains(ignoreTarget))
		{
			ignoredCollisions.Remove(ignoreTarget);
		}
    }

	void ResetIgnoredCollisions()
	{
		// Iterates backwards because IgnoreCollision removes entries from this list.
		for (int i = ignoredCollisions.Count - 1; i >= 0; --i)
		{
			IgnoreCollision(ignoredCollisions[i], false);
		}
	}

	/// <summary>
	/// Invoked 0.25 seconds after SetOwner; it lifts ignores on all the owner's projectiles, not
	/// just the fresh ones.
	/// </summary>
	void AllowOwnerProjectileCollisions()
	{
        var projectiles = Tools.ProjectilesForPlayer(owner);
        for (int i = 0; i < projectiles.Length; ++i)
        {
            IgnoreCollision(projectiles[i].gameObject, false);
        }
	}

	void MoveParticlesOut()
	{
		if (particles != null)
		{
			if (CommonSceneController.shared != null)
			{
				// The particles are moved under the effects container so they outlive this
				// object's deactivation.
				particles.transform.parent = CommonSceneController.shared.effectsContainer.transform;
			}
			particles.Stop();
		}
	}

	void Update()
	{
		if (powerSprite != null)
		{
			powerSprite.SetActive(mortality.health > 1);
		}
		if ((maxLifeTime > 0f) && ((Time.time - startTime) > maxLifeTime))
		{
			mortality.Kill();
			return;
		}
		else
		{
			// Example: maxRange 10, maxHeight 1. At distance 2.5, curveX is 0.25, the rate is 0.5
			// and becomes 0.75 after easing, so the sprite rises 0.75 and grows by 0.375. At 5 it
			// peaks at 1; at 10 it is back to 0 and the shot is killed.
			float distanceMoved = Vector3.Distance(startPosition, transform.localPosition);
			if (maxRange > 0f)
			{
				float curveX = distanceMoved / maxRange;
				float halfMax = 0.5f;
				float rateOfChange = curveX < halfMax ? curveX / halfMax : (1f - curveX) / halfMax;
				rateOfChange = rateOfChange * (2 - rateOfChange); // Ease out
				float scaleGrowth = (rateOfChange * maxHeight) / 2;
				sprite.transform.localScale = new Vector3(startScale.x + scaleGrowth, startScale.y + scaleGrowth, startScale.z);
				sprite.transform.localPosition = new Vector3(0f, rateOfChange * maxHeight, 0f);
				if (distanceMoved >= maxRange)
				{
					mortality.Kill();
				}
			}
		}
		if (orientToTrajectory)
		{
			// Vector2.Angle is unsigned, so the sign of y picks the downward half.
			float angle = Vector2.Angle(rbody2D.velocity, Vector2.right);
			angle *= rbody2D.velocity.y < 0 ? -1 : 1;
			transform.eulerAngles = new Vector3(0f, 0f, angle);
		}
		// Collisions are drained here and in FixedUpdate; each pass clears the lists and the
		// hasCollided flag.
		CheckCollisions();
        ClearCollisionList();
        hasCollided = false;
    }

	void LateUpdate()
	{
		lastFrameVelocity = lastVelocity;
	}

	void FixedUpdate()
	{
		CheckCollisions();
        ClearCollisionList();
        hasCollided = false;
        // The rigidbody velocity is sampled each physics step; zero samples leave
        // lastNonZeroVelocity untouched.
        lastVelocity = rbody2D.velocity;
		if (lastVelocity.magnitude > 0)
		{
			lastNonZeroVelocity = lastVelocity;
		}
		if (!usesAcceleration)
		{
			return;
		}
		// Fading shots do not accelerate until their fade delay has passed.
		if (fadesOut && (Time.time - startTime) < fadeOutDelay)
		{
			return;
		}
		MultiplyVelocity(acceleration * Constants.FRAME_RATE * Time.fixedDeltaTime);
	}

	/// <summary>
	/// Sorts by tag into a bucket, skipping itself and objects already listed.
	/// </summary>
	void AddCollision(GameObject collisionObject)
	{
		// Add to proper collision type.
		CollisionType collisionType = CollisionType.Object;
		if (collisionObject.CompareTag(Constants.Tag_Player))
		{
			collisionType = CollisionType.Player;
		}
		else if (collisionObject.CompareTag(Constants.Tag_Projectile))
		{
			collisionType = CollisionType.Projectile;
		}
		if (collisionObject != gameObject && !collisionList[collisionType].Contains(collisionObject))
		{
			collisionList[collisionType].Add(collisionObject);
		}
	}

	/// <summary>
	/// Triggers count only players; solid contacts count anything.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collider2D)
	{
        if (collider2D.gameObject.CompareTag(Constants.Tag_Player))
        {
            AddCollision(collider2D.gameObject);
        }
	}

	void OnCollisionEnter2D(Collision2D collision2D)
	{
		AddCollision(collision2D.gameObject);
	}

	void OnCollisionStay2D(Collision2D collision2D)
	{
		AddCollision(collision2D.gameObject);
	}

	void CheckCollisions()
	{
		// Check proper collision type first for better timing.
		for (int i = 0; i < collisionList[CollisionType.Projectile].Count; ++i)
		{
			CheckCollision(collisionList[CollisionType.Projectile][i]);
		}
		for (int i = 0; i < collisionList[CollisionType.Player].Count; ++i)
		{
			CheckCollision(collisionList[CollisionType.Player][i]);
		}
		for (int i = 0; i < collisionList[CollisionType.Object].Count; ++i)
		{
			CheckCollision(collisionList[CollisionType.Object][i]);
		}
	}

	/// <summary>
	/// The first handled contact sets hasCollided, so later entries in the same pass are skipped;
	/// destroyed objects compare equal to null and are skipped too.
	/// </summary>
	void CheckCollision(GameObject otherObject)
	{
		if (hasCollided)
		{
			return;
		}
		if (otherObject == gameObject)
		{
			return;
		}
		if (otherObject == null)
		{
			return;
		}
		if (otherObject.CompareTag(Constants.Tag_Player))
		{
			PlayerController target = otherObject.GetComponentInParent<PlayerController>();
			HandlePlayerCollision(target);
		}
		else if (otherObject.CompareTag(Constants.Tag_Projectile))
		{
			Projectile target = otherObject.GetComponentInParent<Projectile>();
			HandleProjectileCollision(target);
		}
		else
		{
			HandleDefaultCollision(otherObject);
		}
	}

	/// <summary>
	/// Server only: passes -1 to DecrementHealth, then reapplies lastNonZeroVelocity.
	/// </summary>
	public void Hit()
	{
		if (NetManager.shared.IsServer() && !mortality.dead)
		{
			mortality.DecrementHealth(-1, PlayerIndex.None);
			SetVelocity(lastNonZeroVelocity);
		}
	}

	/// <summary>
	/// Dead players are ignored entirely. An invincible player is unharmed when damage is above
	/// zero, yet the shot still takes a hit; zero-damage shots still stun and push. The push is
	/// impactForce along the last travel direction.
	/// </summary>
	private void HandlePlayerCollision(PlayerController playerController)
	{
        if (!playerController.mortality.dead)
        {
            if (!playerController.invincible || damage == 0)
            {
                playerController.Hit(OwnerPlayerIndex(), -damage, stunTime, true);
                playerController.AddForce(lastNonZeroVelocity.normalized * impactForce);
                if (owner != null)
                {
                    AchievementsManager.shared.CheckSpecial(owner);
                }
            }
            Hit();
            hasCollided = true;
        }
    }

	/// <summary>
	/// Both shots record the contact, but only the one with the lower instance ID resolves it, so
	/// each pair is handled once. Equal health kills both and, on the server, spawns a blast
	/// barrier at the rounded midpoint when both have one. Unequal health, such as 2 against 1,
	/// costs each one hit.
	/// </summary>
	private void HandleProjectileCollision(Projectile otherProjectile)
	{
		if (otherProjectile != null)
		{
			if (GetInstanceID() < otherProjectile.GetInstanceID())
			{
				if (NetManager.shared.IsServer() && blastBarrier != null && otherProjectile.blastBarrier != null && mortality.health == otherProjectile.mortality.health)
				{
					Vector3 barrierPosition = Vector3.Lerp(transform.position, otherProjectile.transform.position, .5f).Round();
					BlastBarrier barrier = Instantiate(blastBarrier, barrierPosition, Quaternion.identity).GetComponent<BlastBarrier>();
					barrier.color1 = DataManager.ColorForPlayerIndex(owner.playerIndex);
					barrier.color2 = DataManager.ColorForPlayerIndex(otherProjectile.owner.playerIndex);
					NetworkServer.Spawn(barrier.gameObject);
				}
				if (mortality.health == otherProjectile.mortality.health)
				{
					mortality.Kill();
					otherProjectile.mortality.Kill();
				}
				else
				{
					Hit();
					otherProjectile.Hit();
				}
			}
			hasCollided = true;
		}
	}

	/// <summary>
	/// Damages any object with Mortality when damage is above zero. Unless the object is a
	/// ShotReflection that can reflect this shot, the shot takes a hit.
	/// </summary>
	private void HandleDefaultCollision(GameObject otherObject)
	{
		Mortality otherMortality = otherObject.GetComponent<Mortality>();
		if (otherMortality != null && damage > 0)
		{
			otherMortality.DecrementHealth(-damage, OwnerPlayerIndex());
			hasCollided = true;
		}
		ShotReflection otherReflector = otherObject.GetComponent<ShotReflection>();
		if (otherReflector == null || !otherReflector.CanReflect(this))
		{
			Hit();
			hasCollided = true;
		}
	}

	private void OnHealthDown()
	{
		// Example: (8, 0) becomes (4, 0) for both stored velocities and the rigidbody.
		lastNonZeroVelocity *= .5f;
		lastVelocity = lastNonZeroVelocity;
		SetVelocity(lastVelocity);
	}

	void OnDeath()
	{
		if (!fadesOut)
		{
			Tools.CameraShake(0.25f);
		}
		EventManager.shared.TriggerEvent(Notifications.ProjectileDestroyedEvent, new Hashtable()
		{
			{"projectile", this},
		});
		// Only the server returns the object to the pool and unspawns it across the network.
		if (NetManager.shared.IsServer())
		{
			ObjectPool.shared.UnSpawnObject(gameObject);
			NetworkServer.UnSpawn(gameObject);
		}
	}
}

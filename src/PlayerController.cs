/*
 * The avatar of one player slot. Each frame Update reads the InputStates, fades the body in or
 * out, and turns new presses of fire and the ability into shots and activations. FixedUpdate walks
 * the body tile by tile toward movementTarget by setting the rigidbody's velocity, and picks the
 * next step only once the current tile is reached. Stuns, teleports and an ability that takes
 * control pause walking, and these parts share isStunned, teleporting and movementTarget. Nothing
 * happens while characterInfo is null, so InitializeValues must bind the slot's player, weapon and
 * ability first. Mortality's callbacks turn deaths into kill counts in matchStats.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using QUAMEBEX;

//
//  PlayerController.cs
//  SIG – Unity 5 Project
//
//  The player's avatar. It walks the map one tile at a time from its InputStates
//  (ControllerInput for local players, BotBehavior for bots, set directly for the
//  demo players), fires its Weapon and uses its character's ability. Health goes
//  through Mortality. Heroes are invisible until they shoot, use their ability or
//  are hit; steps and bumps only make noise (Tools.CauseDisturbance).
//
//  Tile_SpawnPoint spawns it; OnStartClient spawns the hero and announces it
//  (PlayerSpawnedEvent, PlayerCreatedEvent). MatchSceneController resets and
//  respawns it each round; the mode's rules respawn it within a round.
//

[RequireComponent(typeof(Mortality), typeof(ControllerInput))]
public class PlayerController : NetworkBehaviour {
	[Header("Movement")]
	public float velocity = 5f;                // tiles per second
	/// <summary>
	/// It is also the Lerp rate that slows a stunned or teleporting body: at 10 with a 0.02 s step,
	/// each physics step keeps 80% of the velocity.
	/// </summary>
	public float acceleration = 10f;           // how fast a push dies down
	public float bumpTime = 0.25f;             // how long a bump holds the player
	public float knockbackVelocity = 4f;       // how fast a hit pushes the player away
	/// <summary>
	/// BlockerAt passes these layer names to Tools.CollidersAtPosition. A collider on any of them
	/// blocks a step unless it is a trigger, is disabled or belongs to this player.
	/// </summary>
	public string[] blockingLayers = { "Tiles", "Props", "Holes", "Players", "StunnedPlayers", "GhostPlayers", "Enemies" };

	[Header("Visibility")]
	public float defaultShowTime = 1f;         // how long a shot or a hit shows the player
	public float fadeSpeed = 4f;               // how fast the player fades in or out
	/// <summary>
	/// When set, UpdateVisibility fades the body fully in whatever Visible() returns.
	/// </summary>
	public bool debugShowPlayers;

	[Header("Parts")]
	public SpriteRenderer bodySprite;
	public Collider2D bodyCollider;
	public ParticleSystem dissolver;
	public HiddenIndicator hiddenIndicator;
	public PlayerIndicator playerIndicator;
	public GameObject markerPrefab;

	/// <summary>
	/// playerIndex picks the SIGPlayer slot through GameState.PlayerForIndex. spawnPosition is the
	/// round's start tile, and nextSpawnPosition is where the next Spawn places the body.
	/// </summary>
	[SyncVar] [HideInInspector] public PlayerIndex playerIndex = PlayerIndex.None;
	[SyncVar] [HideInInspector] public Vector3 spawnPosition;
	[SyncVar] [HideInInspector] public Vector3 nextSpawnPosition;

	[HideInInspector] public float score;
	/// <summary>
	/// Scored clamps only when this is above zero, so the default -1 means no cap.
	/// </summary>
	[HideInInspector] public float scoreCap = -1f;
	/// <summary>
	/// This frame's input. ReadInputs leaves it untouched for remote slots, whose states are
	/// written from elsewhere.
	/// </summary>
	[HideInInspector] public InputStates inputStates;
	[System.NonSerialized] public Powerups powerups = new Powerups();
	[System.NonSerialized] public MatchStats matchStats = new MatchStats();

	[HideInInspector] public bool abilityEnabled = true;
	/// <summary>
	/// dropsMarkers and playAgain are only stored here. Only DropMarker reads dropsMarkers.
	/// </summary>
	[HideInInspector] public bool allowedToFire = true;
	[HideInInspector] public bool dropsMarkers;
	[HideInInspector] public bool playAgain;
	[HideInInspector] public bool visibleMasterOverride;
	[HideInInspector] public bool isGhost;
	/// <summary>
	/// isSoftStunned is set by Bump for bumpTime. It stops new steps but not shots.
	/// </summary>
	[HideInInspector] public bool isStunned;
	[HideInInspector] public bool isSoftStunned;
	[HideInInspector] public bool invincible;
	/// <summary>
	/// CurrentVelocity reads this, and FixedUpdate then resets it to 1. A slowdown lasts only while
	/// something sets it again before every physics step. spriteOffset is reset the same way.
	/// </summary>
	[HideInInspector] public float externalVelocityMultiplier = 1f;
	[HideInInspector] public Vector2 spriteOffset;
	/// <summary>
	/// Face sets spriteOrientation to any direction, diagonals included. facingDirection only takes
	/// axis-aligned ones, because it is the fallback aim and the dash direction.
	/// </summary>
	[HideInInspector] public Vector2 spriteOrientation = Vector2.right;
	[HideInInspector] public Vector2 facingDirection = Vector2.right;
	/// <summary>
	/// stillTime counts the seconds without moving, and FixedUpdate sets it back to 0 while
	/// walking. invisibilityPercentage runs from 0, fully shown, to 1, hidden, and feeds the
	/// shader's _Invisibility.
	/// </summary>
	[HideInInspector] public float stillTime;
	[HideInInspector] public float invisibilityPercentage = 1f;

	public CharacterInfo characterInfo { get; private set; }
	public Mortality mortality { get; private set; }
	public ControllerInput inputs { get; private set; }
	public Rigidbody2D rbody2D { get; private set; }
	public Weapon weapon { get; private set; }
	public BaseAbility ability { get; private set; }

	BotBehavior botBehavior;
	Weapon weaponPrefab;
	BaseAbility abilityPrefab;

	/// <summary>
	/// The sprite's rest local position, taken in Awake. LateUpdate adds spriteOffset to it.
	/// </summary>
	Vector3 bodyPosition;
	/// <summary>
	/// The tile being walked to, rounded by each setter. Other players read it in BlockerAt to keep
	/// off a tile this player is heading for.
	/// </summary>
	Vector3 movementTarget;
	bool moving;
	bool forcedMove;                           // SetMovementTarget: a run the input can't steer
	GameObject forcedMoveBlocker;
	/// <summary>
	/// The direction of the last bump. Holding that direction against the same wall bumps only
	/// once, and it is cleared by a free step or by releasing the stick.
	/// </summary>
	Vector2 bumpedDirection;
	bool teleporting;
	bool visibleOverride;
	float showUntil;
	bool lastFire;
	bool lastAbility;
	bool aiming;                               // the direction pressed with a shot or the ability only aims
	/// <summary>
	/// Set by harmful health changes and credited with the kill in OnDeath, then set back to None.
	/// </summary>
	PlayerIndex lastAttacker = PlayerIndex.None;

	/// <summary>
	/// Stun writes these for StunCoroutine: the end time, and the start and end points of a stun
	/// that carries the body.
	/// </summary>
	float stunEndTime;
	bool stunMoves;
	Vector3 stunFrom;
	Vector3 stunTo;

	/// <summary>
	/// Teleport stores its arguments here, and TeleportCoroutine reads them back.
	/// </summary>
	Vector3 teleportTarget;
	float teleportTime;
	bool teleportReveals;
	bool teleportSilent;
	bool teleportKeepsMovement;

	// ------------------------------------------- weaver-generated SyncVar setters (UNet)

	public PlayerIndex NetworkplayerIndex { get { return playerIndex; } set { playerIndex = value; } }
	public Vector3 NetworkspawnPosition { get { return spawnPosition; } set { spawnPosition = value; } }
	public Vector3 NetworknextSpawnPosition { get { return nextSpawnPosition; } set { nextSpawnPosition = value; } }

	// ------------------------------------------- setup

	void Awake() {
		// RequireComponent guarantees Mortality and ControllerInput. BotBehavior may be absent,
		// and every use checks it for null.
		mortality = GetComponent<Mortality>();
		inputs = GetComponent<ControllerInput>();
		rbody2D = GetComponent<Rigidbody2D>();
		botBehavior = GetComponent<BotBehavior>();
		if (bodyCollider == null) {
			bodyCollider = GetComponent<Collider2D>();
		}
		if (bodySprite != null) {
			bodyPosition = bodySprite.transform.localPosition;
		}

		mortality.OnModifyHealth += OnModifyHealth;
		mortality.OnDeath += OnDeath;

		// MatchOverEvent goes to the same handler, so the last round's kills reach matchKills when
		// the match ends.
		EventManager.shared.StartListening(this, Notifications.RoundOverEvent, RoundOverEvent);
		EventManager.shared.StartListening(this, Notifications.MatchOverEvent, RoundOverEvent);
		EventManager.shared.StartListening(this, Notifications.PowerupActivatedEvent, PowerupActivatedEvent);
	}

	/// <summary>
	/// Runs on each client when the object appears. It builds the avatar from the synced
	/// playerIndex and spawnPosition before announcing it.
	/// </summary>
	public override void OnStartClient() {
		base.OnStartClient();

		InitializeValues(playerIndex, spawnPosition);

		EventManager.shared.TriggerEvent(Notifications.PlayerCreatedEvent, new Hashtable() {
			{ "playerController", this },
			{ "playerIndex", playerIndex }
		});
	}

	// (re)builds the avatar for the slot's player and character: that slot's player, alive at newSpawnPosition
	public void InitializeValues(PlayerIndex newPlayerIndex, Vector3 newSpawnPosition) {
		// Reads the old playerIndex before it is replaced. If that slot's player still points at
		// this avatar, the link is cleared so no stale controller is left behind.
		SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
		if (player != null && player.playerController == this) {
			player.playerController = null;
		}
		playerIndex = newPlayerIndex;
		// Both positions are set so the Spawn at the end places the body on the new start tile.
		spawnPosition = nextSpawnPosition = newSpawnPosition;

		// characterInfo is replaced only when the new slot has a player, otherwise it keeps its
		// earlier value.
		player = GameState.shared.PlayerForIndex(playerIndex);
		if (player != null) {
			characterInfo = player.characterInfo;
			player.playerController = this;
		}

		if (CommonSceneController.shared != null && CommonSceneController.shared.playersContainer != null) {
			transform.SetParent(CommonSceneController.shared.playersContainer.transform);
		}

		// An existing weapon is kept on rebuilds; only the first build gets the normal weapon.
		if (weapon == null) {
			SetWeapon(DataManager.shared.normalWeapon);
		}
		// SetAbility returns early when the same prefab is already in use, so a rebuild keeps the
		// live ability.
		SetAbility(characterInfo != null ? characterInfo.ability : null);

		inputs.owner = this;
		if (botBehavior != null) {
			// Only bot slots keep BotBehavior running. For any other slot CancelInvoke stops its
			// scheduled calls.
			botBehavior.enabled = IsBot();
			if (IsBot()) {
				botBehavior.recalculateValues = true;
			} else {
				botBehavior.CancelInvoke();
			}
		}

		if (bodySprite != null) {
			bodySprite.material.SetColor("_MaskColor", DataManager.ColorForPlayerIndex(playerIndex));
			if (characterInfo != null) {
				bodySprite.material.SetColor("_TrimColor", characterInfo.TrimColorForPlayerIndex(playerIndex));
				bodySprite.material.SetColor("_TrimColor2", characterInfo.TrimColor2ForPlayerIndex(playerIndex));
			}
		}
		if (hiddenIndicator != null) {
			hiddenIndicator.SetOwner(this);
		}
		if (playerIndicator != null) {
			playerIndicator.SetOwner(this);
		}
		// false: a first spawn is not revealed.
		Spawn(false);
	}

	/// <summary>
	/// The character is also written to the slot's player, because InitializeValues reads
	/// characterInfo back from it. The body then respawns at spawnPosition.
	/// </summary>
	public void SetCharacter(CharacterInfo newCharacterInfo) {
		SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
		if (player != null) {
			player.characterInfo = newCharacterInfo;
		}
		characterInfo = newCharacterInfo;
		InitializeValues(playerIndex, spawnPosition);
	}

	public void SetWeapon(Weapon newWeapon) {
		// A null weapon is ignored. The same prefab as the current one keeps the existing
		// instance, so its lastFireTime stays.
		if (newWeapon == null || (weapon != null && newWeapon == weaponPrefab)) {
			return;
		}
		if (weapon != null) {
			Destroy(weapon.gameObject);
		}
		weaponPrefab = newWeapon;
		weapon = Instantiate(newWeapon, transform.position, Quaternion.identity);
		weapon.transform.SetParent(transform);
		weapon.owner = this;
		// A new weapon's last shot is set far in the past.
		weapon.lastFireTime = -1000f;
	}

	/// <summary>
	/// A null newAbility destroys the current ability and leaves ability and abilityPrefab null.
	/// </summary>
	void SetAbility(BaseAbility newAbility) {
		if (ability != null && newAbility == abilityPrefab) {
			return;
		}
		if (ability != null) {
			Destroy(ability.gameObject);
			ability = null;
		}
		abilityPrefab = newAbility;
		if (newAbility != null) {
			ability = Instantiate(newAbility, transform.position, Quaternion.identity);
			ability.transform.SetParent(transform);
			ability.SetOwner(this);
		}
	}

	public void SetSpawnPosition(Vector3 position) {
		// Only the round's start changes. Spawn places the body at nextSpawnPosition, and Respawn
		// falls back to this value only when no player is alive.
		NetworkspawnPosition = position;
	}

	// a new life at nextSpawnPosition; respawning (within a round) shows the player for a moment
	public void Spawn(bool respawning) {
		// This ends any stun or teleport coroutine. Their closing code then never runs, so their
		// flags are cleared on the next line instead.
		StopAllCoroutines();
		teleporting = isStunned = isSoftStunned = invincible = false;
		if (isGhost) {
			SetIsGhost(false);
		}
		SetLayer("Players");

		powerups.Reset();
		spriteOffset = Vector2.zero;
		if (bodySprite != null) {
			bodySprite.enabled = true;
		}
		// The body is revived before being placed. ClearInputs drops queued inputs and the memory
		// of last frame's buttons.
		mortality.Revive();
		SetPosition(nextSpawnPosition);
		ClearInputs();

		if (ability != null) {
			ability.Deactivate();
			ability.ResetSpamCounter();
		}

		// Every spawn starts hidden, and a respawn is then shown for defaultShowTime.
		HideInstantly();
		if (respawning) {
			Show(defaultShowTime);
		}

		EventManager.shared.TriggerEvent(Notifications.PlayerSpawnedEvent, new Hashtable() {
			{ "playerController", this },
			{ "playerIndex", playerIndex }
		});
	}

	public void Respawn() {
		// With any player alive the player gets a random spawn tile, otherwise it falls back to
		// spawnPosition.
		NetworknextSpawnPosition = GameState.shared.LivePlayers().Length > 0 ? GameState.shared.RandomSpawnPosition() : spawnPosition;
		Spawn(true);
	}

	// ------------------------------------------- who plays it

	SIGPlayerType SlotType() {
		// With no player in the slot the type is None, so IsLocal, IsBot, IsManual and IsNetwork
		// all return false.
		SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
		return player == null ? SIGPlayerType.None : player.type;
	}

	public bool IsLocal() {
		return SlotType() == SIGPlayerType.Local;
	}

	public bool IsBot() {
		return SlotType() == SIGPlayerType.Bot;
	}

	public bool IsManual() {
		return SlotType() == SIGPlayerType.Manual;
	}

	public bool IsNetwork() {
		return SlotType() == SIGPlayerType.Remote;
	}

	// ------------------------------------------- game loop

	void Update() {
		if (characterInfo == null || mortality.dead) {
			return;
		}

		ReadInputs();
		UpdateVisibility();

		// A press counts only on the frame the button goes from up to down. For fire states true,
		// true, false, true, shots are tried on the first and fourth frames.
		bool fire = inputStates.fire && !lastFire;
		bool useAbility = inputStates.ability && !lastAbility;
		lastFire = inputStates.fire;
		lastAbility = inputStates.ability;

		// FixedUpdate reads this, so the direction pressed with a shot turns the player instead of
		// starting a step. It is cleared once the player stands on its target.
		aiming = fire || useAbility;
		if (fire) {
			EventManager.shared.TriggerEvent(Notifications.PlayerAttemptedFireEvent, new Hashtable() { { "playerIndex", playerIndex } });
			Fire();
		}
		if (useAbility) {
			EventManager.shared.TriggerEvent(Notifications.PlayerAttemptedAbilityEvent, new Hashtable() { { "playerIndex", playerIndex } });
			if (abilityEnabled && ability != null && CanAct()) {
				Vector2 direction = IntendedActionDirection(false);
				Face(direction);
				// The ability acts from the rounded tile, in the aimed direction the player now
				// faces.
				DoActivateAbility(direction.ToVector3(), transform.position.Round(), ability.GetStage());
			}
		}
		if (inputStates.abilityReleased && ability != null) {
			ability.ToggleOff();
		}
	}

	/// <summary>
	/// Bots take BotBehavior's states and manual slots their own, both through the controller's
	/// filter. Any slot that is neither bot, manual nor remote reads the controller's current
	/// states.
	/// </summary>
	void ReadInputs() {
		if (IsBot() && botBehavior != null) {
			inputStates = inputs.FilteredInputStates(botBehavior.inputStates);
		} else if (IsManual()) {
			inputStates = inputs.FilteredInputStates(inputStates);
		} else if (!IsNetwork()) {
			inputStates = inputs.currentInputStates;
		}
	}

	void FixedUpdate() {
		if (characterInfo == null || mortality.dead) {
			return;
		}

		// At zero deltaTime, for example while paused, the toTarget / deltaTime below would divide
		// by zero.
		float deltaTime = Time.deltaTime;
		if (deltaTime <= 0f) {
			return;
		}
		// Speed is read before the external multiplier is reset.
		float speed = CurrentVelocity();
		externalVelocityMultiplier = 1f;
		spriteOffset = Vector2.zero;

		// A stun that carries the body has its transform moved by StunCoroutine, so velocity is
		// zeroed to keep physics out of the way. Otherwise the knockback from AddForce dies down.
		if (isStunned || teleporting) {
			if (isStunned && stunMoves) {
				rbody2D.velocity = Vector2.zero;
			} else {
				rbody2D.velocity = Vector2.Lerp(rbody2D.velocity, Vector2.zero, acceleration * deltaTime);
			}
			return;
		}

		// An ability that takes control holds the body still, unless a dash from SetMovementTarget
		// is running.
		if (ability != null && ability.isActive && !ability.CanControl() && !forcedMove) {
			rbody2D.velocity = Vector2.zero;
			return;
		}

		// New steps are chosen only here, within 0.001 of the target, so the player finishes a
		// whole tile before turning.
		if (Vector3.Distance(transform.position, movementTarget) < 0.001f) {
			if (moving) {
				ReachedTarget();
			}
			// This also catches presses that Update has not handled yet, so the direction of a
			// fresh shot or ability does not start a step.
			bool aimingNow = aiming || (inputStates.fire && !lastFire) || (inputStates.ability && !lastAbility);
			if (!forcedMove && !isSoftStunned && !aimingNow && CanAct() && (weapon == null || !weapon.Recoiling(Time.time))) {
				Step(MovementDirection());
			}
			aiming = false;
		}

		stillTime = moving ? 0f : stillTime + deltaTime;

		Vector3 toTarget = movementTarget - transform.position;
		float distance = toTarget.magnitude;
		// The body moves at full speed, or covers just the rest of the distance so it lands
		// without overshooting. At speed 5 and dt 0.02, a full step is 0.1; with 0.06 left, the
		// velocity becomes 3.
		rbody2D.velocity = distance > speed * deltaTime ? toTarget.normalized * speed : toTarget / deltaTime;
	}

	void LateUpdate() {
		// When the sprite sits on the root object itself it is not moved, because that would move
		// the player.
		if (bodySprite != null && bodySprite.transform != transform) {
			bodySprite.transform.localPosition = bodyPosition + spriteOffset.ToVector3();
		}
	}

	bool CanAct() {
		return !isStunned && !teleporting && (ability == null || ability.CanControl());
	}

	float CurrentVelocity() {
		// For example, velocity 5 with runVelocity 1.5 and an active ability multiplier of 2 gives
		// 15 tiles per second.
		float multiplier = powerups.runVelocity * powerups.carrierVelocity * externalVelocityMultiplier;
		if (ability != null && ability.isActive) {
			multiplier *= ability.velocityMultiplier;
		}
		return velocity * multiplier;
	}

	// ------------------------------------------- movement

	// the direction the input asks to walk: one axis at a time, the stronger one
	Vector2 MovementDirection() {
		// Each axis counts only at 0.5 or more. For (0.8, -0.6) both axes pass, the stronger x
		// wins and the result is (1, 0); on a tie x wins.
		float x = Mathf.Abs(inputStates.directionX) >= 0.5f ? (inputStates.directionX > 0f ? 1f : -1f) : 0f;
		float y = Mathf.Abs(inputStates.directionY) >= 0.5f ? (inputStates.directionY > 0f ? 1f : -1f) : 0f;
		if (x != 0f && y != 0f) {
			if (Mathf.Abs(inputStates.directionX) >= Mathf.Abs(inputStates.directionY)) {
				y = 0f;
			} else {
				x = 0f;
			}
		}
		return new Vector2(x, y);
	}

	// where a shot or the ability goes: the input's direction, else the way the player faces
	public Vector2 IntendedActionDirection(bool allowDiagonal) {
		Vector2 direction = MovementDirection();
		// With diagonals allowed both axes are kept, for example (0.7, 0.7) gives (1, 1). Fire
		// allows this when the diagonal powerup is on.
		if (allowDiagonal) {
			float x = Mathf.Abs(inputStates.directionX) >= 0.5f ? (inputStates.directionX > 0f ? 1f : -1f) : 0f;
			float y = Mathf.Abs(inputStates.directionY) >= 0.5f ? (inputStates.directionY > 0f ? 1f : -1f) : 0f;
			direction = new Vector2(x, y);
		}
		return direction == Vector2.zero ? facingDirection : direction;
	}

	void Face(Vector2 direction) {
		if (direction == Vector2.zero) {
			return;
		}
		spriteOrientation = direction;
		if (direction.x == 0f || direction.y == 0f) {
			facingDirection = direction;
		}
		// Only horizontal directions change the flip, so walking up keeps the last left or right
		// look.
		if (bodySprite != null && direction.x != 0f) {
			bodySprite.flipX = direction.x < 0f;
		}
	}

	// one tile on, or a bump (once for each push against the same thing)
	void Step(Vector2 direction) {
		// Letting go clears the bump memory, so the next push against the same wall bumps again.
		if (direction == Vector2.zero) {
			bumpedDirection = Vector2.zero;
			return;
		}
		Face(direction);

		// movementTarget equals the current tile here, because FixedUpdate only steps once the
		// target is reached.
		Vector3 next = (movementTarget + direction.ToVector3()).Round();
		GameObject blocker = BlockerAt(next);
		if (blocker != null) {
			if (direction != bumpedDirection) {
				bumpedDirection = direction;
				Bump(blocker);
			}
			return;
		}
		bumpedDirection = Vector2.zero;

		movementTarget = next;
		moving = true;
		// Only a step that really moves is counted and makes noise.
		matchStats.matchSteps++;
		PlaySurfaceTypeEffects();
	}

	void ReachedTarget() {
		moving = false;
		// A marker is dropped on each tile the player arrives at.
		DropMarker();

		// The end of a dash bumps whatever cut it short and tells the ability.
		if (forcedMove) {
			forcedMove = false;
			if (forcedMoveBlocker != null) {
				Bump(forcedMoveBlocker);
				forcedMoveBlocker = null;
			}
			if (ability != null) {
				ability.PlayerReachedTarget();
			}
		}
	}

	// what stops the player entering a tile: a solid collider there, or another player heading there
	GameObject BlockerAt(Vector3 position) {
		// Colliders belonging to this player's own hierarchy are skipped.
		Collider2D[] colliders = Tools.CollidersAtPosition(position, blockingLayers);
		for (int i = 0; i < colliders.Length; i++) {
			if (!colliders[i].isTrigger && colliders[i].enabled && colliders[i].GetComponentInParent<PlayerController>() != this) {
				return colliders[i].gameObject;
			}
		}

		// A tile that another living player is heading to counts as taken, so two players can't
		// step into the same tile at the same time.
		for (int i = 0; i < GameState.shared.players.Count; i++) {
			PlayerController other = GameState.shared.players[i].playerController;
			if (other != null && other != this && !other.mortality.dead && Vector3.Distance(other.movementTarget, position) < 0.5f) {
				return other.gameObject;
			}
		}
		return null;
	}

	// runs gridDistance tiles the way the player faces, up to the first blocked tile (dash)
	public void SetMovementTarget(int gridDistance) {
		// For example, with gridDistance 3, facing right from (2,5) and a wall at (5,5), the
		// target is (4,5), and the wall is kept for the bump on arrival. With 0 the target is the
		// current tile.
		Vector3 direction = facingDirection.ToVector3();
		Vector3 target = transform.position.Round();
		forcedMoveBlocker = null;
		for (int i = 0; i < gridDistance; i++) {
			forcedMoveBlocker = BlockerAt(target + direction);
			if (forcedMoveBlocker != null) {
				break;
			}
			target += direction;
		}
		movementTarget = target;
		forcedMove = true;
		moving = true;
	}

	public void ChangeMovementTarget(Vector3 target) {
		// Redirects the walk without changing moving or forcedMove.
		movementTarget = target.Round();
	}

	public void SnapToNearestTarget() {
		SetPosition(transform.position.Round());
	}

	public void SetPosition(Vector3 position) {
		// This also cancels any walk or dash and stops the body.
		transform.position = position;
		movementTarget = position.Round();
		moving = forcedMove = false;
		rbody2D.velocity = Vector2.zero;
	}

	// stops the player where it is; an ability freezing its own player isn't told about it
	public void Freeze(bool byAbility) {
		rbody2D.velocity = Vector2.zero;
		movementTarget = transform.position.Round();
		moving = forcedMove = false;
		// A freeze also ends the invincibility given by a damaging hit.
		invincible = false;
		if (!byAbility && ability != null) {
			ability.PlayerFroze();
		}
	}

	public void ClearInputs() {
		inputStates = new InputStates();
		lastFire = lastAbility = false;
		// ControllerInput's queued inputs go too.
		inputs.ClearBuffers();
	}

	// a stunned player is knocked back the force's way; acceleration slows it down
	public void AddForce(Vector2 force) {
		// Only a stun that holds the body in place takes knockback. FixedUpdate's Lerp then slows
		// it down.
		if (isStunned && !stunMoves) {
			rbody2D.velocity = force.normalized * knockbackVelocity;
		}
	}

	// ------------------------------------------- bumping

	void Bump(GameObject bumper) {
		matchStats.matchBumps++;
		isSoftStunned = true;
		// CancelInvoke restarts the timer, so repeated bumps count bumpTime from the latest one.
		CancelInvoke("EndSoftStun");
		Invoke("EndSoftStun", bumpTime);

		Tools.CauseDisturbance(transform.position, QUAMEBEXDisturbanceType.Bump, this);
		EventManager.shared.TriggerEvent(Notifications.PlayerBumpedEvent, new Hashtable() {
			{ "bumper", bumper },
			{ "playerController", this }
		});

		PlayerController other = bumper.GetComponentInParent<PlayerController>();
		// Both sides are checked. CheckPlayerBump returns for anything not tagged Player, so a
		// wall bump only stuns and makes noise.
		CheckPlayerBump(bumper);
		if (other != null) {
			other.CheckPlayerBump(gameObject);
		}
	}

	void EndSoftStun() {
		isSoftStunned = false;
	}

	// two players ran into each other: both show themselves, a bot reacts
	public void CheckPlayerBump(GameObject other) {
		if (other == null || !other.CompareTag(Constants.Tag_Player)) {
			return;
		}
		Show(defaultShowTime);
		if (IsBot() && botBehavior != null) {
			botBehavior.Bumped(other);
		}
	}

	// ------------------------------------------- shooting and the ability

	void Fire() {
		if (!allowedToFire || !CanAct() || weapon == null || !weapon.CanFire(Time.time)) {
			return;
		}

		Vector2 direction = IntendedActionDirection(powerups.diagonal);
		Face(direction);
		// Shots start from the tile centre, raised by the weapon's verticalOffset.
		Vector3 location = transform.position.Round() + Vector3.up * weapon.verticalOffset;

		weapon.lastFireTime = Time.time;
		weapon.Fire(direction, location);
		// Only the server adds the two extra split shots, turned 45 degrees either way.
		if (powerups.splitShot && NetManager.shared.IsServer()) {
			weapon.CreateProjectile(location, direction.Rotate(45f), healthBoost: ShotHealthBoost()).wasSplit = true;
			weapon.CreateProjectile(location, direction.Rotate(-45f), healthBoost: ShotHealthBoost()).wasSplit = true;
		}

		matchStats.matchShotsFired++;
		// A shot reveals the player for defaultShowTime and makes a noise the bots can hear.
		Show(defaultShowTime);
		Tools.CauseDisturbance(transform.position, QUAMEBEXDisturbanceType.Fire, this);
	}

	public int ShotHealthBoost() {
		return powerups.shotHealthBoost + (ability != null ? ability.ShotHealthBoost() : 0);
	}

	public void DoActivateAbility(Vector3 direction, Vector3 location, int abilityStage) {
		// matchAbilityUsed counts only activations that the ability reports as done.
		if (ability != null && ability.Activate(direction, location, abilityStage)) {
			matchStats.matchAbilityUsed++;
		}
	}

	// ------------------------------------------- hits, stuns and death

	// modification is added to the health (negative to hurt); a living player is stunned for stunTime
	public void Hit(PlayerIndex attacker, int modification = 0, float stunTime = 1f, bool reveal = true, float revealTime = -1f) {
		if (mortality.dead) {
			return;
		}

		// The event fires even for hits that do no damage.
		EventManager.shared.TriggerEvent(Notifications.PlayerHitEvent, new Hashtable() {
			{ "playerController", this },
			{ "playerIndex", playerIndex },
			{ "amount", modification },
			{ "attacker", attacker }
		});

		if (modification != 0) {
			mortality.ModifyHealth(modification, attacker);
		}
		// A killing hit stops here: there is no reveal and no stun on the dead body.
		if (mortality.dead) {
			return;
		}

		if (reveal) {
			// A revealTime of -1 makes Show use defaultShowTime.
			Show(revealTime);
		}
		if (stunTime > 0f) {
			Stun(stunTime, false, transform.position);
			// The player is invincible only while a damaging hit's stun lasts. StunCoroutine and
			// Freeze clear it.
			invincible = modification < 0;
		}
	}

	// stunned while carried to position (pushed by a wall, leaping off a carrier)
	public void StunToPosition(Vector3 position, float time, bool reveal = true, float revealTime = -1f) {
		if (reveal) {
			Show(revealTime);
		}
		Stun(time, true, position);
	}

	void Stun(float time, bool moves, Vector3 position) {
		// Freeze(false) also tells the ability. The coroutine is restarted, so a new stun replaces
		// the old timing.
		Freeze(false);
		isStunned = true;
		stunEndTime = Time.time + time;
		stunMoves = moves;
		stunFrom = transform.position;
		stunTo = position;
		SetLayer("StunnedPlayers");
		StopCoroutine("StunCoroutine");
		StartCoroutine("StunCoroutine");
	}

	IEnumerator StunCoroutine() {
		float startTime = Time.time;
		while (Time.time < stunEndTime) {
			if (stunMoves) {
				// For a 0.5 s stun from (0,0) to (2,0), the body is at (1,0) after 0.25 s.
				transform.position = Vector3.Lerp(stunFrom, stunTo, (Time.time - startTime) / (stunEndTime - startTime));
			}
			yield return null;
		}

		// At the end the body is placed exactly on stunTo, gets the ghost or normal layer back and
		// is snapped to a whole tile.
		if (stunMoves) {
			transform.position = stunTo;
		}
		isStunned = invincible = false;
		SetLayer(isGhost ? "GhostPlayers" : "Players");
		SnapToNearestTarget();
	}

	void SetLayer(string layerName) {
		if (bodyCollider != null) {
			bodyCollider.gameObject.layer = LayerMask.NameToLayer(layerName);
		}
	}

	void OnModifyHealth(int modification, PlayerIndex attacker) {
		// Only harm records the attacker, so healing takes no credit for a kill.
		if (modification < 0) {
			lastAttacker = attacker;
		}
	}

	void OnDeath() {
		PlayerController killer = GameState.shared.PlayerControllerForIndex(lastAttacker);
		// Killing yourself does not count as a kill.
		if (killer != null && killer != this) {
			killer.matchStats.roundKills++;
		}

		if (ability != null) {
			ability.Deactivate();
		}
		isStunned = isSoftStunned = teleporting = invincible = false;
		StopCoroutine("StunCoroutine");

		EventManager.shared.TriggerEvent(Notifications.PlayerKilledEvent, new Hashtable() {
			{ "playerIndex", playerIndex },
			{ "playerController", this },
			{ "killer", killer },
			{ "killerIndex", lastAttacker }
		});
		// A death caused by the player's own index also raises PlayerSuicideEvent.
		if (lastAttacker == playerIndex) {
			EventManager.shared.TriggerEvent(Notifications.PlayerSuicideEvent, new Hashtable() {
				{ "playerIndex", playerIndex },
				{ "playerController", this }
			});
		}

		lastAttacker = PlayerIndex.None;
		rbody2D.velocity = Vector2.zero;
		// The dead body leaves the player layers and is hidden.
		SetLayer("Dead");
		invisibilityPercentage = 0f;
		if (bodySprite != null) {
			bodySprite.enabled = false;
		}
	}

	// ------------------------------------------- teleporting and ghosting

	// leaves the map for time, then appears at position
	public void Teleport(Vector3 position, float time, bool reveal, bool silent, bool keepMovement) {
		// Calling this again restarts the coroutine, so a pending teleport is replaced. Spawn's
		// StopAllCoroutines cancels one.
		teleportTarget = position;
		teleportTime = time;
		teleportReveals = reveal;
		teleportSilent = silent;
		teleportKeepsMovement = keepMovement;
		StopCoroutine("TeleportCoroutine");
		StartCoroutine("TeleportCoroutine");
	}

	IEnumerator TeleportCoroutine() {
		// teleporting stops FixedUpdate's walking and CanAct until arrival.
		teleporting = true;
		Freeze(false);
		// The effects play at the departure tile before the body leaves, and again at the arrival
		// tile.
		TeleportEffects();
		Tools.MoveOffscreen(gameObject);

		yield return new WaitForSeconds(teleportTime);

		SetPosition(teleportTarget);
		teleporting = false;
		TeleportEffects();
		if (!teleportKeepsMovement) {
			ClearInputs();
		}

		EventManager.shared.TriggerEvent(Notifications.PlayerTeleportedEvent, new Hashtable() {
			{ "playerController", this }
		});
	}

	void TeleportEffects() {
		if (!teleportSilent) {
			Tools.CauseDisturbance(transform.position, QUAMEBEXDisturbanceType.Teleport, this);
		}
		if (teleportReveals) {
			Show(defaultShowTime);
		}
	}

	// the player's ghost is out: the player walks as a ghost until it returns to the decoy (GhostPlayer)
	public void SetIsGhost(bool ghost) {
		isGhost = ghost;
		// A stunned player keeps the stunned layer. StunCoroutine picks the ghost layer when the
		// stun ends.
		SetLayer(isStunned ? "StunnedPlayers" : ghost ? "GhostPlayers" : "Players");
		EventManager.shared.TriggerEvent(Notifications.GhostToggledEvent, new Hashtable() {
			{ "ghostEnabled", ghost },
			{ "playerController", this }
		});
	}

	// ------------------------------------------- visibility and noise

	public bool Visible(bool ignoreMasterOverride = false) {
		// ignoreMasterOverride lets callers ask for the state without the master override.
		if (visibleMasterOverride && !ignoreMasterOverride) {
			return true;
		}
		return visibleOverride || Time.time < showUntil || (ability != null && ability.Visible());
	}

	public void Show(float time = -1f) {
		// Show never shortens a reveal. With showUntil at 10.5, at time 10 Show(0.2) keeps 10.5.
		showUntil = Mathf.Max(showUntil, Time.time + (time < 0f ? defaultShowTime : time));
	}

	public void HideInstantly() {
		showUntil = 0f;
		invisibilityPercentage = 1f;
		if (bodySprite != null) {
			// The shader is set at once instead of fading.
			bodySprite.material.SetFloat("_Invisibility", invisibilityPercentage);
		}
	}

	public void SetVisibleOverride(bool visible) {
		visibleOverride = visible;
	}

	public void ShowIndicator(bool show) {
		if (playerIndicator != null) {
			playerIndicator.Show(show);
		}
	}

	void UpdateVisibility() {
		float target = Visible() || debugShowPlayers ? 0f : 1f;
		float change = fadeSpeed * Time.deltaTime;
		// The value moves toward the target by at most change per frame. At fadeSpeed 4 and 0.05 s
		// frames that is 0.2, so a full fade takes five frames.
		invisibilityPercentage = Mathf.Clamp(target, invisibilityPercentage - change, invisibilityPercentage + change);
		if (bodySprite != null) {
			bodySprite.material.SetFloat("_Invisibility", invisibilityPercentage);
		}
	}

	// a step's noise: the tiles around rustle and the bots hear it, unless the steps are silent
	public void PlaySurfaceTypeEffects() {
		// Silent steps skip both the tile rustle and the noise.
		if (powerups.silentSteps) {
			return;
		}
		int chosenIndex = 0;
		Tile tile = Tools.SurroundingEffectTile(transform.position, ref chosenIndex);
		if (tile != null) {
			tile.Interact(false);
		}
		Tools.CauseDisturbance(transform.position, QUAMEBEXDisturbanceType.Step, this);
	}

	// ------------------------------------------- score and markers

	public void Scored(float points) {
		score += points;
		// The event reports the points given, even when the cap cut them.
		if (scoreCap > 0f && score > scoreCap) {
			score = scoreCap;
		}
		EventManager.shared.TriggerEvent(Notifications.PlayerScoredEvent, new Hashtable() {
			{ "playerIndex", playerIndex },
			{ "playerController", this },
			{ "points", points }
		});
	}

	// claims the tile under the player in modes whose players drop markers
	public void DropMarker() {
		// Only the server places markers.
		if (!dropsMarkers || markerPrefab == null || !NetManager.shared.IsServer()) {
			return;
		}

		Vector3 position = transform.position.Round();
		foreach (Marker marker in DataManager.shared.ObjectsOfType<Marker>()) {
			// A marker already within 0.25 of the tile is taken over instead of a second one being
			// added.
			if (Vector3.Distance(marker.transform.position, position) < 0.25f) {
				marker.SetOwner(playerIndex);
				return;
			}
		}

		// A new marker comes from the pool and is set up before it is activated and spawned on the
		// network.
		GameObject markerObject = ObjectPool.shared.GetPooledObject(markerPrefab);
		markerObject.transform.position = position;
		markerObject.GetComponent<Marker>().NetInit(position, playerIndex);
		markerObject.SetActive(true);
		NetworkServer.Spawn(markerObject);
	}

	// ------------------------------------------- EventManager callbacks

	void RoundOverEvent(Hashtable data) {
		matchStats.EndRound();
	}

	void PowerupActivatedEvent(Hashtable data) {
		// Only this player's own powerups are counted.
		if ((PlayerController)data["playerController"] == this) {
			matchStats.matchPowerupsCollected++;
		}
	}
}

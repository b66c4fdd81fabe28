/*
 * Drives a computer-controlled player by writing to an InputStates object rather than reading a
 * device. A repeating UpdateAI tick, every botUpdateRate seconds, rolls one random value and,
 * depending on the current BotState, lets several "Sometimes" methods compare that value against
 * per-skill chances and pick a new state. SetState stops all coroutines and starts the one for the
 * new state: path following, aiming and firing, or ability activation. Game events (disturbances,
 * carriers, markers, projectile ownership) can also redirect the bot between ticks. The
 * changedState flag allows one unforced state switch per frame, and LateUpdate clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BotBehavior : MonoBehaviour {
	[Header("Skill Values")]
	public bool recalculateValues = false;
	[Tooltip("Minimum bot reaction time range.")]
	public BotValue minHesitationTime;
	/// <summary>
	/// Each public BotValue has an underscore-prefixed float that holds its value resolved for the
	/// current skill by ScaleValues; the decision code reads only these resolved copies.
	/// </summary>
	float                  _minHesitationTime;
	[Tooltip("Maximum bot reaction time range.")]
	public BotValue maxHesitationTime;
	float                  _maxHesitationTime;
	[Tooltip("Chance that the bot will ignore new disturbances.")]
	public BotValue ignoreDisturbanceChance;
	float                  _ignoreDisturbanceChance;
	[Tooltip("Chance that the bot will ignore other bot disturbances.")]
	public BotValue ignoreBotDisturbanceChance;
	float                  _ignoreBotDisturbanceChance;
	[Tooltip("Chance that the bot will run away from a disturbance.")]
	public BotValue runAwayChance;
	float                  _runAwayChance;
	[Tooltip("Chance that the bot will stop seeking out its current target. (per second)")]
	public BotValue giveUpSeekingChance;
	float                  _giveUpSeekingChance;
	[Tooltip("Chance to randomly fire (per second)")]
	public BotValue fireChance;
	float                  _fireChance;
	[Tooltip("Chance to fire at target (per second)")]
	public BotValue fireAtTargetChance;
	float                  _fireAtTargetChance;
	[Tooltip("Chance to fire when bumped (per second)")]
	public BotValue fireWhenBumpedChance;
	float                  _fireWhenBumpedChance;
	[Tooltip("Chance to randmly wander to a new spot. (per second)")]
	public BotValue wanderChance;
	float                  _wanderChance;
	[Tooltip("Chance to activate the ability at the strategic time.")]
	public BotValue abilityStrategicChance;
	float 				   _abilityStrategicChance;
	/// <summary>
	/// Recomputed on each SometimesUseAbility call from the ability's own botAbilityChance rather
	/// than from a BotValue.
	/// </summary>
	float                  abilityRandomChance;
	[Tooltip("Chance to take a random single step. (per second)")]
	public BotValue stepChance;
	float                  _stepChance;
	[Tooltip("Chance to seek out powerups. (per second)")]
	public BotValue seekPowerupsChance;
	float                  _seekPowerupsChance;
	[Tooltip("Chance to seek out switches. (per second)")]
	public BotValue seekSwitchesChance;
	float                  _seekSwitchesChance;
	[Tooltip("Chance to seek out teleporters. (per second)")]
	public BotValue seekTeleportersChance;
	float                  _seekTeleportersChance;
	[Tooltip("Chance to seek out carriers. (per second)")]
	public BotValue seekCarriersChance;
	float                  _seekCarriersChance;
	[Tooltip("Chance to seek out zones. (per second)")]
	public BotValue seekZoneChance;
	float                  _seekZoneChance;
	[Tooltip("Chance to seek out markers. (per second)")]
	public BotValue seekMarkersChance;
	float                  _seekMarkersChance;
	[Tooltip("Chance to seek out pit beasts. (per second)")]
	public BotValue seekPitBeastsChance;
	float                  _seekPitBeastsChance;
	[Tooltip("Chance to seek out treasure. (per second)")]
	public BotValue seekTreasureChance;
	float                  _seekTreasureChance;
	[Tooltip("Chance to avoid or counter projectiles. (per second)")]
	public BotValue counterProjectilesChance;
	float                  _counterProjectilesChance;
	[Tooltip("Chance that pathfinding is more random.")]
	public BotValue incomingProjectileRange;
	/// <summary>
	/// The resolved value is passed to Projectile.IsInPath as the range used by CounterProjectile.
	/// </summary>
	float                  _incomingProjectileRange;

	[Header("Global Values")]
	public float pathRandomness = 0.25f;
	/// <summary>
	/// IsEnclosed treats an open area of at most this size as enclosed.
	/// </summary>
	public int enclosedSpaceSize = 15;
	public GameObject pathMarker;
	/// <summary>
	/// Used only in the editor, only when positive, and only when challenge mode is off.
	/// </summary>
	public int debugSkill = -1;
	public bool isDebugging;

	/// <summary>
	/// Seconds between UpdateAI calls; also the exponent in TemporalPercentage and the delay before
	/// inputs are cleared after the bot's own disturbance.
	/// </summary>
	public float botUpdateRate = 0.5f;

	[HideInInspector]
	public QUAMEBEX.InputStates inputStates = new QUAMEBEX.InputStates();

	int skill = 2;
	/// <summary>
	/// Drawn once per tick and reused by every check in that tick and by event handlers until the
	/// next tick, so checks are correlated: a roll of 0.1 passes every chance above 0.1.
	/// </summary>
	float randomChanceValue;
	bool coinToss;

	Vector3 target = Vector3.zero;
	/// <summary>
	/// Only used to label Wandering in debug text.
	/// </summary>
	string targetType = string.Empty;
	Vector3[] directions = {Vector3.up, Vector3.right, Vector3.down, Vector3.left};
	BotState state;
	/// <summary>
	/// Besides recording switches, it lets debug text stack when switches come in quick succession.
	/// </summary>
	float lastStateTime;
	/// <summary>
	/// Set by NavigateToTarget; true only while navigating in the Seeking state.
	/// </summary>
	bool fireOnSight;
	Vector2 dangerVector;
	/// <summary>
	/// Per-projectile decision to shoot it, made when its owner changes and cleared after one
	/// counter-shot.
	/// </summary>
	Dictionary<Projectile, bool> counterProjectilesLookup = new Dictionary<Projectile, bool>();
	BotSettings abilitySettings;
	List<RaycastHit2D> lineHits;
	WaitForSeconds activationDelayWait;
	List<Projectile> projectiles;
	int actionCounter;
	/// <summary>
	/// Set by SetState and cleared in LateUpdate; while set, unforced SetState calls are refused.
	/// </summary>
	bool changedState;

	PlayerController playerController;

	void Awake () {
		playerController = gameObject.GetComponent<PlayerController>();
		isDebugging = isDebugging && Application.isEditor;
		lastStateTime = Time.time;

		// For example, in the editor with debugSkill 3 and challenge mode off the skill is 3; in a
		// build it is always the mod's botSkill.
		skill = Application.isEditor && debugSkill > 0 && !GameState.shared.mods.challengeMode ?
					debugSkill :
			 		GameState.shared.mods.botSkill;

		// Chances must be resolved before the first tick reads them.
		ScaleValues();

		lineHits = new List<RaycastHit2D>();

		// Forced so the Idle state applies whatever changedState holds.
		SetState(BotState.Idle, true);
		target = Vector3.zero;

		// ScaleValues has already started the tick; this call cancels and reschedules it, so only
		// one repeating invoke exists.
		StartUpdateTick();
	}

	void OnEnable() {
		EventManager.shared.StartListening(this, Notifications.DisturbanceEvent, DisturbanceEvent);
		EventManager.shared.StartListening(this, Notifications.CarrierPickedUpEvent, CarrierPickedUpEvent);
		EventManager.shared.StartListening(this, Notifications.CarrierDroppedEvent, CarrierDroppedEvent);
		EventManager.shared.StartListening(this, Notifications.MarkerOwnedEvent, MarkerOwnedEvent);
		EventManager.shared.StartListening(this, Notifications.ProjectileOwnerChangedEvent, ProjectileOwnerChangedEvent);
		// Re-enabling resumes the tick that OnDisable cancelled.
		StartUpdateTick();
	}

	void StartUpdateTick() {
		// Cancelling first keeps repeated starts from stacking several UpdateAI invokes; the first
		// call comes one second after scheduling.
		CancelInvoke("UpdateAI");
		InvokeRepeating("UpdateAI", 1.0F, botUpdateRate);
	}

	void StopUpdateTick() {
		CancelInvoke("UpdateAI");
	}

	void OnDisable() {
		StopUpdateTick();
	}

	/// <summary>
	/// Hesitation times, the range and one-off chances are used as given; values passed through
	/// TemporalPercentage are turned from per-second chances into per-tick chances.
	/// </summary>
	void ScaleValues() {
		_minHesitationTime      = minHesitationTime.ValueForSkill(skill);
		_maxHesitationTime      = maxHesitationTime.ValueForSkill(skill);
		_ignoreDisturbanceChance = ignoreDisturbanceChance.ValueForSkill(skill);
		_ignoreBotDisturbanceChance = ignoreBotDisturbanceChance.ValueForSkill(skill);
		_abilityStrategicChance  = abilityStrategicChance.ValueForSkill(skill);
		_incomingProjectileRange = incomingProjectileRange.ValueForSkill(skill);
		_fireWhenBumpedChance    = fireWhenBumpedChance.ValueForSkill(skill);
		_counterProjectilesChance = counterProjectilesChance.ValueForSkill(skill);

		_runAwayChance           = TemporalPercentage(runAwayChance.ValueForSkill(skill));
		_giveUpSeekingChance     = TemporalPercentage(giveUpSeekingChance.ValueForSkill(skill));
		_fireChance              = TemporalPercentage(fireChance.ValueForSkill(skill));
		_fireAtTargetChance      = TemporalPercentage(fireAtTargetChance.ValueForSkill(skill));
		_wanderChance            = TemporalPercentage(wanderChance.ValueForSkill(skill));
		_stepChance              = TemporalPercentage(stepChance.ValueForSkill(skill));
		_seekPowerupsChance      = TemporalPercentage(seekPowerupsChance.ValueForSkill(skill));
		_seekSwitchesChance      = TemporalPercentage(seekSwitchesChance.ValueForSkill(skill));
		_seekTeleportersChance   = TemporalPercentage(seekTeleportersChance.ValueForSkill(skill));
		_seekCarriersChance      = TemporalPercentage(seekCarriersChance.ValueForSkill(skill));
		_seekZoneChance          = TemporalPercentage(seekZoneChance.ValueForSkill(skill));
		_seekMarkersChance       = TemporalPercentage(seekMarkersChance.ValueForSkill(skill));
		_seekPitBeastsChance     = TemporalPercentage(seekPitBeastsChance.ValueForSkill(skill));
		_seekTreasureChance      = TemporalPercentage(seekTreasureChance.ValueForSkill(skill));

		// Restart update tick
		StartUpdateTick();

		// The third slot, stateChangeTime, gets "n/a" so the later indices still line up with
		// their arguments.
		DebugManager.LOG_BOTS(" minHesitationTime: {0}\n maxHesitationTime: {1}\n stateChangeTime: {2}\n ignoreDisturbanceChance: {3}\n ignoreBotDisturbanceChance: {4}\n abilityStrategicChance: {5}\n counterProjectilesChance: {6}\n runAwayChance: {7}\n giveUpSeekingChance: {8}\n fireChance: {9}\n fireAtTargetChance: {10}\n fireWhenBumpedChance: {11}\n wanderChance: {12}\n stepChance: {13}\n seekPowerupsChance: {14}\n seekSwitchesChance: {15}\n seekTeleportersChance: {16}\n seekCarriersChance: {17}\n seekZoneChance: {18}\n seekMarkersChance: {19}\n seekPitBeastsChance: {20}\n seekTreasureChance: {21}\n ",     
					_minHesitationTime,
					_maxHesitationTime,
					"n/a",
                    _ignoreDisturbanceChance,
					_ignoreBotDisturbanceChance,
					_abilityStrategicChance,
					_counterProjectilesChance,
					_runAwayChance,
                    _giveUpSeekingChance,
                    _fireChance,
                    _fireAtTargetChance,
                    _fireWhenBumpedChance,
                    _wanderChance,
                    _stepChance,
                    _seekPowerupsChance,
                    _seekSwitchesChance,
                    _seekTeleportersChance,
                    _seekCarriersChance,
                    _seekZoneChance,
                    _seekMarkersChance,
                    _seekPitBeastsChance,
                    _seekTreasureChance);
	}

	/// <summary>
	/// Converts a per-second probability p into a per-tick probability, so that over one second the
	/// overall chance stays p. With p = 0.5 and a 0.5 s tick: 1 - 0.5^0.5 ≈ 0.293, and two ticks
	/// give 1 - 0.707² ≈ 0.5. Here p = 0 gives 0 and p = 1 gives 1. With a fractional rate, p above
	/// 1 gives NaN, and a `&lt;` check against NaN is always false.
	/// </summary>
	float TemporalPercentage (float percentageValue) {
		return 1f - (Mathf.Pow(1f - percentageValue, botUpdateRate));
	}

	/// <summary>
	/// Fires on any carrier pickup; the bot runs away only if it now owns a carrier, and the switch
	/// is forced so it overrides an earlier one this frame.
	/// </summary>
	public void CarrierPickedUpEvent(Hashtable data)
	{
		if (HasCarrier()) {
			SetState(BotState.RunningAway, true);
		}
	}

	public void CarrierDroppedEvent(Hashtable data)
	{
		// Unforced return to Idle once the bot owns no carrier.
		if (!HasCarrier()) {
			SetState(BotState.Idle);
		}
	}

	public void MarkerOwnedEvent(Hashtable data)
	{
		Marker marker = (Marker) data["marker"];

		// Reuses the last tick's roll, so this competes with that tick's other checks rather than
		// rolling again.
		if (marker.owner != playerController && randomChanceValue < _seekMarkersChance) {
				target = marker.transform.position;
				SetState(BotState.Wandering);
		}
	}


	/// <summary>
	/// Filters run in a fixed order against one roll. With ignore 0.3 and run-away 0.5, a roll of
	/// 0.2 ignores the event, 0.4 runs away, and 0.7 goes on to seeking.
	/// </summary>
	public void DisturbanceEvent(Hashtable data) {
		PlayerController dPlayerController = (PlayerController) data["playerController"];
		Vector3 location = (Vector3) data["location"];

		if (dPlayerController == null || playerController.mortality.dead) {
			return;
		}

		// A pending shot or ability activation is never interrupted by a disturbance.
		if (state == BotState.FiringAtTarget || state == BotState.ActivatingAbility) {
			return;
		}

		if (dPlayerController == playerController) {
			// The bot's own disturbance only clears its fire and ability inputs after one tick.
			Invoke("ResetInputActions", botUpdateRate);
			return;
		}

		// Other bots' disturbances may be ignored only while LivePlayers(false, true) returns any
		// entries.
		if (dPlayerController.IsBot() && randomChanceValue < _ignoreBotDisturbanceChance && GameState.shared.LivePlayers(false, true).Count() > 0) {
			return;
		}

		if (randomChanceValue < _ignoreDisturbanceChance) {
			return;
		}

		if (randomChanceValue < _runAwayChance) {
			TargetRandomLocation();
			SetState(BotState.Wandering);
			return;
		}

		// While already seeking, a new disturbance farther away than the current target is
		// skipped. At distance 2 from the target, an event at distance 5 is ignored.
		if (state == BotState.Seeking && Vector3.Distance(playerController.transform.position, location) > Vector3.Distance(playerController.transform.position, target)) {
			return;
		}

		target = location;
		SetState(BotState.Seeking);
	}

	public void Bumped(GameObject other) {
		// Seeking the bumping player's current position also enables firing on sight.
		if (other.gameObject.CompareTag(Constants.Tag_Player) && randomChanceValue < _fireWhenBumpedChance) {
			target = other.transform.position;
			SetState(BotState.Seeking);
		} else {
			// The Idle call can be refused by changedState; the forced RunningAway that follows
			// always applies and picks a random location.
			SetState(BotState.Idle);
			SetState(BotState.RunningAway, true);
		}
	}

	void TargetRandomLocation() {
		target = CommonSceneController.shared.mapInformation.GetRandomNonBlocker();
	}

	bool HasCarrier() {
		// Scans every carrier on each call.
		return DataManager.shared.ObjectsOfType<Carrier>().Where((c) => c.owner == playerController).Count() > 0;
	}

	void UpdateAI() {
		// The rolls come first so that every check in this tick, and events until the next one,
		// share them.
		randomChanceValue = Random.value;
		coinToss          = Random.value < 0.5f;

		// While dead, each tick re-enters Dead, which stops coroutines; after revival, one tick is
		// spent returning to Idle.
		if (playerController.mortality.dead) {
			SetState(BotState.Dead);
			return;
		} else if (state == BotState.Dead) {
			SetState(BotState.Idle);
			return;
		}

		// Within one tick only the first method whose check passes changes state, because later
		// unforced SetState calls see changedState already set. The order in each case therefore
		// sets priority.
		switch (state) {
			case BotState.Seeking:
				SometimesFireAtTarget();
				SometimesFire();
				SometimesUseAbility();
				SometimesStopSeeking();
				SometimesCounterProjectile();
			break;
			case BotState.Wandering:
				SometimesFire();
				SometimesUseAbility();
				SometimesStopSeeking();
				SometimesCounterProjectile();
			break;
			case BotState.Idle:
				SometimesFire();
				SometimesUseAbility();
				SometimesStep();
				SometimesWander();
				SometimesCounterProjectile();
			break;
			case BotState.RunningAway:
				SometimesWander();
				SometimesCounterProjectile();
			break;
			default:
				// Do nothing
			break;
		}
	}

	void SometimesStep() {
		if (randomChanceValue < _stepChance) {
			SetState(BotState.Idle);
			// Steps toward the current facing direction; the coroutine starts even if the Idle
			// switch was refused.
			StartCoroutine("StepCoroutine", playerController.facingDirection);
		}
	}

	void SometimesCounterProjectile() {
		// Every projectile in the scene is checked on each tick.
		projectiles = DataManager.shared.ObjectsOfType<Projectile>();

		for (int i = 0; i < projectiles.Count; i++) {
			CounterProjectile(projectiles[i]);
		}
	}

	void ProjectileOwnerChangedEvent(Hashtable data) {
		Projectile projectile = (Projectile)data["projectile"];
		if (projectile.owner != playerController) {
			// All projectiles that change owner before the next tick share the same roll and so
			// get the same decision.
			counterProjectilesLookup[projectile] = randomChanceValue < _counterProjectilesChance;

		}
	}

	/// <summary>
	/// A projectile flagged in the lookup is shot at once. Otherwise the run-away roll may sidestep
	/// 2 units across its line: bot at (3,5), projectile at (3,9) share x, so the target becomes
	/// (1,5) or (5,5).
	/// </summary>
	void CounterProjectile(Projectile projectile) {
		Vector3 roundedProjectileLocation = projectile.transform.position.Round();
		Vector3 roundedLocation = playerController.transform.position.Round();

		if (projectile.owner != playerController && 
			projectile.IsInPath(playerController.gameObject, _incomingProjectileRange)) {
			if (counterProjectilesLookup.ContainsKey(projectile) && counterProjectilesLookup[projectile]) {
				// Cleared so each owner change gives at most one counter-shot.
				counterProjectilesLookup[projectile] = false;
				target = projectile.transform.position.Round();
				SetState(BotState.FiringAtTarget);
			} else if (randomChanceValue < _runAwayChance && state != BotState.FiringAtTarget && state != BotState.ActivatingAbility) {
				target = roundedLocation;

				if (Mathf.Approximately(roundedLocation.x, roundedProjectileLocation.x)) {
					target.x += coinToss ? -2 : 2;
				} else {
					target.y += coinToss ? -2 : 2;
				}

				SetState(BotState.Wandering);
			}
		}
	}

	void SometimesUseAbility() {
		if (!playerController.ability.CanActivate()) {
			return;
		}

		// Settings are refreshed before reading so they reflect the current situation.
		playerController.ability.UpdateBotSettings();
		abilitySettings = playerController.ability.botSettings;

		// Both branches share one roll. With strategic chance 0.2, a roll of 0.5 skips the
		// strategic branch but can still trigger the random one if that chance is above 0.5.
		if (abilitySettings.shouldActivateAbility && randomChanceValue < _abilityStrategicChance) {
			if (abilitySettings.updateTarget) {
				target = abilitySettings.target;
			}
			if (abilitySettings.updateDirection) {
				inputStates.directionX = abilitySettings.direction.x;
				inputStates.directionY = abilitySettings.direction.y;
			}
			SetState(BotState.ActivatingAbility);
		} else {
			// The ability's chance is converted per tick like the other per-second chances.
			abilityRandomChance = TemporalPercentage(playerController.ability.botAbilityChance);
			if (randomChanceValue < abilityRandomChance) {
				SetState(BotState.ActivatingAbility);
			}
		}
	}

	void SometimesStopSeeking() {
		if (randomChanceValue < _giveUpSeekingChance) {
			SetState(BotState.Idle);
		}
	}

	/// <summary>
	/// Linear scan for the nearest object of type T to the bot. It returns default(T) (null for a
	/// class) when none exist, and keeps the earlier object on ties. T is cast to Component through
	/// object, so a T that is not a Component throws InvalidCastException.
	/// </summary>
	T FindClosestObject<T> () {
		List<T> objects = DataManager.shared.ObjectsOfType<T>();
		if (objects.Count == 0) { return default(T); }
		
		// With one object it is returned without any distance check.
		T closest = objects[0];

		for (int i = 1; i < objects.Count; i++) {
			if (Vector3.Distance(playerController.transform.position, ((Component) (object) objects[i]).transform.position) <
				Vector3.Distance(playerController.transform.position, ((Component) (object) closest).transform.position))
			{
				closest = objects[i];
			}
		}
		return closest;
	}

	/// <summary>
	/// Destinations are tried in a fixed priority; the first that passes and finds an object
	/// returns. A very low roll passes every check, so carriers win whenever one is available.
	/// </summary>
	void SometimesWander() {
		// Set the destination
		if (randomChanceValue < _seekCarriersChance && !HasCarrier()) {
			Carrier carrier = FindClosestObject<Carrier>();

			if (carrier != null) {
				target = carrier.transform.position;
				targetType = "Carrier";
				SetState(BotState.Wandering);
				return;
			}
		}

		var tiles = DataManager.shared.ObjectsOfType<Tile_Zone>();
		if (tiles.Count > 0 && randomChanceValue < _seekZoneChance) {
			// Zones are picked at random, unlike the other destinations, which are the closest of
			// their kind.
			target = tiles[Random.Range(0, tiles.Count)].transform.position;
			targetType = "Zone";
			SetState(BotState.Wandering);
			return;
		}

		// Ghosts never seek treasure or powerups.
		if (randomChanceValue < _seekTreasureChance && !playerController.isGhost) {
			Treasure treasure = FindClosestObject<Treasure>();
			if (treasure != null) {
				target = treasure.transform.position;
				targetType = "Treasure";
				SetState(BotState.Wandering);
				return;
			}
		}

		if (randomChanceValue < _seekPitBeastsChance) {
			PitBeast beast = FindClosestObject<PitBeast>();
			if (beast != null) {
				// The target is an open location near the beast, not the beast's own position.
				target = CommonSceneController.shared.mapInformation.ClosestOpenLocation(beast.transform.position, false, true, 1);
				targetType = "Pit Beast";
				SetState(BotState.Wandering);
				return;
			}
		}

		if (randomChanceValue < _seekPowerupsChance && !playerController.isGhost) {
			Powerup powerup = FindClosestObject<Powerup>();

			if (powerup != null) {
				target = powerup.transform.position;
				targetType = "Powerup";
				// The coin toss decides between walking to the powerup and shooting toward it.
				SetState(coinToss ? BotState.Wandering : BotState.FiringAtTarget);
				return;
			}
		}

		if (randomChanceValue < _seekSwitchesChance) {
			TriggerSwitch triggerSwitch = FindClosestObject<TriggerSwitch>();

			if (triggerSwitch != null) {
				target = triggerSwitch.transform.position;
				targetType = "Switch";
				SetState(BotState.Wandering);
				return;
			}
		}

		if (randomChanceValue < _seekTeleportersChance) {
			Tile_Teleporter teleporter = FindClosestObject<Tile_Teleporter>();

			if (teleporter != null) {
				target = teleporter.transform.position;
				targetType = "Teleporter";
				SetState(BotState.Wandering);
				return;
			}
		}

		// Wander
		if (playerController.Visible() || randomChanceValue < _wanderChance) {
			TargetRandomLocation();
			targetType = "Random";
			SetState(BotState.Wandering);
			return;
		}
	}

	void SometimesFireAtTarget() {
		// Only fires while a Seeking navigation has set fireOnSight and no solid tile blocks the
		// line to the target.
		if (fireOnSight && HasClearShot(target) && randomChanceValue < _fireAtTargetChance) {
			SetState(BotState.FiringAtTarget);
		}
	}

	void SometimesFire() {
		if (randomChanceValue < _fireChance) {
            // The direction with the longest clear path wins. OrderByDescending is stable, so on
            // ties the order up, right, down, left decides. The target is one unit away in that
            // direction.
            Vector3 clearestDirection = directions.OrderByDescending(d => CommonSceneController.shared.mapInformation.ClearPathLength(playerController.transform.position, d)).FirstOrDefault();
			target = playerController.transform.position + clearestDirection.normalized;
			SetState(BotState.FiringAtTarget);
		}  else if (IsEnclosed()) {
			target.x = playerController.transform.position.x + (playerController.transform.position.x > 0 ? -1 : 1);
			target.y = playerController.transform.position.y + (playerController.transform.position.y > 0 ? -1 : 1);
			SetState(BotState.FiringAtTarget);
		}
	}

	bool IsEnclosed () {
		int openness = CommonSceneController.shared.mapInformation.OpenAreaSize(playerController.transform.position, enclosedSpaceSize + 1);
		// With the default of 15, a result of 15 counts as enclosed and 16 does not.
		return openness <= enclosedSpaceSize;
	}

	void ResetAllInputs() {
		ResetInputActions();
		ResetInputDirections();
	}

	/// <summary>
	/// Also invoked by name from DisturbanceEvent.
	/// </summary>
	void ResetInputActions() {
		inputStates.fire    = false;
		inputStates.ability = false;
	}

	void ResetInputDirections() {
		inputStates.directionX = 0;
		inputStates.directionY = 0;
	}

	IEnumerator ActivateAbility() {
		// Cached on first use, so the delay read then is kept for the component's lifetime.
		if (activationDelayWait == null) {
			activationDelayWait = new WaitForSeconds(playerController.ability.botActivationDelay);
		}
		yield return activationDelayWait;
		inputStates.ability = true;
		// The ability input is held for two frames and then released.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		ResetAllInputs();
		// Forced, because another switch may already have happened this frame.
		SetState(BotState.Idle, true);
	}

	void LateUpdate () {
		// Clearing here, after the frame's Update-phase work, makes the one-switch limit per
		// frame.
		changedState = false;

		if (recalculateValues) {
			recalculateValues = false;
			ScaleValues();
		}
	}

	void SetState(BotState newState, bool force = false) {
		// Callers often assign target before calling; a refused switch leaves that new target in
		// place.
		if (!force && changedState) {
			return;
		}

		if (isDebugging && newState != state) {
			string debugText = newState.ToString() + (newState == BotState.Wandering ? ": " + targetType : string.Empty);
			// Switches within 0.25 s of each other raise the debug text by 0.5 units per step so
			// the labels do not overlap.
			actionCounter = (Time.time - lastStateTime < 0.25f) ? actionCounter + 1 : 0;
			UIManager.PopcornText(debugText, playerController.transform.position + Vector3.up + new Vector3(0f, 0.5f * actionCounter, 0f));
			DebugManager.LOG_BOTS(debugText);
		}
		lastStateTime = Time.time;
		changedState = true;
		// Runs even when newState equals state, so re-entering a state restarts its coroutine.
		// Re-entering RunningAway picks a new random location.
		StopAllCoroutines();
		state = newState;

		switch (state) {
			case BotState.Idle:
				ResetAllInputs();
			break;
			case BotState.Seeking:
				StartCoroutine("NavigateToTarget", true);
			break;
			case BotState.Wandering:
				StartCoroutine("NavigateToTarget", false);
			break;
			case BotState.ActivatingAbility:
				ResetInputActions();
				StartCoroutine("ActivateAbility");
			break;
			case BotState.FiringAtTarget:
				ResetAllInputs();
				StartCoroutine("FireAtTarget");
			break;
			case BotState.RunningAway:
				TargetRandomLocation();
				StartCoroutine("NavigateToTarget", false);
			break;
			default:
				// Do Nothing
			break;
		}
	}

	/// <summary>
	/// Holds the direction for two frames, then holds zero for two frames.
	/// </summary>
	IEnumerator StepCoroutine(Vector2 direction) {
		yield return ChangeDirection(direction);
		yield return ChangeDirection(Vector2.zero);
	}

	IEnumerator ChangeDirection(Vector2 direction) {
		// Diagonals become unit length: (3,4) becomes (0.6,0.8).
		direction.Normalize();

		inputStates.directionX = direction.x;
		inputStates.directionY = direction.y;
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Casts four lines, each starting 0.25 units off the bot's centre, to the target on the Tiles
	/// layer. Any non-trigger collider hit on any line blocks the shot; triggers are ignored.
	/// </summary>
	bool HasClearShot (Vector3 shotTarget) {
		lineHits.Clear();

		float lineOffset = 0.25f;

		lineHits.AddRange(Physics2D.LinecastAll(playerController.transform.position + Vector3.right * lineOffset, shotTarget, LayerMask.GetMask(new string[] {"Tiles"})));
		lineHits.AddRange(Physics2D.LinecastAll(playerController.transform.position + Vector3.left  * lineOffset, shotTarget, LayerMask.GetMask(new string[] {"Tiles"})));
		lineHits.AddRange(Physics2D.LinecastAll(playerController.transform.position + Vector3.up    * lineOffset, shotTarget, LayerMask.GetMask(new string[] {"Tiles"})));
		lineHits.AddRange(Physics2D.LinecastAll(playerController.transform.position + Vector3.down  * lineOffset, shotTarget, LayerMask.GetMask(new string[] {"Tiles"})));

		if (isDebugging) {
			// Debug lines last one tick.
			Debug.DrawLine(playerController.transform.position, shotTarget + Vector3.right * lineOffset, Color.yellow, botUpdateRate);
			Debug.DrawLine(playerController.transform.position, shotTarget + Vector3.left * lineOffset, Color.yellow, botUpdateRate);
			Debug.DrawLine(playerController.transform.position, shotTarget + Vector3.up * lineOffset, Color.yellow, botUpdateRate);
			Debug.DrawLine(playerController.transform.position, shotTarget + Vector3.down * lineOffset, Color.yellow, botUpdateRate);
		}

		for (int i = 0; i < lineHits.Count(); i++) {
			if (!lineHits[i].collider.isTrigger){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Paths skip navigation when within 0.25 units of the target. Otherwise they drive one axis
	/// input at a time toward each node, at ±1, until both axes are within 0.1, yielding every
	/// frame. There is no timeout; only reaching every node or a SetState call ends the loop.
	/// </summary>
	IEnumerator NavigateToTarget (bool shouldFireOnSight = false) {

		fireOnSight = shouldFireOnSight;

		bool shouldNavigatePath = true;

		if (Vector3.Distance(playerController.transform.position, target) <= 0.25f) {
			shouldNavigatePath = false;
		}

		if (shouldNavigatePath) {

			// The start position is rounded before pathfinding.
			List<Vector3> path = CommonSceneController.shared.mapInformation.GetPath(playerController.transform.position.Round(), target, pathRandomness);
			ShowPath(path);

			for (int pathIndex = 0; pathIndex < path.Count; pathIndex++) {
				Vector3 pathNode = path[pathIndex];

				bool reachedNode = false;
				while (!reachedNode) {
					reachedNode = true;

					inputStates.directionY = 0;

					if (Mathf.Abs(pathNode.y - playerController.transform.position.y) > 0.1F) {
						inputStates.directionY = pathNode.y < playerController.transform.position.y ? -1 : 1;
						reachedNode = false;
					}

					inputStates.directionX = 0;

					if (Mathf.Abs(pathNode.x - playerController.transform.position.x) > 0.1F) {
						inputStates.directionX = pathNode.x < playerController.transform.position.x ? -1 : 1;
						reachedNode = false;
					}

					yield return new WaitForEndOfFrame();
				}
			}
		}

		// On arrival, a seeking bot may fire. A running-away bot re-enters RunningAway and gets a
		// new random destination, so it keeps fleeing until something else changes state.
		if (fireOnSight && randomChanceValue < _fireAtTargetChance) {
			SetState(BotState.FiringAtTarget);
		} else if (state == BotState.RunningAway) {
				SetState(BotState.RunningAway);
		} else {
			SetState(BotState.Idle);
		}
	}

	IEnumerator FireAtTarget () {
		// The hesitation is drawn afresh for each shot, between the skill's minimum and maximum
		// times.
		yield return new WaitForSeconds(Random.Range(_minHesitationTime, _maxHesitationTime));

		// The bot aims only once it is no longer stunned or soft-stunned.
		while (playerController.isStunned || playerController.isSoftStunned) {
			yield return null;
		}

		// Aims from the bot's position at this moment toward target, so a target changed during
		// the wait is the one used.
		Vector3 direction = target - playerController.transform.position;
		yield return ChangeDirection(direction.ToVector2());
		inputStates.fire = true;
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		ResetAllInputs();
		// Forced so the bot always returns to Idle after the shot.
		SetState(BotState.Idle, true);
	}

	void ShowPath(List<Vector3> path) {
		if (!isDebugging) { return; }

		for (int i = 0; i < path.Count; i++) {
			GameObject pMarker = Instantiate(pathMarker, path[i], Quaternion.identity);
			// pathMarker needs an ErrorMarker component; markers take the player's colour.
			pMarker.GetComponent<ErrorMarker>().Networkcolor = DataManager.ColorForPlayerIndex(playerController.playerIndex);
		}
	}
}

/*
 * Drives a hero-profile menu. A host reset resets the game state and adds four local manual
 * players, and the first player spawn binds that player's controller and shows the current
 * character. Left/Right input cycles the character and restarts UpdateHeroCoroutine, which
 * refreshes the map and the labels, reinitializes the player and schedules RunDemo. RunDemo plays
 * the character's demoCommands text line by line, driving the player's inputStates through small
 * coroutines, then waits and loops. Every demo step and hero update dereferences playerController,
 * which is only set by PlayerSpawnedEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QUAMEBEX;
using System.Globalization;

public class HeroProfilesController : MenuController {

	[Header("Character")]

	public CharacterInfo character;
	
	public Vector3 spawnPosition;
	/// <summary>
	/// Read once in Awake into demoRepeatDelayWait, so changing it later does not change the pause
	/// between demo loops.
	/// </summary>
	public float demoRepeatDelay = 1.5f;
	public GameObject[] cleanupObjects;
	public AudioEvent changeAudio;
	/// <summary>
	/// Copied to playerController.visibleMasterOverride on every hero update.
	/// </summary>
	public bool showHiddenPlayers;
	
	[Header("Components")]
	public SpriteRenderer pose;
	public HeroPose heroPose;
	public Text nameLabel;
	public Text bioLabel;
	public Text abilityLabel;
	public Text abilityDescription;
	public GameObject mapContainer;
	public CameraControls cameraControls;
	public Projectile projectile;

	/// <summary>
	/// Index into DataManager.shared.Characters(); Update wraps it so it stays between 0 and Count
	/// - 1.
	/// </summary>
	private int characterIndex;
	/// <summary>
	/// Passed to SlideAndFlash.Animate: Left sets 1 and Right sets -1.
	/// </summary>
	private int direction = 1;
	/// <summary>
	/// True until the first PlayerSpawnedEvent; later spawn events are ignored.
	/// </summary>
	private bool initialSpawn = true;

	private PlayerController playerController;
	private string[] demoCommands;
	private WaitForSeconds demoRepeatDelayWait;
	/// <summary>
	/// Splitting on both CR and LF with RemoveEmptyEntries means "\r\n" line endings produce no
	/// empty commands.
	/// </summary>
	private char[] lineDelimiters = { '\r','\n' };
	private Color externalShotColor = Color.white;
	/// <summary>
	/// Set by ExternalShot and cleared by ProjectileCreatedEvent, so it colors one projectile only.
	/// </summary>
	private bool colorNextShot;

	// Awake
	public override void Awake() {
		base.Awake();
		
		// Setup event listeners
		EventManager.shared.StartListening(this, Notifications.PlayerSpawnedEvent, PlayerSpawnedEvent);
		// This reset is what leads to Initialize, and from there to the player spawns that bind
		// playerController.
		EventManager.shared.StartListening(this, Notifications.NetHostResetEvent, NetHostResetEvent);
		EventManager.shared.StartListening(this, Notifications.GhostPlayerCreatedEvent, GhostPlayerCreatedEvent);
		EventManager.shared.StartListening(this, Notifications.ProjectileCreatedEvent, ProjectileCreatedEvent);

		// Properties
		demoRepeatDelayWait = new WaitForSeconds(demoRepeatDelay);
		
		// Configure the camera
		cameraControls.ShowCullingLayer("Hidden");
		
		// Setup containers
		CommonSceneController.shared.SetupContainers();
		
		// Make sure the pose starts hidden
		heroPose.gameObject.SetActive(false);
	}
	
	// Start
	void Start() {
		// Attempt to host a session
		NetManager.shared.ResetHost();
	}
	
	// GhostPlayerCreatedEvent
	void GhostPlayerCreatedEvent(Hashtable data) {
		// The camera might track ghost players as the 'current player',
		// so if one is created then make sure it can be drawn by the camera
		GhostPlayer ghostPlayer = (GhostPlayer)data["ghostPlayer"];
		ghostPlayer.visibleWithOwner = true;
	}
	
	// ProjectileCreatedEvent
	void ProjectileCreatedEvent(Hashtable data) {
		Projectile projectile = (Projectile)data["projectile"];
		// The handler does not check which projectile was created, so the first projectile created
		// after the flag is set takes the external color, and the flag is then cleared.
		if (colorNextShot) {
			projectile.SetColor(externalShotColor);
			colorNextShot = false;
		}
	}
	
	// NetHostResetEvent
	void NetHostResetEvent(Hashtable data) {
		NetManager.shared.Ready();
		heroPose.gameObject.SetActive(true);
		// The network is marked ready and the pose is shown before the players are added.
		Initialize();
	}
	
	// OnDisable
	void OnDisable () {
		StopEverything();
	}
	
	// StopEverything
	void StopEverything() {
		// Stop any timers or coroutines
		CancelInvoke("RunDemo");
		// UpdateHeroCoroutine calls this after its only yield and then schedules RunDemo. The
		// CancelInvoke therefore drops a RunDemo still pending from the previous hero before a new
		// one is queued.
		StopAllCoroutines();
	}

	// Initialize
	void Initialize()  {
		DebugManager.LOG_DEMO("Initializing players and input...");
		
		// Reset the game state
		GameState.shared.Reset();

		// Add local players
		for (int i = 0; i < 4; i++)  {
			// Adds PlayerIndex 0 to 3, all Manual and all on the local connection.
			// UpdateHeroCoroutine later looks up PlayerForIndex(character.defaultColorIndex),
			// which relies on that index having been added here.
			GameState.shared.AddPlayer((PlayerIndex)i, SIGPlayerType.Manual, NetManager.shared.GUIDForLocalConnection());
		}
	}

	// PlayerSpawnedEvent
	public void PlayerSpawnedEvent(Hashtable data) {
		// We're only concerned with the initial spawning
		if (!initialSpawn) {
			return;
		}
		// Cleared before anything else, so every later spawn returns early above and
		// playerController stays bound to the first one.
		initialSpawn = false;
		
		// Store the player controller
		PlayerController playerController = (PlayerController)data["playerController"];
		this.playerController = playerController;
		
		// Update the player indicator layer
		playerController.hiddenIndicator.gameObject.layer = LayerMask.NameToLayer("Players");
		// Moves the hidden indicator onto the Players layer and centers it on the player.
		playerController.hiddenIndicator.transform.localPosition = Vector3.zero;
		
		// Update the hero to show the first hero in the collection
		UpdateHero();
	}
	
	// UpdateHero
	void UpdateHero() {
		// The coroutine is stopped by name before it is started by name. A quick series of
		// Left/Right presses therefore restarts the update instead of running two updates at once.
		StopCoroutine("UpdateHeroCoroutine");
		StartCoroutine("UpdateHeroCoroutine");
	}
	
	// ResetMap
	void ResetMap() {
		// mapContainer must carry a MapInformation component, or the mapInfo lookup fails.
		EventManager.shared.TriggerEvent(Notifications.MapResetEvent, new Hashtable {
			{ "mapContainer", mapContainer },
			{ "mapInfo", mapContainer.GetComponent<MapInformation>().mapInfo }
		});
	}
	
	// UpdateHeroCoroutine
	IEnumerator UpdateHeroCoroutine() {
		DebugManager.LOG_DEMO("updating hero");
		
		// Update the map
		ResetMap();
		// Waits one frame after the map reset before the character and the player are updated.
		yield return null;
		
		// Update character info
		character = DataManager.shared.Characters()[characterIndex];

		// Apply the default color to the UI elements
		Color characterColor = DataManager.ColorForPlayerIndex(character.defaultColorIndex);
		
		// Play change sound
		AudioManager.Play(changeAudio);
		
		// Update the image
		heroPose.SetCharacter(character, PlayerIndex.None, true);
		// The slide direction follows the last input: 1 after Left, -1 after Right.
		pose.gameObject.GetComponent<SlideAndFlash>().Animate(direction);
		pose.gameObject.GetComponentInParent<Rumble>().StartRumble(1);

		// Update names
		nameLabel.gameObject.GetComponent<TypedText>().Type(character.Title().ToUpper());
		nameLabel.color = characterColor;
		// The shadow takes the character color but keeps its own existing alpha.
		nameLabel.gameObject.GetComponent<Shadow>().effectColor = characterColor.SetAlpha(nameLabel.gameObject.GetComponent<Shadow>().effectColor.a);

		bioLabel.gameObject.GetComponent<TypedText>().Type(Tools.FormatText(character.Description()), character.voiceSound);
		
		// Update ability information
		abilityLabel.color = characterColor;
		abilityLabel.gameObject.GetComponent<TypedText>().Type(character.ability.Title().ToUpper(), character.voiceSound);
		// The description is prefixed with the upper-cased difficulty label and a colon.
		abilityDescription.gameObject.GetComponent<TypedText>().Type(character.DifficultyLabel().ToUpper() + ": " + character.ability.Description(), character.voiceSound);

		// Store the character info
		GameState.shared.PlayerForIndex(character.defaultColorIndex).characterInfo = character;

		// Update the player character
		playerController.InitializeValues(character.defaultColorIndex, spawnPosition);
		
		// Stop timers and coroutines
		StopEverything();
		
		// Clear controller buffers
		playerController.inputs.ClearBuffers();
		// After the buffers are cleared, inputStates is set from inputs.currentInputStates; the
		// demo coroutines then write their directions and buttons into inputStates.
		playerController.inputStates = playerController.inputs.currentInputStates;
		
		// Unfreeze the player
		playerController.Freeze(false);
		playerController.visibleMasterOverride = showHiddenPlayers;
		
		// Always allow spam
		playerController.ability.spamTime = -1;
		// Both values are set to -1 for the demo, as the comment above says.
		playerController.ability.spamAllowed = -1;
		
		// Update the cooldown indicator
		CooldownIndicator cooldownIndicator = playerController.GetComponentInChildren<CooldownIndicator>();
		// Not every player has a CooldownIndicator child, so the owner is only set when one is
		// found.
		if (cooldownIndicator != null) {
			cooldownIndicator.SetOwner(playerController);
		}
		
		// Play the demo
		Invoke("RunDemo", 1.5f);
	}
	
	// step
	IEnumerator PlayerStep(float directionX, float directionY, int steps = 0) {
		DebugManager.LOG_DEMO("step({0}, {1}, {2})", directionX, directionY, steps);
		
		playerController.inputStates.directionX = directionX;
		playerController.inputStates.directionY = directionY;
		
		// The target is the rounded position plus direction times steps. From (2,3), step(1,0,3)
		// targets (5,3), and the loop waits until the rounded position is within 0.25 of it. With
		// steps 0 the target is the current cell and the loop ends at once. The direction is left
		// set afterwards.
		Vector3 target = (playerController.transform.position.Round() + (new Vector3(directionX, directionY, 0) * steps));
		while(Vector3.Distance(target, playerController.transform.position.Round()) > 0.25f) {
			yield return null;
		}
		
		yield return null;
	}
	
	// stepTimed
	IEnumerator PlayerStepTimed(float directionX, float directionY, float timeLimit = 1) {
		DebugManager.LOG_DEMO("stepTimed({0}, {1}, {2})", directionX, directionY, timeLimit);
		
		playerController.inputStates.directionX = directionX;
		playerController.inputStates.directionY = directionY;

		// Holds the direction for timeLimit seconds, then zeroes it.
		yield return new WaitForSeconds(timeLimit);
		
		playerController.inputStates.directionX = 0;
		playerController.inputStates.directionY = 0;
		
		yield return null;
	}
	
	// stop
	IEnumerator PlayerStop(float time = 0) {
		DebugManager.LOG_DEMO("stop({0})", time);

		playerController.inputStates.directionX = 0;
		playerController.inputStates.directionY = 0;
		
		// With the default time 0 this still yields once for WaitForSeconds and once more for
		// null.
		yield return new WaitForSeconds(time);
		
		yield return null;
	}
	
	// fire
	IEnumerator PlayerFire(float directionX, float directionY) {
		DebugManager.LOG_DEMO("fire({0}, {1})", directionX, directionY);
		
		playerController.inputStates.directionX = directionX;
		playerController.inputStates.directionY = directionY;
		// Fire is set for a frame, and it stays true through PlayerStop's yields while the
		// direction is zeroed, then it is released.
		playerController.inputStates.fire = true;
		
		yield return null;
		
		yield return StartCoroutine(PlayerStop());
		
		playerController.inputStates.fire = false;
		
		yield return null;
	}
	
	// ability
	IEnumerator PlayerAbility(float directionX, float directionY) {
		DebugManager.LOG_DEMO("ability({0}, {1})", directionX, directionY);

		playerController.inputStates.directionX = directionX;
		playerController.inputStates.directionY = directionY;
		playerController.inputStates.ability = true;
		
		yield return null;
		
		yield return StartCoroutine(PlayerStop());
		
		playerController.inputStates.ability = false;
		
		yield return null;
	}
	
	// abilityHold
	IEnumerator PlayerAbilityHold(bool isHeld) {
		DebugManager.LOG_DEMO("abilityHold({0})", isHeld);

		playerController.inputStates.ability = isHeld;
		// ToggleOff is called for both hold on and hold off.
		playerController.ability.ToggleOff();
		
		yield return null;
	}
	
	// externalShot
	IEnumerator ExternalShot(float xPosition, float yPosition, float xDirection, float yDirection, PlayerIndex colorIndex) {
		DebugManager.LOG_DEMO("externalShot({0}, {1}, {2}, {3})", xPosition, yPosition, xDirection, yDirection);

		Vector3 location = new Vector3(xPosition, yPosition, 0);
		Vector2 direction = new Vector2(xDirection, yDirection);
		externalShotColor = DataManager.ColorForPlayerIndex(colorIndex);
		// The color and the flag are set before CreateProjectile, so a ProjectileCreatedEvent
		// raised for this shot finds them ready.
		colorNextShot = true;

		playerController.weapon.CreateProjectile(location, direction);
		
		yield return null;
	}
	
	// RunDemo
	void RunDemo() {
		DebugManager.LOG_DEMO("running demo");
		
		// Make sure input is enabled
		playerController.inputs.EnableInput();
		
		// Reset the map
		ResetMap();
		
		// Play the demo
		StopCoroutine("DemoCoroutine");
		// The coroutine is restarted by name, so each RunDemo begins the command list from the top
		// on a freshly reset map.
		StartCoroutine("DemoCoroutine");
	}
	
	// DemoCoroutine
	IEnumerator DemoCoroutine() {
		// The text is re-split from the current character on every run.
		demoCommands = character.demoCommands.Split(lineDelimiters, System.StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < demoCommands.Length; i++) {
			string demoCommand = demoCommands[i];
			// Each line is space-separated: the first token names the command and the rest are its
			// arguments. Names with no case fall through the switch and are skipped. Floats are
			// parsed with the invariant culture, so "0.5" uses a dot. A line with fewer tokens
			// than its case reads throws and ends the coroutine.
			string[] command = demoCommand.Split(' ');
			
			switch(command[0]) {
				case "stop":
				case "wait":
					// "wait" is the same as "stop": "wait 0.5" pauses 0.5 seconds, and a bare
					// "stop" pauses 0.
					float stopTime = (command.Length == 1 ? 0 : float.Parse(command[1], CultureInfo.InvariantCulture));
					yield return StartCoroutine(PlayerStop(stopTime));
					break;
				case "externalShot":
					// Format: externalShot x y dirX dirY colorIndex, where the last token is an
					// integer PlayerIndex.
					yield return StartCoroutine(ExternalShot(float.Parse(command[1], CultureInfo.InvariantCulture), float.Parse(command[2], CultureInfo.InvariantCulture), float.Parse(command[3], CultureInfo.InvariantCulture), float.Parse(command[4], CultureInfo.InvariantCulture), (PlayerIndex)int.Parse(command[5])));
					break;
				case "step":
					// Format: step dirX dirY count; the four named step commands fix the direction
					// and take only the count.
					yield return StartCoroutine(PlayerStep(float.Parse(command[1], CultureInfo.InvariantCulture), float.Parse(command[2], CultureInfo.InvariantCulture), int.Parse(command[3])));
					break;
				case "stepUp":
					yield return StartCoroutine(PlayerStep(0, 1, int.Parse(command[1])));
					break;
				case "stepRight":
					yield return StartCoroutine(PlayerStep(1, 0, int.Parse(command[1])));
					break;
				case "stepDown":
					yield return StartCoroutine(PlayerStep(0, -1, int.Parse(command[1])));
					break;
				case "stepLeft":
					yield return StartCoroutine(PlayerStep(-1, 0, int.Parse(command[1])));
					break;
				case "stepTimed":
					yield return StartCoroutine(PlayerStepTimed(float.Parse(command[1], CultureInfo.InvariantCulture), float.Parse(command[2], CultureInfo.InvariantCulture), float.Parse(command[3], CultureInfo.InvariantCulture)));
					break;
				case "fire":
					yield return StartCoroutine(PlayerFire(float.Parse(command[1], CultureInfo.InvariantCulture), float.Parse(command[2], CultureInfo.InvariantCulture)));
					break;
				case "fireUp":
					yield return StartCoroutine(PlayerFire(0, 1));
					break;
				case "fireRight":
					yield return StartCoroutine(PlayerFire(1, 0));
					break;
				case "fireDown":
					yield return StartCoroutine(PlayerFire(0, -1));
					break;
				case "fireLeft":
					yield return StartCoroutine(PlayerFire(-1, 0));
					break;
				case "ability":
					yield return StartCoroutine(PlayerAbility(float.Parse(command[1], CultureInfo.InvariantCulture), float.Parse(command[2], CultureInfo.InvariantCulture)));
					break;
				case "abilityUp":
					yield return StartCoroutine(PlayerAbility(0, 1));
					break;
				case "abilityRight":
					yield return StartCoroutine(PlayerAbility(1, 0));
					break;
				case "abilityDown":
					yield return StartCoroutine(PlayerAbility(0, -1));
					break;
				case "abilityLeft":
					yield return StartCoroutine(PlayerAbility(-1, 0));
					break;
				case "abilityHoldOn":
					yield return StartCoroutine(PlayerAbilityHold(true));
					break;
				case "abilityHoldOff":
					yield return StartCoroutine(PlayerAbilityHold(false));
					break;
			}
		}
		yield return demoRepeatDelayWait;
		// After the pause, RunDemo resets the map and restarts this coroutine, so the demo loops
		// until StopEverything cancels it.
		RunDemo();
	}
	
	// Update
	void Update() {
		if (ControllerManager.shared.WasPressedByAnyone("Cancel")) {
			Back();
		}
		
		if (ControllerManager.shared.WasPressedByAnyone("Left")) {
			characterIndex--;
			direction = 1;
			// The index wraps at the low end: with 5 characters, index 0 goes to -1 and becomes 4.
			if(characterIndex < 0) characterIndex = DataManager.shared.Characters().Count - 1;
			UpdateHero();
		}
		
		if (ControllerManager.shared.WasPressedByAnyone("Right")) {
			characterIndex++;
			direction = -1;
			// The index wraps at the high end: with 5 characters, index 4 goes to 5 and becomes 0.
			if(characterIndex > (DataManager.shared.Characters().Count - 1)) characterIndex = 0;
			UpdateHero();
		}
	}
	
	// Back
	public void Back() {
		StopEverything();
		// Stops the demo and its timers before moving to TitleScene.
		SetNextScene("TitleScene");
	}
}

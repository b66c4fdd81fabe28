/*
 * Wraps Rewired so the game can treat up to four local players, their keyboard layouts and
 * joysticks as seats that can be claimed and reported in the UI. Awake sets the shared singleton
 * and then resets every player's maps, and the order matters because that reset reads the
 * singleton back through the layout loader. Each frame, Update tracks the last active keyboard or
 * joystick and broadcasts changes. During joining, a separate assigner player holds every free
 * joystick and keyboard layout, and AssignerJoined hands the pressing device to a seat. The
 * per-player lastControllers table feeds the naming, icon and keyboard checks, and keyboard
 * layouts are kept as per-seat XML files that are loaded into every player.
 */
using UnityEngine;

// Controls input events via the Rewired plugin.
// Various conversion methods are included for grabbing standard descriptions.

using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using QUAMEBEX;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene component that should exist once; a second copy destroys its own GameObject in Awake, and
/// other code reaches the live one through shared.
/// </summary>
public class ControllerManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake. The static save and load helpers dereference it, so they must not
	/// run before that Awake.
	/// </summary>
	public static ControllerManager shared;
	/// <summary>
	/// Only ever holds a keyboard or a joystick. Input from any other controller type leaves the
	/// previous value in place.
	/// </summary>
	public Controller lastActiveController {get; private set;}
	/// <summary>
	/// Raw result of Rewired's last-active query for the current frame, before the
	/// keyboard/joystick filter is applied.
	/// </summary>
	public Controller tempLastActiveController;
	/// <summary>
	/// Value seen last frame, compared in Update so the change event fires once per switch.
	/// </summary>
	private Controller previousLastActiveController;
	/// <summary>
	/// Cleared at the start of each Update and set by a successful AssignerJoined. Later
	/// AssignerJoined calls return false until the next Update clears it, so one press fills one
	/// seat.
	/// </summary>
	private bool assignerUsedUpThisFrame;

  /// <summary>
  /// Maps a Rewired player id to the controller that player last joined with. Awake seeds every
  /// seat with the keyboard, and the table is updated by AssignerJoined and LastActivePlayer.
  /// </summary>
  private Dictionary<int, Controller> lastControllers;

  public string[] connectedDevices;

  /// <summary>
  /// SetMappingType accepts 0 to mappingTypesCount-1. With the default of 10, that covers "Layout0"
  /// through "Layout9".
  /// </summary>
  public int mappingTypesCount = 10;
  /// <summary>
  /// Placeholder returned by the key-name lookups when no binding is found.
  /// </summary>
  private string nullString = "---";

	public Player assignerPlayer {get; private set;}
	/// <summary>
	/// Checked in this order in AssignerJoined, and a later match overwrites an earlier one. If
	/// Submit and Fire go down in the same frame, Fire is the action used.
	/// </summary>
	private string[] joinActionNames = new string[] {"Submit", "Start", "Fire"};

  /// <summary>
  /// Repeat timing per key of the form action + "_" + position in the playing-player list, for
  /// example "Up_0". The stored time is shifted so that the next firing happens once autoSpeed has
  /// passed since it.
  /// </summary>
  private Dictionary<string, float> lastHoldTimes = new Dictionary<string, float>();
  /// <summary>
  /// True while the next firing for that key is the first one of a hold; after it fires, the longer
  /// autoDelay wait is applied.
  /// </summary>
  private Dictionary<string, bool> firstHolds = new Dictionary<string, bool>();
  /// <summary>
  /// Minimum gap, in seconds, between repeated firings while a button stays held.
  /// </summary>
  public float autoSpeed = 0.1f;
  /// <summary>
  /// Extra wait after the first firing of a hold before repeating starts.
  /// </summary>
  public float autoDelay = 0.5f;

  // Sprite sets
  public Sprite[] controllerInputIcons; // All input icons for buttons
  /// <summary>
  /// Indexed by ControllerSpriteForPlayer: 0 is the default or joystick, 1 is keyboard, 2 is remote
  /// and 3 is bot.
  /// </summary>
  public Sprite[] controllerIcons; // Type of controller in use

	/// <summary>
	/// Assigns shared and assignerPlayer before Reset, because Reset ends in
	/// LoadAllKeyboardLayouts, which calls shared.PlayerForIndex and shared.assignerPlayer.
	/// </summary>
	void Awake () {
		if (shared == null)
		{
			shared = this;
			assignerPlayer = ReInput.players.GetPlayer("Assigner");
			Reset();
			RegisterConnectionEvents();
      lastControllers = new Dictionary<int, Controller>();
      // Every seat starts out treated as a keyboard user, so names and icons have a value before
      // anyone joins.
      for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++) {
        lastControllers[(int)playerIndex] = ReInput.controllers.Keyboard;
      }
      lastActiveController = previousLastActiveController = ReInput.controllers.Keyboard;
      SceneManager.sceneLoaded += SceneLoaded;
		}
		else if (shared != this)
		{
			// Only the first instance survives. A duplicate removes its whole GameObject and skips
			// all setup.
			Destroy(this.gameObject);
      return;
		}
	}

  /// <summary>
  /// Ids 0 to 3 are treated as game seats. Every other player, including the assigner, is kept out
  /// of play and out of automatic joystick assignment.
  /// </summary>
  private bool IsRegularPlayer(Player rewiredPlayer) {
    return (rewiredPlayer.id >= 0 && rewiredPlayer.id < 4);
  }

	// Configure all the controller combinations here
	public void Reset ()
	{
		// For each player, reloads default maps and strips joysticks. Only regular seats keep
		// auto-assignment and get their own "Player N" keyboard layout enabled.
		foreach (Player rewiredPlayer in ReInput.players.AllPlayers)
		{
			rewiredPlayer.controllers.maps.LoadDefaultMaps (ControllerType.Keyboard);
			rewiredPlayer.controllers.maps.LoadDefaultMaps (ControllerType.Joystick);
			rewiredPlayer.isPlaying = IsRegularPlayer(rewiredPlayer);
			rewiredPlayer.controllers.excludeFromControllerAutoAssignment = !IsRegularPlayer(rewiredPlayer);

			// Remove all joysticks from assignment (re-implemented in ActivateAssigner)
			rewiredPlayer.controllers.ClearControllersOfType (ControllerType.Joystick);

			// Disable controls by default
			rewiredPlayer.controllers.maps.SetAllMapsEnabled (false, ControllerType.Keyboard);

			// Enable the keyboard maps we need per-player
      if (IsRegularPlayer(rewiredPlayer)) {
        // For example, player id 0 enables the "Default" category map with layout "Player 1"; all
        // other keyboard maps stay off.
        rewiredPlayer.controllers.maps.SetMapsEnabled (true, ControllerType.Keyboard, "Default", KeyMapNameForPlayer(rewiredPlayer));
      }
		}

    // The system player keeps every map enabled.
    ReInput.players.GetSystemPlayer ().controllers.maps.SetAllMapsEnabled (true);

		// Special controls for the assigner
    LoadAllKeyboardLayouts();

		// Runs after every joystick was cleared, so connected joysticks are dealt out again only
		// to players not excluded, which are the regular seats.
		ReInput.controllers.AutoAssignJoysticks ();
	}

	/// <summary>
	/// After any scene load, the assigner stops reading input and receives no auto-assigned
	/// joysticks, which ends a joining phase left open by the previous scene.
	/// </summary>
	private void SceneLoaded (Scene scene, LoadSceneMode mode)
	{
		assignerPlayer.isPlaying = false;
		assignerPlayer.controllers.excludeFromControllerAutoAssignment = true;
	}

	void Update ()
	{
		// Cleared before the readiness check, so the flag resets even on frames when Rewired is
		// not ready.
		assignerUsedUpThisFrame = false;

		if (!ReInput.isReady || ReInput.controllers == null)
		{
			return;
		}

    // Last active controller
    tempLastActiveController = ReInput.controllers.GetLastActiveController();
    // For example, a mouse move makes tempLastActiveController the mouse but keeps the earlier
    // keyboard or joystick here.
    lastActiveController = (tempLastActiveController.type == ControllerType.Keyboard || tempLastActiveController.type == ControllerType.Joystick) ? tempLastActiveController : lastActiveController;
    if (lastActiveController != previousLastActiveController) {
      // Listeners receive both the old and new controller in a Hashtable, keyed "oldController"
      // and "newController".
      EventManager.shared.TriggerEvent(
        Notifications.LastControllerChangedEvent,
        new Hashtable {
          {"oldController", previousLastActiveController},
          {"newController", lastActiveController}
        }
      );
      previousLastActiveController = lastActiveController;
    }
	}

  private void RegisterConnectionEvents () {
    // Stopping by name first means a second call restarts the wait instead of running two
    // coroutines.
    this.StopCoroutine("RegisterConnectionEventsCoroutine");
    this.StartCoroutine("RegisterConnectionEventsCoroutine");
  }

  /// <summary>
  /// Removes the handlers before adding them, so repeated calls never subscribe twice. It waits
  /// until Rewired is ready plus two more frame ends, and connect or disconnect events raised
  /// before that get no notice.
  /// </summary>
  private IEnumerator RegisterConnectionEventsCoroutine () {
    ReInput.ControllerConnectedEvent -= OnControllerConnected;
    ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;

    while (!ReInput.isReady) {
      yield return new WaitForEndOfFrame();
    }

    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    ReInput.ControllerConnectedEvent += OnControllerConnected;
    ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
  }

  private void OnControllerConnected (ControllerStatusChangedEventArgs args) {
    // Shows a localized title with the device name from the event as the notice text.
    UIManager.Notice(LocaleManager.Value("notifications", "controllerConnectedTitle"), args.name, UIIconType.Joystick);
  }

  private void OnControllerDisconnected (ControllerStatusChangedEventArgs args) {
    UIManager.Notice(LocaleManager.Value("notifications", "controllerDisconnectedTitle"), args.name, UIIconType.JoystickError);
  }

	// Get a player from a given index (null before rewired is ready)
	public Player PlayerForIndex (PlayerIndex playerIndex)
	{
		// SetMappingType, FreeUpPlayer, AssignerJoined and KeyMapForPlayer use the result without
		// a null check, so they require Rewired to be ready.
		if (!ReInput.isReady || ReInput.players == null) return null;

		return ReInput.players.GetPlayer ((int)playerIndex);
	}

	// Invert the above method
	public PlayerIndex IndexForPlayer (Player player)
	{
		// Relies on Rewired player ids matching PlayerIndex values, the same mapping
		// PlayerForIndex uses in reverse.
		return (PlayerIndex)player.id;
	}

	public void SetMappingType (PlayerIndex playerIndex, int mappingType, int controllerID = -1) {
		// Out-of-range values do nothing. For example, with the default count of 10, mappingType
		// 10 is rejected and 9 loads "Layout9".
		if (mappingType < 0 || mappingType > (mappingTypesCount - 1)) return;

    Player rewiredPlayer = PlayerForIndex(playerIndex);

    Controller controller = null;
    // An explicit id is used only if this player owns that joystick. Otherwise the player's last
    // active joystick is used, and the method does nothing if there is none.
    if (controllerID != -1) {
      controller = rewiredPlayer.controllers.GetController<Joystick>(controllerID);
    }

		if (controller == null) {
      controller = rewiredPlayer.controllers.GetLastActiveController(ControllerType.Joystick);
		}

    if (controller == null) return;

		// Resets the player's joystick maps to defaults, then loads the chosen layout for this one
		// joystick and switches it on.
		rewiredPlayer.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
		rewiredPlayer.controllers.maps.LoadMap(ControllerType.Joystick, controller.id, "Default", "Layout" + mappingType);
		rewiredPlayer.controllers.maps.GetMap(ControllerType.Joystick, controller.id, "Default", "Layout" + mappingType).enabled = true;
	}

	// Was an action held by any player?
  // If allowRepeat is true, we allow "repeating" standard HTML-like input
  // (e.g. holding down an arrow key for an extended period)
	public bool IsHeldByAnyone (string actionType, bool allowRepeat = false) {
    // Returns true if any playing player holds the action this frame. With allowRepeat, it instead
    // pulses like a held key on a keyboard.
    if (!ReInput.isReady) return false;

    bool retv = false;
    string playerActionType;

    IList<Player> players = ReInput.players.GetPlayers(true);
    for (int i = 0; i < players.Count; i++) {
      Player rewiredPlayer = players[i];
      // The key uses the loop position i, not the player id.
      playerActionType = actionType + "_" + i;

      // Worked repeat with autoDelay 0.5 and autoSpeed 0.1. On the press frame t, the stored time
      // is t-0.5, and since 0.5 > 0.1 the method returns true and stores t+0.5. The next true
      // needs now-(t+0.5) > 0.1, so it comes about 0.6s later. After that, each further true comes
      // more than 0.1s after the previous one.
      if (rewiredPlayer.GetButton(actionType)) {
        if (allowRepeat) {
          if (!firstHolds.ContainsKey(playerActionType)) {
            firstHolds[playerActionType] = true;
            lastHoldTimes[playerActionType] = Time.time - autoDelay;
          }
          // The state changes on every call. A second call in the same frame therefore returns
          // false for a fresh press, so each action should be checked once per frame.
          if (Time.time - lastHoldTimes[playerActionType] > autoSpeed) {
            if (firstHolds[playerActionType]) {
              firstHolds[playerActionType] = false;
              lastHoldTimes[playerActionType] = Time.time + autoDelay;
            }
            else {
              lastHoldTimes[playerActionType] = Time.time;
            }
            retv = true;
          }
        }
        else {
          retv = true;
        }
      } else {
        // Releasing resets the key, so the next press fires at once and then waits autoDelay
        // again.
        firstHolds[playerActionType] = true;
        lastHoldTimes[playerActionType] = Time.time - autoDelay;
      }
    }

    return retv;
	}

	// Was an action pressed down by any player?
	public bool WasPressedByAnyone (string actionType) {
    // Returns at the first playing player whose button went down this frame.
    if (!ReInput.isReady) return false;

    IList<Player> players = ReInput.players.GetPlayers(true);
    for (int i = 0; i < players.Count; i++) {
      Player rewiredPlayer = players[i];

      if (rewiredPlayer.GetButtonDown(actionType)) {
        return true;
      }
    }

    return false;
	}

	// Was an action released by any player?
	public bool WasReleasedByAnyone (string actionType) {
    // Returns at the first playing player whose button was released this frame.
    if (!ReInput.isReady) return false;

    IList<Player> players = ReInput.players.GetPlayers(true);
    for (int i = 0; i < players.Count; i++) {
      Player rewiredPlayer = players[i];

      if (rewiredPlayer.GetButtonUp(actionType)) {
        return true;
      }
    }

    return false;
	}

	// Does the player have no controller assingments?
	public bool HasNoControllerAssignments (Player rewiredPlayer)
	{
		// A player counts as assigned if any of their keyboard maps is enabled or they own at
		// least one joystick.
		if (rewiredPlayer.controllers.maps.GetMaps (ControllerType.Keyboard, 0).Where (m => m.enabled).Count () > 0)
		{
			return false;
		}
		if (rewiredPlayer.controllers.joystickCount > 0)
		{
			return false;
		}
		return true;
	}

	// Open up controllers - prepare for others to join
	public void ActivateAssigner ()
	{
    // Restarting by name keeps at most one activation coroutine running.
    this.StopCoroutine("ActivateAssignerCoroutine");
    this.StartCoroutine("ActivateAssignerCoroutine");
	}

  /// <summary>
  /// Waits for Rewired and turns the assigner on. It then frees every seat, moves every connected
  /// joystick to the assigner and enables its keyboard maps. After this, every device that presses
  /// a join action is read through the assigner, until AssignerJoined gives it to a seat.
  /// </summary>
  private IEnumerator ActivateAssignerCoroutine () {
    while (!ReInput.isReady) {
      yield return new WaitForEndOfFrame();
    }

    assignerPlayer.isPlaying = true;

    for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++) {
      FreeUpPlayer(playerIndex);
    }

    assignerPlayer.controllers.excludeFromControllerAutoAssignment = false;
		IList<Joystick> joysticks = ReInput.controllers.Joysticks;
		for (int i = 0; i < joysticks.Count; i++)
		{
			// The second argument removes the joystick from any other player, so each joystick
			// ends up with the assigner alone.
			assignerPlayer.controllers.AddController (joysticks[i], true);
		}
		assignerPlayer.controllers.maps.SetMapsEnabled (true, ControllerType.Keyboard, 0);

    // Sent once every device is back in the pool, so listeners see the emptied seats.
    EventManager.shared.TriggerEvent(Notifications.ControllersReassignedEvent, null);
  }

  /// <summary>
  /// Stops the assigner and restores the Reset exclusion rule. Devices already held by the assigner
  /// are not moved back here.
  /// </summary>
  public void DeactivateAssigner() {
		assignerPlayer.isPlaying = false;
		foreach (Player rewiredPlayer in ReInput.players.AllPlayers)
		{
      rewiredPlayer.controllers.excludeFromControllerAutoAssignment = !IsRegularPlayer(rewiredPlayer);
    }
  }

	// Prepare a player's device(s) to be used
	public void FreeUpPlayer (PlayerIndex playerIndex)
	{
		// Remove all devices from the player
		Player rewiredPlayer = PlayerForIndex (playerIndex);
		// Excluded first, so Rewired's auto-assignment does not hand the seat a joystick again
		// while joining is open.
		rewiredPlayer.controllers.excludeFromControllerAutoAssignment = true;

    IList<Joystick> joysticks = rewiredPlayer.controllers.Joysticks;
    for (int i = 0; i < joysticks.Count; i++) {
      // Passing true takes each joystick away from this seat as it goes to the assigner.
      assignerPlayer.controllers.AddController(joysticks[i], true);
    }

		// Switch on any keyboard mappings
		List<ControllerMap> maps = rewiredPlayer.controllers.maps.GetMaps (ControllerType.Keyboard, 0).ToList ();
		for (int i = 0; i < maps.Count; i++)
		{
			if (maps [i].enabled)
			{
				// The assigner's map with the same category and layout is switched on, so that
				// keyboard layout can press join again.
				assignerPlayer.controllers.maps.GetMap (ControllerType.Keyboard, 0, maps [i].categoryId, maps [i].layoutId).enabled = true;
			}
		}

		// After its layouts are copied across, the seat's own keyboard maps are turned off and it
		// has no input left.
		rewiredPlayer.controllers.maps.SetMapsEnabled (false, ControllerType.Keyboard, 0);

    EventManager.shared.TriggerEvent(Notifications.ControllersReassignedEvent, null);
	}

	// Get the device from the assigner and assign it to whoever has pressed a button
	public bool AssignerJoined (PlayerIndex playerIndex)
	{
		// This method will be called multiple times once fired, so use a global variable to prevent that
		if (assignerUsedUpThisFrame) return false;

		// Work out which action was taken
		string foundAction = "";
		// Only button-down presses on the assigner count, so a button that stays held does not
		// claim a second seat.
		for (int i = 0; i < joinActionNames.Length; i++)
		{
			if (assignerPlayer.GetButtonDown (joinActionNames [i]))
			{
				foundAction = joinActionNames [i];
			}
		}

		// Get out of here if no action
		if (string.IsNullOrEmpty (foundAction)) return false;

		// Find the device used to do this
		InputActionSourceData source = assignerPlayer.GetCurrentInputSources (foundAction).First ();

		// Get the player that is being assigned to
		Player rewiredPlayer = PlayerForIndex (playerIndex);

		// If the player has controllers assigned to them, return them to the assigner
    IList<Joystick> joysticks = rewiredPlayer.controllers.Joysticks;
    // Any joysticks the seat already had go back to the pool before it receives the new device.
    for (int i = 0; i < joysticks.Count; i++) {
      assignerPlayer.controllers.AddController(joysticks[i], true);
    }

		// A joystick moves to the seat. A keyboard press moves only the layout map that produced
		// it, turning it off on the assigner and on for the seat, so other keyboard layouts stay
		// available to join.
		switch (source.controller.type)
		{
		case ControllerType.Joystick:
			rewiredPlayer.controllers.AddController (source.controller, true);
			break;
		case ControllerType.Keyboard:
			assignerPlayer.controllers.maps.GetMap (ControllerType.Keyboard, 0, source.controllerMap.categoryId, source.controllerMap.layoutId).enabled = false;
			rewiredPlayer.controllers.maps.GetMap (ControllerType.Keyboard, 0, source.controllerMap.categoryId, source.controllerMap.layoutId).enabled = true;
			break;
		}

    // Recorded so that names, icons and IsKeyboard reflect the device the player joined with.
    lastControllers[rewiredPlayer.id] = source.controller;

		// Blocks later AssignerJoined calls until the next Update clears the flag.
		assignerUsedUpThisFrame = true;

		return true;
	}

  // Find the last controller that was used regardless of type (keyboard or joystick)
  private Controller LastControllerForPlayerIndex (PlayerIndex playerIndex) {
    return LastControllerForPlayer(PlayerForIndex(playerIndex));
  }

  private Controller LastControllerForPlayer (Player rewiredPlayer) {
    // If a seat has no entry, the global last active controller is used instead.
    if (!lastControllers.ContainsKey(rewiredPlayer.id)) return lastActiveController;
    return lastControllers[rewiredPlayer.id];
  }

  public string[] UnusedKeysForAction (string actionName) {
    List<string> temp = new List<string>();
    // The assigner's keyboard maps that are still enabled are the layouts nobody has claimed. Each
    // one gives one entry, or "---" where that layout does not bind the action.
    List<ControllerMap> unusedMaps = assignerPlayer.controllers.maps.GetMaps (ControllerType.Keyboard, 0).ToList ();
    for (int i = 0; i < unusedMaps.Count; i++)
    {
      if (unusedMaps [i].enabled)
      {
        temp.Add(shared.KeyNameForAction(actionName, unusedMaps[i]));
      }
    }
    return temp.ToArray();
  }

  // Get last player to use a controller
  public Player LastActivePlayer () {
    Player retv = null;
    // If the controller is still connected to a player, switch to it
    for (int i = 0; i < ReInput.players.AllPlayers.Count; i++) {
      if (ReInput.players.AllPlayers[i].controllers.ContainsController(lastActiveController)) {
        retv = ReInput.players.AllPlayers[i];
        lastControllers[retv.id] = lastActiveController;
        break;
      }
    }

    return retv;
  }

  public bool IsKeyboard (Player rewiredPlayer) {
    Controller controller = LastControllerForPlayer(rewiredPlayer);
    // A missing controller counts as keyboard.
    ControllerType type = (controller == null) ? ControllerType.Keyboard : controller.type;
    return type == ControllerType.Keyboard;
  }

  public string KeyNameForAction (string actionName, Player rewiredPlayer) {
    List<ControllerMap> controllerMapsEnabled = rewiredPlayer.controllers.maps.GetMaps(ControllerType.Keyboard, 0).Where(m => m.enabled).ToList();
    // Only the player's first enabled keyboard map is consulted. With none enabled, the lookup
    // gets null and returns "---".
    return KeyNameForAction(actionName, (controllerMapsEnabled.Count() == 0) ? null : controllerMapsEnabled.First());
  }

  // Description of a key for an action
  public string KeyNameForAction (string actionName, ControllerMap controllerMap) {
    // Returns "---" when there is no map or the map has no element for the action. Otherwise it
    // uses the first binding's element name.
    string retv = nullString;
    if (controllerMap == null) return retv;

    ActionElementMap[] elementMaps = controllerMap.ElementMapsWithAction(actionName).ToArray();
    if (elementMaps.Length == 0) return retv;

    ActionElementMap elementMap = elementMaps.First();
    if (elementMap == null) return retv;

    retv = elementMap.elementIdentifierName;

    // Shorten known obnoxious text
    switch (retv) {
    case "Left Alt":
      retv = "L.Alt";
      break;
    case "Right Alt":
      retv = "R.Alt";
      break;
    case "Up Arrow":
      retv = "↑";
      break;
    case "Right Arrow":
      retv = "→";
      break;
    case "Down Arrow":
      retv = "↓";
      break;
    case "Left Arrow":
      retv = "←";
      break;
    }

    return retv;
  }

  public string InputNameForAction (string actionName, Player rewiredPlayer) {
    // Reads from the maps of the player's last controller, or from keyboard id 0 when that
    // controller is null. It takes the first enabled map that binds the action and returns the raw
    // element name without shortening, for example "Up Arrow" rather than "↑". Returns "---" when
    // nothing matches.
    string retv = nullString;

    Controller controller = LastControllerForPlayer(rewiredPlayer);
    ControllerType type = (controller == null) ? ControllerType.Keyboard : controller.type;
    int controllerID = (controller == null) ? 0 : controller.id;

    List<ControllerMap> controlMaps = rewiredPlayer.controllers.maps.GetMaps(type, controllerID).ToList();
    for (int i = 0; i < controlMaps.Count; i++) {
      if (controlMaps[i].enabled && controlMaps[i].GetFirstElementMapWithAction(actionName) != null) {
        retv = controlMaps[i].GetFirstElementMapWithAction(actionName).elementIdentifierName;
        break;
      }
    }
    return retv;
  }

  public Sprite SpriteForStringType (string actionType) {
    // Unknown names fall back to index 0. The "Options" case reads index 21, so the array needs at
    // least 22 entries.
    Sprite retv = controllerInputIcons[0];

    switch (actionType) {
    case "A":
    case "Action1":
      retv = controllerInputIcons[1];
      break;
    case "B":
    case "Action2":
      retv = controllerInputIcons[2];
      break;
    case "X":
      retv = controllerInputIcons[3];
      break;
    case "Y":
      retv = controllerInputIcons[4];
      break;
    case "DPad Up":
    case "D-Pad Up":
    case "Left Stick Up":
    case "Up":
    case "Up Arrow":
      retv = controllerInputIcons[5];
      break;
    case "DPad Right":
    case "D-Pad Right":
    case "Left Stick Right":
    case "Right":
    case "Right Arrow":
      retv = controllerInputIcons[6];
      break;
    case "DPad Down":
    case "D-Pad Down":
    case "Left Stick Down":
    case "Down":
    case "Down Arrow":
      retv = controllerInputIcons[7];
      break;
    case "DPad Left":
    case "D-Pad Left":
    case "Left Stick Left":
    case "Left":
    case "Left Arrow":
      retv = controllerInputIcons[8];
      break;
    case "Cross":
      retv = controllerInputIcons[9];
      break;
    case "Circle":
      retv = controllerInputIcons[10];
      break;
    case "Square":
      retv = controllerInputIcons[11];
      break;
    case "Triangle":
      retv = controllerInputIcons[12];
      break;
    case "Command":
    case "Start":
      retv = controllerInputIcons[13];
      break;
    case "Select":
      retv = controllerInputIcons[14];
      break;
    case "Options":
      retv = controllerInputIcons[21];
      break;
    case "Left Bumper":
    case "Left Shoulder":
    case "Left Shoulder 1":
    case "L1":
      retv = controllerInputIcons[15];
      break;
    case "Right Bumper":
    case "Right Shoulder":
    case "Right Shoulder 1":
    case "R1":
      retv = controllerInputIcons[16];
      break;
    case "Left Trigger":
    case "Left Trigger +":
    case "Left Shoulder 2":
    case "L2":
    case "L2 +":
      retv = controllerInputIcons[17];
      break;
    case "Right Trigger":
    case "Right Trigger +":
    case "Right Shoulder 2":
    case "R2":
    case "R2 +":
      retv = controllerInputIcons[18];
      break;
    case "Left Stick":
      retv = controllerInputIcons[19];
      break;
    case "Right Stick":
      retv = controllerInputIcons[20];
      break;
    }

    return retv;
  }

  public string ControllerNameForPlayer (SIGPlayer player) {
    // Remote and bot players get localized labels. A local player gets the name of their last
    // controller, or an empty string when there is none.
    string retv = string.Empty;
    if (player.type == QUAMEBEX.SIGPlayerType.Remote) {
      retv = LocaleManager.Value("ui", "remotePlayer");
    }
    if (player.type == QUAMEBEX.SIGPlayerType.Bot) {
      retv = LocaleManager.Value("ui", "botPlayer");
    }
    if (player.type == QUAMEBEX.SIGPlayerType.Local) {
      Controller controller = LastControllerForPlayerIndex(player.playerIndex);
      if (controller != null) {
        retv = controller.name;
      }
    }
    return retv;
  }

  public Sprite ControllerSpriteForPlayer (SIGPlayer player, bool useGlobalLast = false) {
    // Remote and bot players return early. A local player gets the keyboard icon only when their
    // last controller is a keyboard; otherwise, or when Rewired is not ready, index 0 is used.
    Sprite retv = controllerIcons[0];

    if (player.type == QUAMEBEX.SIGPlayerType.Remote) return controllerIcons[2];
    if (player.type == QUAMEBEX.SIGPlayerType.Bot) return controllerIcons[3];

    Player rewiredPlayer = PlayerForIndex(player.playerIndex);
    if (rewiredPlayer == null) return retv;

    Controller controller = LastControllerForPlayerIndex(player.playerIndex);
    if (controller != null && controller.type == ControllerType.Keyboard) {
      retv = controllerIcons[1];
    }

    return retv;
  }

  public static void ControllerVibrateLight (Player rewiredPlayer = null) {
    // Light means intensity 0.75 for 0.1s, medium is 1.0 for 0.25s and strong is 1.0 for 0.5s.
    ControllerVibrate(rewiredPlayer, 0.75f, 0.1f);
  }
  public static void ControllerVibrateMedium (Player rewiredPlayer) {
    ControllerVibrate(rewiredPlayer, 1.0f, 0.25f);
  }
  public static void ControllerVibrateStrong (Player rewiredPlayer) {
    ControllerVibrate(rewiredPlayer, 1.0f, 0.5f);
  }

  // null rewiredPlayer is all players
  public static void ControllerVibrate (Player rewiredPlayer, float intensity, float duration) {
    // Check if vibration turned off
    if (!PreferencesManager.GetBool(PreferencesManager.vibration)) return;

    // Builds one target list, drives both motors of each joystick with the same intensity and
    // duration, and skips joysticks without vibration support or motors.
    Player[] rewiredPlayers = (rewiredPlayer == null) ? ReInput.players.AllPlayers.ToArray() : new Player[1] {rewiredPlayer};
    for (int i = 0; i < rewiredPlayers.Length; i++) {
  		rewiredPlayer = rewiredPlayers[i];
      IList<Joystick> joysticks = rewiredPlayer.controllers.Joysticks;
      for (int j = 0; j < joysticks.Count; j++) {
        if (!joysticks[j].supportsVibration) continue;
        if (joysticks[j].vibrationMotorCount > 0) {
          joysticks[j].SetVibration(intensity, intensity, duration, duration);
        }
      }
  	}
  }


	// Custom key mappings for each player
	public string KeyMapNameForPlayer (Player rewiredPlayer)
	{
		// For example, id 0 gives "Player 1". Reset enables this layout name and KeyMapForPlayer
		// fetches it.
		return "Player " + (rewiredPlayer.id + 1);
	}

	public ControllerMap KeyMapForPlayer (PlayerIndex playerIndex)
	{
		Player rewiredPlayer = PlayerForIndex (playerIndex);
		// Reads the seat's own keyboard map in the "Default" category.
		return rewiredPlayer.controllers.maps.GetMap (ControllerType.Keyboard, 0, "Default", KeyMapNameForPlayer(rewiredPlayer));
	}

	// Path where custom controls are stored
	public static string CustomDataPath(PlayerIndex playerIndex)
	{
		return CustomDataPath((int)playerIndex);
	}
	public static string CustomDataPath (int index)
	{
		// For example, index 2 gives the persistent data folder plus "keyboardLayout_9002_2.xml".
		return Tools.PersistentDataPath () + Path.DirectorySeparatorChar + "keyboardLayout_9002_" + index + ".xml";
	}

	public static void SaveAllKeyboardLayouts ()
	{
		for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++)
		{
			SaveKeyboardLayout (playerIndex);
		}
	}

	// Save keyboard layout
	public static void SaveKeyboardLayout (PlayerIndex playerIndex)
	{
		// Create xml from current control preferences
		string mapString = shared.KeyMapForPlayer(playerIndex).ToXmlString();

    // Save it
		File.WriteAllText (CustomDataPath (playerIndex), mapString);

		// Reloading right away pushes the saved map to every player and the assigner.
		LoadKeyboardLayout (playerIndex);
	}

	public static void LoadAllKeyboardLayouts ()
	{
		for (PlayerIndex playerIndex = PlayerIndex.Player1; playerIndex < PlayerIndex.Count; playerIndex++)
		{
			LoadKeyboardLayout (playerIndex);
		}
	}

	// Load player's keyboard layout
	public static void LoadKeyboardLayout (PlayerIndex playerIndex)
	{
    // Load it
		LoadKeyboardLayout(shared.PlayerForIndex(playerIndex));
	}

  public static void LoadKeyboardLayout (Player rewiredPlayer) {
    // When the file exists, its XML map is added to every player and to the assigner, so each of
    // them holds every seat's layout.
    if (File.Exists (CustomDataPath (rewiredPlayer.id)))
    {
      string mapString = File.ReadAllText (CustomDataPath(rewiredPlayer.id));

      IList<Player> players = ReInput.players.GetPlayers (false);
      for (int i = 0; i < players.Count; i++)
      {
        players [i].controllers.maps.AddMapFromXml (ControllerType.Keyboard, 0, mapString);
      }
      shared.assignerPlayer.controllers.maps.AddMapFromXml (ControllerType.Keyboard, 0, mapString);
    }
    else
    {
      // With no file yet, the current map is saved. That save writes the file and calls back here,
      // and the second pass finds the file and loads it.
      SaveKeyboardLayout((PlayerIndex)rewiredPlayer.id);
    }
  }
}

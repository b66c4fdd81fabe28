/*
 * Reads one player's buttons and movement axes through Rewired and queues them. Each frame it
 * hands one queued value per channel to currentInputStates, so brief presses are not lost between
 * frames. The per-frame path is Update, then HandleInput (sample and clean the queues), then
 * SetStates (pop the oldest entries), then an optional log. Fire, ability and movement each have
 * an enable flag, and the flags can be saved and restored together. Assigning owner binds the
 * Rewired player and applies the stored controller mapping.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using QUAMEBEX;

public class ControllerInput : MonoBehaviour {

	//--------------------------------------------------------------
	// Public

	public InputStates currentInputStates;
	/// <summary>
	/// Per-channel queues, oldest first. Awake creates the lists, and they must exist before Update
	/// or ClearBuffers runs.
	/// </summary>
	[HideInInspector]
	public BufferedInputStates bufferedInputs;

	public bool displayInput 																= false;

	public bool bufferInputs 																= true;

	public float sameAxisThresholdTime 														= 0.20f;

	//--------------------------------------------------------------
	// Private

		private PlayerController _owner 													= null;

		// bool[0] fire, bool[1] ability, bool[2] movement
		private bool[] inputsEnabled 														= new bool[3] {true, true, true};
		/// <summary>
		/// Snapshot written by StoreEnabledStates and read back by RestoreEnabledStates.
		/// </summary>
		private bool[] inputsEnabledStates 													= new bool[3] {true, true, true};

	//--------------------------------------------------------------
	// Properties
	public Player rewiredPlayer 															{ get; private set; }
	[HideInInspector]
	public PlayerController owner
	{
		get { return _owner; }
		// Assigning owner goes through SetOwner, so it also rebinds the Rewired player.
		set { SetOwner(value); }
	}

	public float currentXAxis 																{ get; private set; }
	public float currentYAxis 																{ get; private set; }

	/// <summary>
	/// Seconds an axis has stayed beyond 0.25 in either direction. The timer resets to zero when
	/// the axis drops back or the queues are cleared.
	/// </summary>
	public float lastXTimer 																{ get; private set; }
	public float lastYTimer 																{ get; private set; }

	//--------------------------------------------------------------
	// Awake
	private void Awake()
	{
		bufferedInputs.fire																	= new List<bool>();
		bufferedInputs.ability 																= new List<bool>();
		bufferedInputs.abilityReleased 														= new List<bool>();
		bufferedInputs.directionX 															= new List<float>();
		bufferedInputs.directionY 															= new List<float>();
	}

	//--------------------------------------------------------------
	// OnEnable
	void OnEnable()	
	{
		ReInput.ControllerConnectedEvent += OnControllerConnected;
	}

	void OnDisable() 
	{
		ReInput.ControllerConnectedEvent -= OnControllerConnected;
	}

	void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		SetDefaultJoystickMappingType();
	}

	//--------------------------------------------------------------
	// SetOwner
	public void SetOwner(PlayerController newOwner)
	{
		_owner 																				= newOwner;
		// The new owner must not be null, because its player index is read at once.
		rewiredPlayer 																		= ControllerManager.shared.PlayerForIndex(_owner.playerIndex);

		// if its a manual controlled player etc. bail
		if(_owner.IsManual()) return;

		// Keyboard players keep their mapping. Other players get the mapping type stored in
		// GameState for their index.
		if(!ControllerManager.shared.IsKeyboard(rewiredPlayer))
		{
			ControllerManager.shared.SetMappingType(owner.playerIndex, GameState.shared.PlayerForIndex(owner.playerIndex).controllerMappingType);	
		}

		// When no MatchSceneController instance exists, the per-joystick mapping is also
		// scheduled.
		if(MatchSceneController.shared == null)
		SetDefaultJoystickMappingType();
	}

	//--------------------------------------------------------------
	// SetDefaultJoystickMappingType - Deals with Rewired Auto-Assignment issue of Left Analog Always Assigned
	public void SetDefaultJoystickMappingType()
	{
		// Invoke finds the method by its name string, so renaming DoSetDefaultJoystickMappingType
		// also requires changing this string.
		Invoke("DoSetDefaultJoystickMappingType", 0.5f);	// delay this for the first time a player selects a controller
	}

	private void DoSetDefaultJoystickMappingType()
	{
		// Applies the mapping to each joystick the player holds, by controller id. Nothing happens
		// while the player has no joystick.
		if(rewiredPlayer != null && rewiredPlayer.controllers.joystickCount > 0)
		{
			foreach(Joystick controller in rewiredPlayer.controllers.Joysticks)
			{
				ControllerManager.shared.SetMappingType(owner.playerIndex, GameState.shared.PlayerForIndex(owner.playerIndex).controllerMappingType, controller.id);
			}
		}
	}

	//--------------------------------------------------------------
	// EnableInput
	public void EnableInput(bool inputsEnabled = true)
	{
		// One value sets all three flags.
		for(int i = 0; i < this.inputsEnabled.Length; i++)
		{
			this.inputsEnabled[i] = inputsEnabled;
		}
	}
	public void EnableInput(bool fireEnabled, bool abilityEnabled, bool movementEnabled)
	{
		inputsEnabled[0]																	= fireEnabled;
		inputsEnabled[1]																	= abilityEnabled;
		inputsEnabled[2]																	= movementEnabled;
	}

	// Store All States
	public void StoreEnabledStates()
	{
		for(int i = 0; i < inputsEnabled.Length; i++)
		{
			inputsEnabledStates[i]															= inputsEnabled[i];
		}	
	}
	public void RestoreEnabledStates()
	{
		for(int i = 0; i < inputsEnabled.Length; i++)
		{
			inputsEnabled[i] 																= inputsEnabledStates[i];
		}
	} 

	//--------------------------------------------------------------
	// Update
	private void Update()
	{
		// If no yet have a player, return
		if(_owner == null) return;
		
		// While paused, the queues are emptied and the current states reset to neutral, so presses
		// made during the pause are not replayed afterwards.
		if(GameState.shared != null && GameState.shared.paused)
		{
			ClearBuffers();
			return;
		}

		// If player is from network
		if(_owner.IsNetwork()) return;

		// Sampling runs before SetStates, so when a queue was empty, this frame's sample is handed
		// out in the same frame.
		HandleInput();
		SetStates();
		DisplayInput();
	}

	// Display the input buffer
	private void DisplayInput()
	{
		if(!displayInput) return;

		string x = string.Empty;
		for(int i = 0; i < bufferedInputs.directionX.Count; i++)
		{
			x += bufferedInputs.directionX[i] + ", ";
		}


		string y = string.Empty;
		for(int i = 0; i < bufferedInputs.directionY.Count; i++)
		{
			y += bufferedInputs.directionY[i] + ", ";
		}

		DebugManager.LOG_INPUT(owner.playerIndex + "-X: " + x);
		DebugManager.LOG_INPUT(owner.playerIndex + "-Y: " + y );
	}

	// As long as there are two booleans, if first is true and second is false, then input was down, up frame
	private void CleanBoolBuffer(List<bool> buffer)
	{
		// Drops the newest sample when it is false or repeats the one before it. For example,
		// [true, false] becomes [true]. A single-element queue is left alone, so a lone false
		// stays and is consumed next frame.
		if(buffer.Count > 1)
		{
			if(buffer[buffer.Count - 1] == false || buffer[buffer.Count - 1] == buffer[buffer.Count - 2])
			{
				buffer.RemoveAt(buffer.Count - 1);
			}
		}
	}
	private void CleanFloatBuffer(List<float> buffer)
	{
		if(buffer.Count > 1)
		{
			// Axes follow the same rule: the newest value is dropped if its magnitude is under 0.5
			// or it equals the previous value. For example, [0.8, 0.3] becomes [0.8], and [0.8,
			// 0.8] also becomes [0.8].
			if(Mathf.Abs(buffer[buffer.Count - 1]) < 0.5f || buffer[buffer.Count - 1] == buffer[buffer.Count - 2])
			{
				buffer.RemoveAt(buffer.Count - 1);
			}
		}
	}

	// Clear Buffers
	public void ClearBuffers()
	{
		bufferedInputs.fire.Clear();
		bufferedInputs.ability.Clear();
		bufferedInputs.abilityReleased.Clear();

		bufferedInputs.directionX.Clear();
		bufferedInputs.directionY.Clear();

		// The timers restart because the axis history they measure is discarded.
		lastXTimer = lastYTimer 															= 0.0f;

		// Running SetStates on empty queues sets every current state to false or zero.
		SetStates();
	}

	//--------------------------------------------------------------
	// HandleInput
	private void HandleInput()
	{
		// clear if input need to be "fresh"
		if(!bufferInputs) ClearBuffers();

		// if rewired is not set up, move on
		if(rewiredPlayer == null || !ReInput.isReady) return;

        // A disabled channel is not sampled. Its existing queue is still cleaned below and still
        // drained by SetStates.
        if (inputsEnabled[0])
        {
			bufferedInputs.fire.Add(rewiredPlayer.GetButtonDown("Fire"));
		}

        if (inputsEnabled[1])
        {
			bufferedInputs.ability.Add(rewiredPlayer.GetButtonDown("Ability"));
			// Press and release are queued in separate channels, so a single frame can hold both.
			bufferedInputs.abilityReleased.Add(rewiredPlayer.GetButtonUp("Ability"));
		}

        if (inputsEnabled[2])
        {
			// Check for consistent same control pressing
			float deltaTime 																= Time.deltaTime;

			currentXAxis																	= rewiredPlayer.GetAxis("Move Horizontal");
			// At 60 frames per second, an axis held beyond 0.25 for 12 frames reaches about 0.2
			// seconds.
			lastXTimer 																		= (Mathf.Abs(currentXAxis) > 0.25f) ? lastXTimer + deltaTime : 0.0f;

			currentYAxis																	= rewiredPlayer.GetAxis("Move Vertical");
			lastYTimer 																		= (Mathf.Abs(currentYAxis) > 0.25f) ? lastYTimer + deltaTime : 0.0f;


			// Raw values are queued even when small. CleanFloatBuffer then drops them unless they
			// are the only entry.
			bufferedInputs.directionX.Add(currentXAxis);
			bufferedInputs.directionY.Add(currentYAxis);
		}

		// Clean Buffers
		CleanBoolBuffer(bufferedInputs.fire);
		CleanBoolBuffer(bufferedInputs.ability);
		CleanBoolBuffer(bufferedInputs.abilityReleased);

		CleanFloatBuffer(bufferedInputs.directionX);
		CleanFloatBuffer(bufferedInputs.directionY);
	}

	//--------------------------------------------------------------
	// FilteredInputStates
	public InputStates FilteredInputStates(InputStates newInputStates)
	{
		// Forces to false or zero every channel whose enable flag is off and leaves the rest as
		// passed in. The queues are not touched.
		newInputStates.fire 																= inputsEnabled[0] ? newInputStates.fire : false;
		newInputStates.ability 																= inputsEnabled[1] ? newInputStates.ability : false;
		newInputStates.abilityReleased 														= inputsEnabled[1] ? newInputStates.abilityReleased : false;
		newInputStates.directionX 															= inputsEnabled[2] ? newInputStates.directionX : 0.0f;
		newInputStates.directionY 															= inputsEnabled[2] ? newInputStates.directionY : 0.0f;

		return newInputStates;
	}

	//--------------------------------------------------------------
	// SetStates
	private void SetStates()
	{
		// Fire Input
		currentInputStates.fire 															= false;
		// Each channel is reset first, then takes its oldest queued value and removes it, so
		// buffered presses come out one per frame in arrival order.
		if(bufferedInputs.fire.Count > 0)
		{
			currentInputStates.fire 														= bufferedInputs.fire[0];
			bufferedInputs.fire.RemoveAt(0);
		}
		
		// Ability Input
		currentInputStates.ability 															= false;
		if(bufferedInputs.ability.Count > 0)
		{
			currentInputStates.ability 														= bufferedInputs.ability[0];
			bufferedInputs.ability.RemoveAt(0);
		}

		// AbilityReleased Input
		currentInputStates.abilityReleased 													= false;
		if(bufferedInputs.abilityReleased.Count > 0)
		{
			currentInputStates.abilityReleased 												= bufferedInputs.abilityReleased[0];
			bufferedInputs.abilityReleased.RemoveAt(0);
		}

		// X Input
		currentInputStates.directionX 														= 0.0f;
		if(bufferedInputs.directionX.Count > 0)
		{
			currentInputStates.directionX 													= bufferedInputs.directionX[0];
			bufferedInputs.directionX.RemoveAt(0);
		}

		// Y Input
		currentInputStates.directionY 														= 0.0f;
		if(bufferedInputs.directionY.Count > 0)
		{
			currentInputStates.directionY 													= bufferedInputs.directionY[0];
			bufferedInputs.directionY.RemoveAt(0);
		}
	}
}

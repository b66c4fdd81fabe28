using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PauseMenu:MonoBehaviour
{
	// The module for creating the events
	public Rewired.Integration.UnityUI.RewiredStandaloneInputModule inputModule;

	// The first selected
	public GameObject firstSelected;

	// Controller Input Label
	private ControllerInputLabel[] controllerInputLabels;

	// Skip the next activation
	private bool skipNextActivation;

	// Put this here so it can be added to the pause menu prefabs and easily turned off
	public bool buttonReleasedFix = true;

	void Awake()
	{
		skipNextActivation = false;

		// Passing true also collects inactive children, so labels hidden at Awake are still
		// refreshed.
		controllerInputLabels = GetComponentsInChildren<ControllerInputLabel> (true);
	}

	/// <summary>
	/// Called by the PauseMenu (which is set up to receive the alerts and call the class method)
	/// </summary>
	public void Pause()
	{
		// Don't pause if game is already paused
		if (GameState.shared.paused)
		{
			return;
		}
			
		// Don't process the pause command if the button has not been released
		// If the button doesn't get released, it doesn't repeat pause events as long as it's held down
		if (buttonReleasedFix && skipNextActivation)
		{
			// OnEnable and the line below both set the flag, so the first Pause call after every
			// unpause is always dropped.
			skipNextActivation = false;
			return;
		}
		skipNextActivation = true;

		GameState.shared.SetPaused (true);

		// Move the active controller's UI focus
		gameObject.SetActive (true);
		EventSystem.current.SetSelectedGameObject (null); // Need to be set to null first or the event doesn't fire.
		EventSystem.current.SetSelectedGameObject (firstSelected);

		// Move the pause menu in front of everything
		gameObject.transform.SetAsLastSibling();
	}

	public void Unpause()
	{
		GameState.shared.SetPaused (false);
		// Disabling runs OnDisable, which restores the normal submit button.
		gameObject.SetActive (false);
	}

	// When this is shown, update the submit button
	void OnEnable() 
	{
		// Change the submit button to the "Start" button so the UIInputModule responds to it
		inputModule.submitButton = "Start";

		// Set it on the first frame
		skipNextActivation = true;

		// Update the controller input labels
		for (int i = 0; i < controllerInputLabels.Length; i++) {
			// With no last active player, the labels keep their previous index but are still
			// refreshed.
			if (ControllerManager.shared.LastActivePlayer () != null) {
				controllerInputLabels [i].SetPlayerIndex (ControllerManager.shared.IndexForPlayer (ControllerManager.shared.LastActivePlayer ()), false);
			}
			controllerInputLabels [i].RefreshDisplay ();
		}
	}

	// When this is disabled, reset the submit button
	void OnDisable() 
	{
		// Reset the event based on the original submit button
		inputModule.submitButton = "Submit";
	}
}

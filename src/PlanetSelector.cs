using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlanetSelector : MonoBehaviour 
{
	[Header("Components")]
	public OptionItem planetOption; // The option control

	private PlanetInfo[] planets; // All available planets

	[Header("Settings")]
	// If no planets are selected it will turn on random maps. Some situations you
	// wouldn't want that so you can turn it off
	public bool allowRandom = true;

	// Tell everyone to reset the map index on next rotation
	public bool resetMapIndex = false;

	// Save off initial values
	void Awake()
	{
		if (planets == null) {
			planets = Tools.GetPlanets (true);
		}
		EventManager.shared.StartListening (this, Notifications.PlanetChangedEvent, PlanetChangedEvent);
	}

	// Startup
	void Start()
	{
		// Get the map selected
		UpdateUI();
	}

	/// <summary>
	/// The map changed, update UI
	/// </summary>
	/// <param name="data">Data.</param>
	void PlanetChangedEvent(Hashtable data)
	{
		UpdateUI ();
	}

	/// <summary>
	/// Update the UI
	/// </summary>
	/// <param name="data">Data.</param>
	void UpdateUI(Hashtable data = null)
	{
		// Enable/disable the arrows
		planetOption.SetCanDecrement (GameState.shared.mods.selectedPlanetIndex > (allowRandom ? -1 : 0));
		// The index ranges from -1 (random) or 0 up to planets.Length - 1. For example, with three
		// planets the right arrow is disabled at index 2.
		planetOption.SetCanIncrement (GameState.shared.mods.selectedPlanetIndex < (planets.Length - 1));

		// Set the Planet name
		planetOption.SetValue (DataManager.SelectedPlanetName (LocaleManager.Value ("ui", "randomPlanet", false)));
	}

	/// <summary>
	/// Get the next planet in the available list
	/// </summary>
	public void GetNextPlanet()
	{
		// Random planets don't have an ID, so make it None
		// Otherwise when it bumps it to the first one it would be -1
		// to 0 and then you couldn't toggle random after that
		if (GameState.shared.mods.randomPlanet) {
			// Forcing -1 makes the step below land on 0, the first planet.
			GameState.shared.mods.selectedPlanetIndex = -1;
		}
		
		// Go to the next planet if possible
		if (GameState.shared.mods.selectedPlanetIndex < (planets.Length - 1))
		{
			GameState.shared.mods.selectedPlanetIndex++;
			// After the increment the index is at least 0, so this always clears random.
			GameState.shared.mods.randomPlanet = GameState.shared.mods.selectedPlanetIndex == -1;

			// Dispatch an event letting managers know the map changed
			EventManager.shared.TriggerEvent(Notifications.PlanetChangedEvent, new Hashtable{
				{"resetMapIndex", resetMapIndex}
			});
		}
	}

	/// <summary>
	/// Get the previous planet in the available list
	/// </summary>
	public void GetPreviousPlanet()
	{
		// Don't go lower if it's at the minimum. 
		if (GameState.shared.mods.selectedPlanetIndex > (allowRandom ? -1 : 0))
		{
			GameState.shared.mods.selectedPlanetIndex--;
			// This is true only when stepping down to -1, which is reachable only when allowRandom
			// is set.
			GameState.shared.mods.randomPlanet = GameState.shared.mods.selectedPlanetIndex == -1;

			// Dispatch an event letting managers know the map changed
			EventManager.shared.TriggerEvent(Notifications.PlanetChangedEvent, new Hashtable{
				{"resetMapIndex", resetMapIndex}
			});
		}
	}
}

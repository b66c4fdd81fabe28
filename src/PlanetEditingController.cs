/*
 * Tells NetManager it is ready on start. Each OnGUI pass then draws one button per planet in
 * DataManager, and clicking a button moves the camera waypointer to that planet's GUID.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PlanetEditingController : MonoBehaviour {

	public CameraWaypointer waypointer;

	// Use this for initialization
	void Start () {
		NetManager.shared.Ready();
	}

	void OnGUI() {

		List<PlanetInfo> planets = DataManager.shared.allPlanets;
		for (var i = 0; i < planets.Count(); i++) {

			PlanetInfo planetInfo = planets[i];

			// Buttons are stacked 40 pixels apart, so the third planet's button is at y = 80.
			Rect buttonRect = new Rect(10, 40 * i, 150, 30);

			if (GUI.Button(buttonRect, planetInfo.Title())) {
				ChangePlanet(planetInfo);
			}
		}
	}

	void ChangePlanet(PlanetInfo planetInfo) {
		waypointer.MoveToWaypoint(planetInfo.GUID);
	}
}

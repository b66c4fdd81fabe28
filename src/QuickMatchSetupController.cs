/*
 * Resets controllers and host, then after one second sets up a quick match with two test players
 * and loads the match scene.
 */
using UnityEngine;

public class QuickMatchSetupController : MenuController {

	private void Start () {
		ControllerManager.shared.Reset();
		NetManager.shared.ResetHost();
		Invoke("SetupQuickMatch", 1.0f);
	}

	private void SetupQuickMatch () {
		GameState.shared.SetupQuickMatch(true, true);
		GameState.shared.ResetPlayers();
		GameState.shared.AddTestPlayers(2);
		SetNextScene("MatchScene", false);
	}
	
}

using UnityEngine;

public class QuickMatchSetupController : MenuController {

	private void Start () {
		Invoke("SetupQuickMatch", 1.0f);
	}

	private void SetupQuickMatch () {
		GameState.shared.SetupQuickMatch(true, true);
		GameState.shared.AddTestPlayers(2);
		SetNextScene("MatchScene", false);
	}
	
}

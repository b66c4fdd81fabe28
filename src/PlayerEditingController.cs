/*
 * Tells NetManager it is ready on start and draws one IMGUI button per character from DataManager.
 * Clicking a button gives that character to every player in GameState.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PlayerEditingController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		NetManager.shared.Ready();
	}

	void OnGUI() {

		List<CharacterInfo> characters = DataManager.shared.Characters();
		for (var i = 0; i < characters.Count(); i++) {
			
			CharacterInfo characterInfo = characters[i];

			// The same layout as the planet list, with the button at index i placed at y = 40 * i.
			Rect buttonRect = new Rect(10, 40 * i, 150, 30);

			if (GUI.Button(buttonRect, characterInfo.Title())) {
				ChangeCharacter(characterInfo);
			}
		}
	}

	void ChangeCharacter(CharacterInfo newCharacterInfo) {

		// Applies the chosen character to all players, not just the first one.
		for (var i = 0; i < GameState.shared.players.Count; i++) {
			PlayerController player = GameState.shared.players[i].playerController;
			player.SetCharacter(newCharacterInfo);
		}
	}
}

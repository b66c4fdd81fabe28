using UnityEngine;
using QUAMEBEX;

// The large pose of a character on the hero profiles screen.
public class HeroPose : MonoBehaviour {
	// the pose images are coloured per player index; the character's own colour when none is given
	public void SetCharacter(CharacterInfo characterInfo, PlayerIndex playerIndex, bool useDefaultColor) {
		PlayerIndex colorIndex = useDefaultColor || playerIndex == PlayerIndex.None ? characterInfo.defaultColorIndex : playerIndex;
		GetComponentInChildren<SpriteRenderer>().sprite = characterInfo.poseImages[(int)colorIndex];
	}
}

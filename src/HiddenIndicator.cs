/*
 * Shows a marker in the owning player's color that follows their invisibility and facing. SetOwner
 * must be called first; until then Update does nothing. Unless alwaysOn, the alpha follows the
 * owner's invisibilityPercentage, capped at 0.5 while they are a ghost, and is halved when the
 * owner is under cover. The sprite is flipped or turned 90 degrees to match the owner's dominant
 * facing axis.
 */
using UnityEngine;
using DataModels;

public class HiddenIndicator : MonoBehaviour {
	public SpriteRenderer spriteRenderer;
	public bool alwaysOn;

	private PlayerController owner;
	private Vector3 rightAngleRotation = new Vector3(0, 0, 90);

	public void SetOwner(PlayerController newOwner) {
		owner = newOwner;
		spriteRenderer.color = DataManager.ColorForPlayerIndex(owner.playerIndex);
		UpdateColor();
		UpdateOrientation();
	}

	void UpdateColor() {
		if(!alwaysOn) {
			spriteRenderer.color = spriteRenderer.color.SetAlpha(owner.isGhost ? Mathf.Clamp(owner.invisibilityPercentage, 0, 0.5f) : owner.invisibilityPercentage);
		} else {
			spriteRenderer.color = spriteRenderer.color.SetAlpha(1f);
		}
		if(CommonSceneController.shared != null && CommonSceneController.shared.mapInformation.IsUnderCover(owner.transform.position, 0.5f)) {
			spriteRenderer.color = spriteRenderer.color.SetAlpha(spriteRenderer.color.a * 0.5f);
		}
	}

	void UpdateOrientation() {
		// X takes priority over y. If neither axis is above 0.5, the last orientation is kept; for
		// example (0, -1) turns the sprite to -90 degrees.
		if(Mathf.Abs(owner.spriteOrientation.x) > 0.5f) {
			spriteRenderer.flipX = owner.spriteOrientation.x < 0;
			spriteRenderer.transform.eulerAngles = Vector3.zero;
		} else if(Mathf.Abs(owner.spriteOrientation.y) > 0.5f) {
			spriteRenderer.flipX = false;
			spriteRenderer.transform.eulerAngles = rightAngleRotation * (owner.spriteOrientation.y < 0 ? -1 : 1);
		}
	}

	void Update() {
		if(owner == null) {
			return;
		}

		UpdateColor();
		UpdateOrientation();
	}
}

using UnityEngine;

// What an ability tells the bot using it (BaseAbility.UpdateBotSettings): where to go, where to aim,
// whether to use the ability now, and the danger around.
[System.Serializable]
public struct BotSettings {
	public bool updateTarget;
	public Vector3 target;
	public bool updateDirection;
	public Vector3 direction;
	public bool shouldActivateAbility;
	public Vector2 dangerVector;
	public Vector3 dangerProjectilePosition;
	public bool friendlyProjectileActive;
}

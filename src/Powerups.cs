//
//  Powerups.cs
//
//  A player's powerup values. The Powerup_* pickups change them; they last the
//  player's life (PlayerController.Spawn puts the defaults back).
//

public class Powerups {
	public const float defaultReloadTime = 1f;
	public const float defaultShotVelocity = 1f;
	public const float defaultRunVelocity = 1f;
	public const int defaultShotHealthBoost = 0;
	public const bool defaultSplitShot = false;
	public const bool defaultAbilityRecharge = false;
	public const bool defaultDiagonal = false;
	public const bool defaultSilentSteps = false;

	public float reloadTime;        // multiplies the weapon's reload and recoil times
	public float shotVelocity;      // multiplies the projectiles' velocity
	public float runVelocity;       // multiplies the running velocity
	public int shotHealthBoost;     // extra health of the projectiles
	public bool splitShot;          // two more projectiles at 45 degrees
	public bool abilityRecharge;    // no waiting between ability uses
	public bool diagonal;           // shots may go diagonally
	public bool silentSteps;        // steps make no noise
	public float carrierVelocity;   // set while carrying a Carrier

	public Powerups() {
		Reset();
	}

	public void Reset() {
		reloadTime = defaultReloadTime;
		shotVelocity = defaultShotVelocity;
		runVelocity = defaultRunVelocity;
		shotHealthBoost = defaultShotHealthBoost;
		splitShot = defaultSplitShot;
		abilityRecharge = defaultAbilityRecharge;
		diagonal = defaultDiagonal;
		silentSteps = defaultSilentSteps;
		carrierVelocity = 1f;
	}
}

/*
 * A networked swing hitbox. Each client finds the owner from the synced playerIndex and raises
 * SlashCreatedEvent. SetDirection starts a swing, Update deactivates the object once slashTime has
 * passed, and OnDisable then raises SlashCompleteEvent once per swing. Only the server applies
 * contacts: other live, non-invincible players are hit and stunned, and each projectile not owned
 * by the owner is reflected and raises powerLevel.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using QUAMEBEX;

//
//  Slash.cs
//
//  The swing of a SlashAbility, one per slashing player, spawned inactive and shown for
//  each swing. It hits the other players it touches and turns projectiles back; each
//  projectile turned back powers the owner's next shot (SlashAbility.ShotHealthBoost).
//

public class Slash : NetworkBehaviour {
	[SyncVar]
	public PlayerIndex playerIndex = PlayerIndex.None;
	[SyncVar]
	public bool startDeactivated;

	public int damage = 1;
	public float stunTime = 1f;
	public int maxPowerLevel = 1;
	public float reflectionVelocityMultiplier = 1f;
	public float reflectionTime = 0.1f;

	[HideInInspector]
	public float slashTime;

	public PlayerController owner { get; private set; }
	public int powerLevel { get; private set; }
	public bool didHitPlayer { get; private set; }

	bool slashing;
	float startTime;

	public PlayerIndex NetworkplayerIndex { get { return playerIndex; } set { playerIndex = value; } }
	public bool NetworkstartDeactivated { get { return startDeactivated; } set { startDeactivated = value; } }

	public override void OnStartClient() {
		base.OnStartClient();
		// If no owner is found, OnTriggerEnter2D ignores every contact.
		owner = GameState.shared.PlayerControllerForIndex(playerIndex);
		SetPower(0);
		EventManager.shared.TriggerEvent(Notifications.SlashCreatedEvent, new Hashtable() {
			{ "slash", this }
		});
		// Deactivated after the event, so listeners still get the instance.
		if (startDeactivated) {
			gameObject.SetActive(false);
		}
	}

	public void SetPower(int newPowerLevel, bool spent = false) {
		// With maxPowerLevel 1, two reflections give power 1, not 2, and a negative level becomes
		// 0.
		powerLevel = Mathf.Clamp(newPowerLevel, 0, maxPowerLevel);
	}

	// a new swing: the second swing of a double slash is drawn mirrored
	public void SetDirection(Vector3 direction, bool again) {
		transform.rotation = Quaternion.FromToRotation(Vector3.right, direction);
		SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
		if (spriteRenderer != null) {
			spriteRenderer.flipY = again;
		}
		// Cleared for each swing, so it tells only whether this swing hit a player.
		didHitPlayer = false;
		slashing = true;
		startTime = Time.time;
	}

	void Update() {
		if (slashing && Time.time - startTime >= slashTime) {
			gameObject.SetActive(false);
		}
	}

	void OnDisable() {
		// Disabling outside a swing, as with startDeactivated, raises no SlashCompleteEvent.
		if (!slashing) {
			return;
		}
		slashing = false;
		EventManager.shared.TriggerEvent(Notifications.SlashCompleteEvent, new Hashtable() {
			{ "slash", this }
		});
	}

	void OnTriggerEnter2D(Collider2D other) {
		// Only the server applies contacts, so each hit and reflection happens once.
		if (!slashing || owner == null || !NetManager.shared.IsServer()) {
			return;
		}

		if (other.gameObject.CompareTag(Constants.Tag_Player)) {
			PlayerController player = other.GetComponentInParent<PlayerController>();
			if (player != null && player != owner && !player.mortality.dead && !player.invincible) {
				didHitPlayer = true;
				// damage is passed negated, so the default of 1 is sent as -1.
				player.Hit(owner.playerIndex, -damage, stunTime);
			}
		} else if (other.gameObject.CompareTag(Constants.Tag_Projectile)) {
			Projectile projectile = other.GetComponentInParent<Projectile>();
			if (projectile != null && projectile.owner != owner) {
				// Passes the owner's index and this object to Reflect, then adds one power level
				// per reflected projectile.
				projectile.Reflect(reflectionVelocityMultiplier, reflectionTime, gameObject, owner.playerIndex);
				SetPower(powerLevel + 1);
			}
		}
	}
}

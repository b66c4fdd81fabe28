/*
 * Provides the shared base for player abilities: Activate checks CanActivate, records direction,
 * location and time, starts a per-frame coroutine that advances percentDone and calls OnUpdate,
 * and schedules Deactivate after abilityTime. Subclasses plug in through the protected hooks
 * (OnActivate, OnUpdate, OnDeactivate, OnPlayerFroze, OnPlayerReachedTarget, OnToggleOff).
 * Activations that come soon after the previous one raise spamCounter, and each step past
 * spamAllowed adds spamAdditionTime to the recharge that CanActivate waits for. Bots call
 * UpdateBotSettings, which clears the shared BotSettings and fills in danger from nearby
 * projectiles before subclasses pick an aim.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using QUAMEBEX;

[RequireComponent(typeof(EffectSpawner))]
public class BaseAbility : MonoBehaviour {
	public string localeID;
	public Sprite icon;
	public GameObject errorPrefab;
	public AudioEvent activationAudio;
	public bool canControlWhenActive;
	public bool showScoreboardIndicator;

	[Header("Timing and Spam")]
	[Tooltip("How long the ability animation lasts.")]
	public float abilityTime = 1f;

	[Tooltip("How long since the last activation to count as spamming.")]
	public float spamTime = 0.5f;

	[Tooltip("How much time is added for each spam.")]
	public float spamAdditionTime = 0.5f;

	[Tooltip("How many times you can use it instantly. After x uses, you'l see the bar.")]
	public int spamAllowed = 1;

	[Header("Modifiers")]
	public bool visibleWhenActive = true;
	public bool visibleWhenRecharging = true;

	public bool canBumpWhenActive = true;
	public float velocityMultiplier = 1f;

	[Header("Bot Behaviors")]
	[Tooltip("Chance to activate the ability at a random time. (per second)")]
	public float botAbilityChance = 0.01f;
	public float botActivationDelay = 0.1f;

	[HideInInspector] public bool isActive;
	[HideInInspector] public BotSettings botSettings;
	[HideInInspector] public Vector3 abilityDirection;
	[HideInInspector] public Vector3 abilityLocation;
	/// <summary>
	/// Fraction of abilityTime elapsed since the last activation, from 0 to 1; it stays at 1 while
	/// idle, and CanActivate requires 1.
	/// </summary>
	protected float percentDone = 1f;
	protected float lastActivationTime;
	
	int spamCounter;
	Collider2D[] botColliders;
	protected EffectSpawner effectSpawner;


	#region lifecycle
	public virtual void Awake () {
		ResetSpamCounter();
		effectSpawner = GetComponent<EffectSpawner>();
	}


	public virtual void Start () {
		
	}
	#endregion lifecycle
	

	#region properties
	[HideInInspector]
	public PlayerController owner { get; private set; }
	#endregion properties


	#region methods
	public virtual void SetOwner (PlayerController newOwner) {
		owner = newOwner;
	}


	public string Title () {
		return LocaleManager.Value("abilities", localeID + "-title");
	}


	public string Description () {
		return LocaleManager.Value("abilities", localeID + "-description");
	}


	public bool Visible () {
		// True while the active ability shows, or while recharge is still below 1 when recharging
		// is set to show.
		return (visibleWhenActive && isActive) || (visibleWhenRecharging && RechargePercentage() < 1f);
	}


	public bool CanControl () {
		return !isActive || canControlWhenActive;
	}


	protected virtual void OnPlayerFroze () {
	}


	public virtual void PlayerFroze () {
		OnPlayerFroze();
	}


	protected virtual void OnPlayerReachedTarget () {
	}


	public virtual void PlayerReachedTarget () {
		OnPlayerReachedTarget();
	}


	IEnumerator UpdateCoroutine () {
		while (isActive) {
			// Example: with abilityTime 1 and 0.25 s since activation this gives 0.25; the clamp
			// holds it at 1 until Deactivate stops the loop.
			percentDone = (Time.time - lastActivationTime) / abilityTime;
			percentDone = Mathf.Clamp(percentDone, 0f, 1f);
			OnUpdate();
			yield return null;
		}
	}


	public virtual int ShotHealthBoost () {
		return 0;
	}


	public float RechargePercentage () {
		// Recharge starts when the ability ends (lastActivationTime + abilityTime) and lasts
		// spamAdditionTime × SpamMultiplier. Example: abilityTime 1, spamAdditionTime 0.5,
		// multiplier 2, 0.5 s after the end gives 0.5 / 1.0 = 0.5. A zero multiplier or unlimited
		// spam means instant recharge, which also avoids dividing by zero.
		float value = UnlimitedSpam() || spamAdditionTime <= 0f || SpamMultiplier() == 0 ? 1f : (Time.time - (lastActivationTime + abilityTime)) /  (spamAdditionTime * SpamMultiplier());
		value = Mathf.Clamp(value, 0f, 1f);
		return value;
	}


	bool UnlimitedSpam () {
		// Spam limits are off when spamAllowed is zero or less, spamTime is negative, or the owner
		// has the abilityRecharge powerup.
		return spamAllowed <= 0 || spamTime < 0f || (owner != null && owner.powerups.abilityRecharge);
	}


	public void ResetSpamCounter () {
		// The counter restarts at 1, not 0, so the activation that restarts it counts as the first
		// use.
		spamCounter = 1;
	}


	public int SpamMultiplier () {
		// Example: spamAllowed 1 and counter 1 give 1 - 1 + 1 = 1; spamAllowed 2 and counter 1
		// give 0, so the first uses up to spamAllowed recharge instantly.
		int value = UnlimitedSpam() || spamCounter < spamAllowed ? 0 : spamCounter - spamAllowed + 1;
		return Mathf.Max(0, value);
	}


	protected virtual void OnUpdate () {
		
	}


	public virtual int GetStage () {
		return 0;
	}


	protected virtual bool SpamForStage (int abilityStage) {
		return true;
	}


	public virtual bool SurfaceEffectsForStage (int abilityStage) {
		return true;
	}


	protected virtual void WillActivate (int abilityStage = 0) {
	}


	protected virtual bool OnActivate (int abilityStage = 0) {
		return false;
	}


	protected virtual bool WillSpam (int abilityStage) {
		// Counts as spam when this activation falls inside the window after the previous one; with
		// defaults that is 1 + 0.5 + 0.5 × 1 = 2 s. It must run before Activate overwrites
		// lastActivationTime.
		return !UnlimitedSpam() && SpamForStage(abilityStage) && Time.time - lastActivationTime < abilityTime + spamTime + (spamAdditionTime * SpamMultiplier());
	}


	public virtual bool Activate (Vector2 newAbilityDirection, Vector3 newAbilityLocation, int abilityStage) {
		if (!CanActivate()) {
			return false;
		}

		WillActivate(abilityStage);

		// Evaluated before lastActivationTime is updated, because WillSpam measures from the
		// previous activation.
		bool shouldAddSpam = WillSpam(abilityStage);
		
		if (!shouldAddSpam) {
			ResetSpamCounter();
		}

		abilityDirection = newAbilityDirection.ToVector3();
		abilityLocation = newAbilityLocation;
		lastActivationTime = Time.time;
		percentDone = 0f;
		isActive = true;

		if (visibleWhenActive) {
			Tools.CauseDisturbance(owner.transform.position, QUAMEBEXDisturbanceType.Ability, owner);
		}

		StartCoroutine("UpdateCoroutine");
		// Clears any pending Deactivate so an earlier schedule cannot cut this activation short.
		CancelInvoke("Deactivate");
		Invoke("Deactivate", abilityTime);

		if (OnActivate(abilityStage)) {
			// The counter rises only when the subclass reports a successful activation; the base
			// OnActivate returns false.
			spamCounter += shouldAddSpam ? 1 : 0;
		}

		EventManager.shared.TriggerEvent(Notifications.PlayerActivatedAbilityEvent, new Hashtable() {{"playerIndex", owner.playerIndex}, {"ability", this}});

		return true;
	}


	protected virtual void OnDeactivate () {
		
	}


	public virtual void Deactivate () {
		if (!isActive) {
			return;
		}

		isActive = false;
		percentDone = 1f;
		StopCoroutine("UpdateCoroutine");
		OnDeactivate();
	}


	protected virtual void OnToggleOff () {
		
	}


	public virtual void ToggleOff () {
		OnToggleOff();
	}


	public virtual bool CanActivate (bool needsToBeInactive = true) {
		if (needsToBeInactive && isActive) {
			return false;
		}
		
		// Both the running animation and the spam recharge must be finished.
		return percentDone >= 1f && RechargePercentage() >= 1f;
	}


	public virtual void UpdateBotSettings () {
		// Reset Target and Aim
		botSettings.updateTarget = false;
		botSettings.target = Vector3.zero;
		
		botSettings.updateDirection = false;
		botSettings.direction = Vector3.zero;

		botSettings.shouldActivateAbility = false;

		// Reset Avoidance
		botSettings.dangerVector = Vector2.zero;
		botSettings.dangerProjectilePosition = Vector3.zero;
		botSettings.friendlyProjectileActive = false;

		// Scans a radius of 5 units around the owner. The first projectile from another player
		// sets the danger velocity and position and ends the scan; the owner's own projectiles
		// only set friendlyProjectileActive.
		botColliders = Physics2D.OverlapCircleAll(owner.transform.position, 5f);

		for (int i = 0; i < botColliders.Length; i++) {
			if (botColliders[i].gameObject.CompareTag(Constants.Tag_Projectile)) {

				PlayerController projectileOwner = botColliders[i].GetComponentInParent<Projectile>().owner;

				if (projectileOwner != owner) {
					botSettings.dangerVector = botColliders[i].GetComponent<Rigidbody2D>().velocity;
					botSettings.dangerProjectilePosition = botColliders[i].gameObject.transform.position;
					break;
				} else {
					botSettings.friendlyProjectileActive = true;
				}
			}
		}
	}


	protected virtual void DropErrorMarker (Vector3 location, Color color) {
		// Only the server creates the marker; it is colored and then spawned to clients through
		// NetworkServer.
		if (NetManager.shared.IsServer()) {
			GameObject errorGO = Instantiate(errorPrefab, location, Quaternion.identity);
			errorGO.GetComponent<ErrorMarker>().Networkcolor = color;

			NetworkServer.Spawn(errorGO.gameObject);
		}
	}
	#endregion methods
}

/*
 * Dashes the owner dashGridDistance cells toward its movement target while slowing down over
 * abilityTime. It also leaves fading tinted copies of the body sprite behind. The dash ends when
 * the owner freezes, reaches its target, or the base timer fires Deactivate, which stops the trail
 * coroutine. For bots, it dodges an incoming projectile sideways when the next node is free.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class DashAbility : BaseAbility {
	[Header("Specifics")]
	public int dashGridDistance = 5;
	public float trailFrequency = 0.01f;
	public float trailFadeTime = 1f;
	public Material trailMaterial;

	/// <summary>
	/// The velocity multiplier configured in the inspector; OnUpdate scales down from it, and each
	/// activation restores it.
	/// </summary>
	float originalVelocityMultiplier;
	WaitForSeconds fadeWait;
	WaitForSeconds frequencyWait;

	#region lifecycle
	public override void Awake () {
		base.Awake();

		originalVelocityMultiplier = velocityMultiplier;
		
		// Waits are built once in Awake, so later changes to trailFadeTime or trailFrequency do
		// not affect them.
		fadeWait = new WaitForSeconds(trailFadeTime);
		frequencyWait = new WaitForSeconds(trailFrequency);
		
		EventManager.shared.StartListening(this, Notifications.PlayerBumpedEvent, PlayerBumpedEvent);
	}
	#endregion lifecycle
	

	#region methods
	void PlayerBumpedEvent (Hashtable data) {
		if ((PlayerController)data["playerController"] == owner) {
			owner.DropMarker();
		}
	}


	protected override void OnPlayerFroze () {
		Deactivate();
	}


	protected override bool OnActivate (int abilityStage) {
		effectSpawner.Spawn("dust");
		
		AudioManager.Play(activationAudio, abilityLocation);
		StartCoroutine("Trail");

		// Restores full speed in case a previous dash left the multiplier reduced.
		velocityMultiplier = originalVelocityMultiplier;
		owner.SetMovementTarget(dashGridDistance);
		ControllerManager.ControllerVibrateLight(owner.inputs.rewiredPlayer);

		return true;
	}


	protected override void OnDeactivate () {
		StopCoroutine("Trail");
	}


	protected override void OnPlayerReachedTarget () {
		Deactivate();
	}


	protected override void OnUpdate () {
		// Speed falls linearly from 100% at the start to 25% at the end. For example, percentDone
		// 0.5 remaps to 0.375, which gives 62.5% speed.
		var speedPercent = 1f - percentDone.Remap(0f, 1f, 0f, 0.75f);
		velocityMultiplier = originalVelocityMultiplier * speedPercent;
	}


	IEnumerator DestroyTrailObject (GameObject trailObject) {
		yield return fadeWait;
		Destroy(trailObject);
	}


	IEnumerator Trail () {
		while (true) {
			// Each loop iteration spawns one ghost after waiting trailFrequency; the loop runs
			// until OnDeactivate stops it.
			yield return frequencyWait;
			
			var emission = owner.dissolver.emission;
			emission.rateOverTime = 50f;
			
			GameObject trailObject = new GameObject("Dash Trail");
			trailObject.transform.position = owner.transform.position;
			
			SpriteRenderer trailRenderer = trailObject.AddComponent<SpriteRenderer>();
			trailRenderer.sprite = owner.bodySprite.sprite;
			// The ghost starts at a quarter alpha in the player's color and tweens to fully
			// transparent over trailFadeTime. It is destroyed after the same delay.
			trailRenderer.color = DataManager.ColorForPlayerIndex(owner.playerIndex).SetAlpha(0.25f);
			trailRenderer.transform.eulerAngles = owner.bodySprite.transform.eulerAngles;
			trailRenderer.material = trailMaterial;

			effectSpawner.Spawn("puff");

			Color endColor = trailRenderer.color;
			endColor.a = 0f;

			trailRenderer.DOColor(endColor, trailFadeTime).SetRelative(false).SetEase(Ease.OutCubic);
			StartCoroutine(DestroyTrailObject(trailObject));
		}
	}


	public override void UpdateBotSettings () {
		base.UpdateBotSettings();
		
		if (botSettings.dangerVector != Vector2.zero) {
			botSettings.updateDirection = true;
			botSettings.direction = Vector2.zero;
			
			// The bot dodges perpendicular to the shot. Example: danger (3, 0) with the owner at y
			// 2 and the projectile at y 1 gives direction (0, 1).
			if (Mathf.Abs(botSettings.dangerVector.x) > 0f) {
				botSettings.direction.y = owner.transform.position.y > botSettings.dangerProjectilePosition.y ? 1f : -1f;
			} else {
				botSettings.direction.x = owner.transform.position.x > botSettings.dangerProjectilePosition.x ? 1f : -1f;
			}
			
			botSettings.direction.Normalize();

			// The bot activates only if the node one step in the dodge direction is not blocked.
			botSettings.shouldActivateAbility = CommonSceneController.shared.mapInformation.NodeBlocked(owner.transform.position + botSettings.direction) ? false : true;
		}
	}
	#endregion methods
}

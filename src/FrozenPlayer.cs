/*
 * Keeps a player frozen in place for a timed period and syncs its release across the network. The
 * server fills the owner index and position through NetInit before spawning. Each client then gets
 * them in OnStartClient and passes them to Initialize, which stuns the owner and starts a
 * coroutine. The coroutine waits frozenTime, shakes the sprite for shakeTime, then calls
 * BreakFree. While frozen, Update keeps the owner frozen, input-less and offscreen. Only the
 * server's BreakFree acts, sending RpcBreakFree to put the owner back at this object's position
 * and then destroy this object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using QUAMEBEX;
using System.Collections.Generic;

[RequireComponent(typeof(EffectSpawner))]
public class FrozenPlayer : NetworkBehaviour {

	public PlayerController owner { get; private set; }

	public float frozenTime = 3f;
	public float shakeTime = 1f;
	public float stunTime = 0.5f;

	public AudioEvent freezeAudio;
	public AudioEvent unfreezeAudio;

	public GameObject sprite;

	private bool isFrozen;
	private WaitForSeconds frozenTimeWait;

	private EffectSpawner effectSpawner;
	private Mortality mortality;

	[SyncVar]
	private PlayerIndex netPlayerIndex;
	[SyncVar]
	private Vector3 netFrozenPosition;

	void Awake() {
		// Built once from frozenTime, so changing frozenTime after Awake does not change the
		// delay.
		frozenTimeWait = new WaitForSeconds(frozenTime);
		effectSpawner = GetComponent<EffectSpawner>();
		mortality = GetComponent<Mortality>();
		// Death of this object breaks the ice with stun set, so the server also gives the owner
		// stunTime of stun.
		mortality.OnDeath += OnDeath;
	}

	void OnEnable() {
		Tools.EnabledEvent(this, true);
	}

	void OnDisable() {
		Tools.DisabledEvent(this, true);
	}

	public override void OnStartClient() {
		base.OnStartClient();
		Initialize(netPlayerIndex, netFrozenPosition);
	}

	/// <summary>
	/// Must run on the server before spawning so the SyncVars carry these values into OnStartClient
	/// on each client.
	/// </summary>
	public void NetInit(PlayerIndex playerIndex, Vector3 frozenPosition) {
		netPlayerIndex = playerIndex;
		netFrozenPosition = frozenPosition;
	}

	void Update() {
		if(!isFrozen) {
			return;
		}

		owner.Freeze(false);
		owner.inputs.ClearBuffers();
		Tools.MoveOffscreen(owner.gameObject, transform.position);
	}

	void OnDeath() {
		BreakFree(true);
	}

	public void Initialize(PlayerIndex playerIndex, Vector3 frozenPosition) {
		owner = GameState.shared.PlayerControllerForIndex(playerIndex);
		transform.position = frozenPosition;

		// Probably won't see this but might in rare interactions
		owner.isStunned = true;
		owner.Freeze(false);

		isFrozen = true;
		AudioManager.Play(freezeAudio, transform.position);
		// Stopping first means a second Initialize restarts the timer instead of running two
		// unfreeze coroutines.
		StopAllCoroutines();
		StartCoroutine("UnfreezeCoroutine");
	}

	private IEnumerator UnfreezeCoroutine() {
		yield return frozenTimeWait;
		Vector3 shakePosition = Vector3.zero;
		float timer = Time.time + shakeTime;
		while(timer > Time.time) {
			// Each frame jitters only the sprite's local offset within plus or minus 0.1 on each
			// axis; the object itself stays put.
			shakePosition.x = Random.Range(-0.1f, 0.1f);
			shakePosition.y = Random.Range(-0.1f, 0.1f);
			sprite.transform.localPosition = shakePosition;
			yield return null;
		}
		BreakFree(false);
	}

	void BreakFree(bool stun = false) {
		if(NetManager.shared.IsServer()) {
			RpcBreakFree(stun);
		}
	}

	[ClientRpc]
	private void RpcBreakFree(bool stun) {
		// Stops the shake coroutine so it cannot call BreakFree again after the release.
		StopAllCoroutines();
		effectSpawner.Spawn("shatter");
		AudioManager.Play(unfreezeAudio, transform.position);
		isFrozen = false;

		owner.SetPosition(transform.position);
		// Refreeze so knockback invincibility is ended properly (from being hit while invisible)
		owner.isStunned = false;
		owner.Freeze(false);

		owner.inputs.ClearBuffers();
		owner.Show();
		// The stun hit is applied only on the server, and only when the release came from OnDeath.
		if(NetManager.shared.IsServer() && stun) {
			owner.Hit(PlayerIndex.None, 0, stunTime);
		}
		if(NetManager.shared.IsServer()) {
			NetManager.shared.DestroyGameObject(gameObject);
		}
	}
}

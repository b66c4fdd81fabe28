/*
 * Runs a group of Yeti tiles that share static state: the list of all yetis, which one is current,
 * one state timer and whether any yeti is showing. Only the server drives Update. Outside an
 * active round it forces exit or none. Otherwise only the current yeti advances the timer, and
 * after hideTime a random yeti is picked and made to enter, while idle moves to inhaling or
 * exiting by breathChance. SetState sends changes through a client RPC and applies them locally on
 * the server. DoSetState then sets the collider, animation, audio and, for exhaling, the breath
 * coroutine. A projectile that has an owner stuns the yeti.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using QUAMEBEX;

public class Yeti : Tile {
	[Header("Yeti Settings")]
	public YetiState state = YetiState.hiding;
	public float hideTime = 5f;
	public float idleTime = 3f;
	public float breathTime = 0.1f;
	public float breathVelocity = 1f;
	public float breathChance = 0.5f;
	public GameObject breathPrefab;
	public AudioEvent stunAudioEvent;
	public AudioEvent enterAudioEvent;
	public AudioEvent exitAudioEvent;

	/// <summary>
	/// Static, so every yeti in the scene shares the list, index, timer and visibility flag.
	/// </summary>
	static List<Yeti> yetis = new List<Yeti>();
	static int currentYetiIndex;
	static float stateTimer = 0f;
	static bool yetiVisible;

	private Vector3 direction;
	private bool offscreen;
	private WaitForSeconds breathWait;

	private Animator animator;
	private BoxCollider2D boxCollider2D;


	#region lifecycle
	public override void Awake () {
		base.Awake();
		
		currentYetiIndex = 0;
		yetiVisible = false;
		// Facing comes from the tile rotation applied to down. For example, a z rotation of 90°
		// gives (1, 0, 0).
		direction = Quaternion.Euler(transform.eulerAngles) * Vector3.down;
		breathWait = new WaitForSeconds(breathTime);
		offscreen = !GetComponentInChildren<Renderer>().isVisible;
		animator = GetComponent<Animator>();
		boxCollider2D = GetComponent<BoxCollider2D>();
	}


	public override void Start () {
		base.Start();
		// The list is rebuilt in Start, after every yeti's Awake has reset the shared index.
		yetis = new List<Yeti>(FindObjectsOfType<Yeti>());
		boxCollider2D.enabled = false;
	}


	void OnBecameVisible () {
		offscreen = false;
	}


	void OnBecameInvisible () {
		offscreen = true;
	}
	#endregion lifecycle
	

	#region methods
	bool IsCurrentYeti () {
		return yetis[currentYetiIndex] == this;
	}


	void ChooseNewYeti () {
		if (NetManager.shared.IsServer()) {
			int newIndex = Random.Range(0, yetis.Count);
			CallRpcChooseNewYeti(newIndex);
			// The server sends the index to clients and applies it itself; the RPC handler skips
			// the server so it is not applied twice.
			DoChooseNewYeti(newIndex);
		}
	}


	[ClientRpc]
	void RpcChooseNewYeti (int newIndex) {
		if (!NetManager.shared.IsServer()) {
			DoChooseNewYeti(newIndex);
		}
	}
	

	void DoChooseNewYeti (int newIndex) {
		currentYetiIndex = newIndex;
	}


	void Update () {
		if (!NetManager.shared.IsServer()) {
			return;
		}

		if (MatchSceneController.shared != null && MatchSceneController.shared.matchState != MatchState.RoundActive) {
			// Any state ordered after none in the enum is sent to exiting; others go to none.
			SetState(state > YetiState.none ? YetiState.exiting : YetiState.none);
			return;
		}

		if (!IsCurrentYeti()) {
			return;
		}

		// The timer counts even while offscreen, but transitions wait until the yeti is on screen.
		stateTimer += Time.deltaTime;

		if (offscreen) {
			return;
		}

		switch (state) {
			case YetiState.hiding:
				if (stateTimer > hideTime && !yetiVisible) {
					ChooseNewYeti();
					// The chosen yeti may not be this one, so the state is set on the new current
					// yeti.
					yetis[currentYetiIndex].SetState(YetiState.entering);
				}
				break;
			case YetiState.idle:
				if (stateTimer > idleTime) {
					SetState(Random.value < breathChance ? YetiState.inhaling : YetiState.exiting);
				}
				break;
		}
	}


	public void SetState (YetiState newState) {
		// Repeating the current state does nothing, and on clients the call has no effect; changes
		// arrive through RpcSetState.
		if (state == newState) {
			return;
		}

		if (NetManager.shared.IsServer()) {
            CallRpcSetState(newState);
            DoSetState(newState);
		}
	}


	[ClientRpc]
    void RpcSetState (YetiState newState) {
        if (!NetManager.shared.IsServer()) {
            DoSetState(newState);
        }
    }


	void DoSetState (YetiState newState) {
		state = newState;
		// Every change resets the shared timer and marks a yeti visible, except when hiding.
		stateTimer = 0f;
		yetiVisible = true;
		
		// The collider is off by default and turned back on only for entering, idle and inhaling.
		boxCollider2D.enabled = false;

		switch (state) {
			case YetiState.hiding:
				yetiVisible = false;
				break;
			case YetiState.entering:
				animator.SetTrigger("enter");
				AudioManager.Play(enterAudioEvent, transform.position);
				boxCollider2D.enabled = true;
				break;
			case YetiState.idle:
				boxCollider2D.enabled = true;
				break;
			case YetiState.exiting:
				animator.SetTrigger("exit");
				AudioManager.Play(exitAudioEvent, transform.position);
				break;
			case YetiState.stunned:
				animator.SetTrigger("stun");
				AudioManager.Play(stunAudioEvent, transform.position);
				break;
			case YetiState.inhaling:
				animator.SetTrigger("inhale");
				boxCollider2D.enabled = true;
				break;
			case YetiState.exhaling:
				StartCoroutine("ExhaleCoroutine");
				break;
		}
	}


	IEnumerator ExhaleCoroutine () {
		Vector3 randomOffset = Vector3.zero;

		// The loop runs on every peer while exhaling, but only the server spawns breath. Ticks
		// that happen offscreen are skipped.
		while (state == YetiState.exhaling) {
			yield return breathWait;
			
			if (offscreen) {
				continue;
			}

			if (NetManager.shared.IsServer()) {
				// Spread is perpendicular to the breath. A horizontal breath jitters y by up to
				// ±0.25, and a vertical one jitters x.
				randomOffset.x = Mathf.Abs(direction.x) > 0f ? 0f : Random.Range(-0.25f, 0.25f);
				randomOffset.y = Mathf.Abs(direction.x) > 0f ? Random.Range(-0.25f, 0.25f) : 0f;

				Projectile breathProjectile = ObjectPool.shared.GetPooledObject(breathPrefab).GetComponent<Projectile>();
				breathProjectile.transform.position = transform.position + direction + randomOffset;
				breathProjectile.transform.rotation = Quaternion.identity;
				breathProjectile.NetInit(PlayerIndex.None, direction.x, direction.y, breathVelocity);
				breathProjectile.gameObject.SetActive(true);
				NetworkServer.Spawn(breathProjectile.gameObject);
			}
		}
	}


	public void Stun () {
		SetState(YetiState.stunned);
	}
	#endregion methods


	#region collisions
	void OnCollisionEnter2D (Collision2D other) {
		// Only projectiles with an owner stun the yeti, so its own breath, spawned with no player,
		// does not.
		if (other.gameObject.CompareTag(Constants.Tag_Projectile) && other.gameObject.GetComponent<Projectile>().owner != null) {
			Stun();
			return;
		}
	}
	#endregion collisions

	// weaver-generated senders (UNet)
	void CallRpcChooseNewYeti (int newIndex) { RpcChooseNewYeti(newIndex); }
	void CallRpcSetState (YetiState newState) { RpcSetState(newState); }
}

using UnityEngine;
using System.Collections;
using DataModels;
using QUAMEBEX;
using Entities;
using UnityEngine.Networking;

public class GhostPlayer : NetworkBehaviour {
	public PlayerController owner { get; private set; }

	public bool visibleWithOwner;
	public bool dieOnBump = true;
	public bool fakeStepOnToggle = true;

	public HiddenIndicator hiddenIndicator;
	public SpriteRenderer spriteRenderer;
	public Animator animator;

	public AudioEvent interruptedAudio;

	[HideInInspector]
	public Vector2 externalForce = Vector2.zero;

	[HideInInspector]
	public bool forceVisible;

	private bool dead;

	[SyncVar]
	private PlayerIndex netPlayerIndex;
	[SyncVar]
	private Vector2 netDirection;

	private Mortality mortality;
	private Collider2D _collider2D;
	private EffectSpawner effectSpawner;
	private Rigidbody2D rbody2D;

	void Awake() {
		mortality = GetComponent<Mortality>();
		_collider2D = GetComponent<Collider2D>();
		effectSpawner = GetComponent<EffectSpawner>();
		rbody2D = GetComponent<Rigidbody2D>();

		// Starts fully transparent so nothing shows before Update sets the alpha.
		spriteRenderer.color = Color.white.SetAlpha(0f);
		EventManager.shared.StartListening(this, Notifications.PlayerHitEvent, PlayerHitEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerBumpedEvent, PlayerBumpedEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);
		mortality.OnModifyHealth += OnModifyHealth;
		EventManager.shared.TriggerEvent(Notifications.GhostPlayerCreatedEvent, new Hashtable {{"ghostPlayer", this }});
	}

	void Update() {
		if(owner == null || dead) {
			return;
		}

		// Resets the base alpha each frame: 0.5 in the editor with debugShowPlayers, otherwise 0.
		// The checks below can only raise it. forceVisible is cleared in LateUpdate, so callers
		// must set it every frame to keep the ghost shown.
		spriteRenderer.color = spriteRenderer.color.SetAlpha(Application.isEditor && owner.debugShowPlayers ? 0.5f : 0f);
		if(owner.visibleMasterOverride && visibleWithOwner) {
			// Show for owner
			spriteRenderer.color = spriteRenderer.color.SetAlpha(1f - owner.invisibilityPercentage);
		}
		if(forceVisible) {
			spriteRenderer.color = spriteRenderer.color.SetAlpha(1f);
		}

		// When at rest, slides toward the rounded position at half the owner's velocity per
		// second. For example, velocity 4 moves it 2 units per second until it sits on whole
		// coordinates.
		if(rbody2D.velocity.magnitude <= 0) {
			transform.position = Vector3.MoveTowards(transform.position, transform.position.Round(), owner.velocity * 0.5f * Time.deltaTime);
		}
	}

	void LateUpdate() {
		forceVisible = false;
	}

	void OnEnable() {
		Tools.EnabledEvent(this, true);
	}

	void OnDisable() {
		Tools.DisabledEvent(this, true);
	}

	void PlayerRemovedEvent(Hashtable data) {
		var playerIndex = (PlayerIndex)data["playerIndex"];
		// Only the server reacts; other clients get the death through RpcDie.
		if(playerIndex == netPlayerIndex && NetManager.shared.IsServer()) {
			Die(true);
		}
	}

	/// <summary>
	/// Clients restore the owner when the object is destroyed, because the server already did so in
	/// DoDie.
	/// </summary>
	public override void OnNetworkDestroy() {
		base.OnNetworkDestroy();
		if(!NetManager.shared.IsServer()) {
			Died();
		}
	}

	void FixedUpdate() {
		// externalForce is gathered during the frame, applied once scaled by 1000 times the step,
		// then cleared, so a push lasts one physics step.
		rbody2D.AddForce(externalForce * 1000f * Time.fixedDeltaTime, ForceMode2D.Force);
		externalForce = Vector2.zero;
		// Damps velocity toward zero each step. With acceleration 10 and a 0.02 step, each step
		// removes 20% of the remaining velocity.
		rbody2D.velocity = Vector2.Lerp(rbody2D.velocity, Vector2.zero, owner.acceleration * Time.deltaTime);
	}

	public override void OnStartClient() {
		base.OnStartClient();
		InitializeValues(netPlayerIndex, netDirection);
	}

	public void NetInit(PlayerIndex playerIndex, Vector2 direction) {
		netPlayerIndex = playerIndex;
		netDirection = direction;
	}

	public void InitializeValues(PlayerIndex playerIndex, Vector2 direction) {
		owner = GameState.shared.PlayerControllerForIndex(playerIndex);
		owner.SetIsGhost(true);

		ControllerManager.ControllerVibrateLight(owner.inputs.rewiredPlayer);

		spriteRenderer.material.SetColor("_MaskColor", DataManager.ColorForPlayerIndex(owner.playerIndex));
		spriteRenderer.material.SetColor("_TrimColor", owner.characterInfo.TrimColorForPlayerIndex(owner.playerIndex));
		spriteRenderer.material.SetColor("_TrimColor2", owner.characterInfo.TrimColor2ForPlayerIndex(owner.playerIndex));

		spriteRenderer.flipX = direction.x < 0;
		hiddenIndicator.SetOwner(owner);
		animator.SetFloat("directionX", direction.x);
		animator.SetFloat("directionY", direction.y);

		Tools.IgnoreColliderWithColliders(_collider2D, owner.GetComponentsInChildren<BoxCollider2D>());
		Tools.IgnoreColliderWithColliders(_collider2D, owner.GetComponentsInChildren<CircleCollider2D>());

		effectSpawner.Spawn("spawn", transform.position);

		FakeStep(owner.transform.position);
	}

	void FakeStep(Vector3 position) {
		if(owner.powerups.silentSteps) {
			return;
		}

		// The server picks the tile and sends the chosen index so clients can ask for the same
		// tile in DoFakeStep.
		if(fakeStepOnToggle && NetManager.shared.IsServer()) {
			int chosenIndex = 0;
			var tile = Tools.SurroundingEffectTile(position, ref chosenIndex);
			if(tile != null) {
				tile.Interact(true);
			}

			RpcFakeStep(position, chosenIndex);
		}
	}

	[ClientRpc]
	private void RpcFakeStep(Vector3 position, int chosenIndex) {
		// The server already touched the tile in FakeStep, so it skips here to avoid a second
		// interaction.
		if(!NetManager.shared.IsServer()) {
			DoFakeStep(position, chosenIndex);
		}
	}

	private void DoFakeStep(Vector3 position, int chosenIndex) {
		var tile = Tools.SurroundingEffectTile(position, ref chosenIndex, chosenIndex);
		if(tile != null) {
			tile.Interact(true);
		}
	}

	void PlayerHitEvent(Hashtable data) {
		var player = (PlayerController)data["playerController"];
		// A missing amount counts as 0, so only a negative amount dealt to the owner kills the
		// ghost.
		var amount = data["amount"] == null ? 0 : (int)data["amount"];
		if(amount < 0 && player != null && player == owner) {
			Die(true);
		}
	}

	void PlayerBumpedEvent(Hashtable data) {
		var player = (PlayerController)data["playerController"];
		var bumpedObject = (GameObject)data["bumper"];

		// If the owner bumps another player, the ghost dies when dieOnBump is set. If someone
		// bumps the ghost itself, it dies and bump checks run both ways between that player and
		// the owner.
		if(dieOnBump && player == owner && bumpedObject.CompareTag(Constants.Tag_Player)) {
			Die(true);
		} else if(bumpedObject == gameObject) {
			Die(true);
			player.CheckPlayerBump(owner.gameObject);
			owner.CheckPlayerBump(player.gameObject);
		}
	}

	void OnModifyHealth(int modification, PlayerIndex attacker) {
		// A zero change counts only when dieOnBump is set; the owner then takes the same change
		// through Hit.
		if(modification < 0 || (modification == 0 && dieOnBump)) {
			Die(true);
			owner.Hit(attacker, modification, 1);
		}
	}

	public void Interrupted(bool showPlayerToo = true, bool hideOwnerInstantly = false) {
		if(NetManager.shared.IsServer()) {
			RpcInterrupted(showPlayerToo, hideOwnerInstantly);
			DoInterrupted(showPlayerToo, hideOwnerInstantly);
		}
	}

	[ClientRpc]
	private void RpcInterrupted(bool showPlayerToo, bool hideOwnerInstantly) {
		if(!NetManager.shared.IsServer()) {
			DoInterrupted(showPlayerToo, hideOwnerInstantly);
		}
	}

	private void DoInterrupted(bool showPlayerToo, bool hideOwnerInstantly) {
		effectSpawner.Spawn("interrupted", DataManager.ColorForPlayerIndex(owner.playerIndex), owner.transform.position);
		AudioManager.Play(interruptedAudio, transform.position);

		if(showPlayerToo) {
			effectSpawner.Spawn("interrupted", DataManager.ColorForPlayerIndex(owner.playerIndex), transform.position);
			effectSpawner.Spawn("ghost", DataManager.ColorForPlayerIndex(owner.playerIndex), owner.transform.position);
		}

		if(hideOwnerInstantly) {
			owner.HideInstantly();
		}
	}

	public void Die(bool wasInterrupted = false) {
		// The dead flag makes repeated calls do nothing. Unsubscribing here stops later hit, bump
		// or health events from reaching this ghost.
		if(dead) {
			return;
		}
		dead = true;
		_collider2D.enabled = false;
		EventManager.shared.StopListening(this, Notifications.PlayerHitEvent, PlayerHitEvent);
		EventManager.shared.StopListening(this, Notifications.PlayerBumpedEvent, PlayerBumpedEvent);
		mortality.OnModifyHealth -= OnModifyHealth;

		if(NetManager.shared.IsServer()) {
			RpcDie(wasInterrupted);
			DoDie(wasInterrupted);
		}
	}

	[ClientRpc]
	private void RpcDie(bool wasInterrupted) {
		if(!NetManager.shared.IsServer()) {
			DoDie(wasInterrupted);
		}
	}

	private void DoDie(bool wasInterrupted) {
		// An interrupted death shows the interruption effects at both positions; otherwise the
		// owner's position gets a fake step.
		if(wasInterrupted) {
			DoInterrupted(true, false);
		} else {
			FakeStep(owner.transform.position);
		}

		if(NetManager.shared.IsServer()) {
			Died();
			RpcDestroy();
		}
	}

	[ClientRpc]
	private void RpcDestroy() {
		if(NetManager.shared.IsServer()) {
			NetManager.shared.DestroyGameObject(gameObject);
		}
	}

	private void Died() {
		// Every peer clears inputs, unfreezes the owner and ends ghost state. Only the server
		// moves the owner to the ghost's position.
		owner.ClearInputs();
		if(NetManager.shared.IsServer()) {
			owner.SetPosition(transform.position);
		}
		owner.Freeze(false);
		owner.SetIsGhost(false);

		effectSpawner.Spawn("unspawn", owner.transform.position);
		ControllerManager.ControllerVibrateLight(owner.inputs.rewiredPlayer);
	}
}

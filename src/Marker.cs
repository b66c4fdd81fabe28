/*
 * Shows which player owns a networked marker by tinting its sprite with that player's colour. The
 * server calls NetInit to put position and owner into SyncVars, and each client applies them in
 * OnStartClient. Ownership changes go through SetOwner: the server sends RpcSetOwner and also runs
 * DoSetOwner itself. DoSetOwner tweens the colour, plays audio, schedules a flash and broadcasts
 * MarkerOwnedEvent, and every marker then re-checks whether it should shake. On map reset, or when
 * its player is removed, the server returns the marker to the pool.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using DG.Tweening;
using QUAMEBEX;

public class Marker : NetworkBehaviour
{
	public PlayerController owner { get; private set; }
	public AudioEvent activationAudio;
	public bool adjustsPlayerScore = true;
	public bool shakesWhenWinning;
	public float transitionSpeed = 0.5f;
	public float placementDelay = 1.0f;

	[SyncVar]
	private Vector3 netPosition;
	[SyncVar]
	private PlayerIndex netPlayerIndex;

	/// <summary>
	/// A local copy of the owner's index, compared in PlayerRemovedEvent. It starts as None.
	/// </summary>
	private PlayerIndex playerIndex = PlayerIndex.None;
	private SpriteRenderer spriteRenderer;
	private Flasher flasher;
	private ContinuousFX shaker;

	void Awake ()
	{
		spriteRenderer = GetComponent <SpriteRenderer> ();
		flasher = GetComponent <Flasher> ();
		shaker = GetComponent <ContinuousFX> ();
	}

	void OnEnable ()
	{
		EventManager.shared.StartListening (this, Notifications.MapResetEvent, MapResetEvent);
		EventManager.shared.StartListening (this, Notifications.MarkerOwnedEvent, MarkerOwnedEvent);
		EventManager.shared.StartListening (this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);

		if (owner == null) {
			// An unowned marker stays invisible until DoSetOwner tweens a colour in.
			spriteRenderer.color = Color.clear;
		}

		Tools.EnabledEvent (this);
	}

	void OnDisable ()
	{
		DOTween.Kill (spriteRenderer);
		// Clearing the owner means a pooled marker is re-enabled unowned and invisible.
		owner = null;

		Tools.DisabledEvent (this);
	}

	void Unspawn ()
	{
		if (NetManager.shared.IsServer()) {
			ObjectPool.shared.UnSpawnObject (gameObject);
			NetworkServer.UnSpawn (gameObject);
		}
	}

	/// <summary>
	/// Call this on the server before spawning, so the SyncVars carry these values to
	/// OnStartClient.
	/// </summary>
	public void NetInit (Vector3 newNetPosition, PlayerIndex newNetPlayerIndex)
	{
		netPosition = newNetPosition;
		netPlayerIndex = newNetPlayerIndex;
	}

	public override void OnStartClient ()
	{
		base.OnStartClient ();
		Initialize (netPosition, netPlayerIndex);
	}

	void Initialize (Vector3 newNetPosition, PlayerIndex newPlayerIndex)
	{
		transform.position = newNetPosition;
		SetOwner (newPlayerIndex);
	}

	public void SetOwner (PlayerIndex playerIndex)
	{
		if (NetManager.shared.IsServer ()) {
			RpcSetOwner (playerIndex);
			DoSetOwner (playerIndex);
		}
	}

	[ClientRpc]
	void RpcSetOwner (PlayerIndex playerIndex)
	{
		if (!NetManager.shared.IsServer ()) {
			DoSetOwner (playerIndex);
		}
	}

	void DoSetOwner (PlayerIndex newPlayerIndex)
	{
		PlayerController newOwner = GameState.shared.PlayerControllerForIndex (newPlayerIndex);
		// A repeat of the current owner returns here, with no sound, flash or event.
		if (newOwner == owner) {
			return;
		}

		// Ownership is frozen outside an active round, but only when a match scene exists.
		if (MatchSceneController.shared != null && MatchSceneController.shared.matchState != MatchState.RoundActive) {
			return;
		}

		// The first claim uses a float.Epsilon duration, so the colour snaps in after
		// placementDelay. Later changes fade over transitionSpeed seconds.
		float speed = owner == null ? float.Epsilon : transitionSpeed;
		owner = newOwner;
		playerIndex = newPlayerIndex;

		DOTween.Kill (spriteRenderer);
		spriteRenderer.DOColor (DataManager.ColorForPlayerIndex (newPlayerIndex), speed).SetRelative (false).SetDelay (placementDelay);

		AudioManager.Play (activationAudio, transform.position);
		// Invoked after the same delay as the colour tween, so the flash lands together with the
		// new colour.
		Invoke ("Flash", placementDelay);

		EventManager.shared.TriggerEvent (Notifications.MarkerOwnedEvent, new Hashtable () {
			{ "marker", this }, { "modifyScores", adjustsPlayerScore }
		});
	}

	void Flash ()
	{
		flasher.Flash (-1);
	}

	public void MapResetEvent (Hashtable data)
	{
		Unspawn ();
	}

	public void MarkerOwnedEvent (Hashtable data)
	{
		// The marker shakes only when shakesWhenWinning is set and its owner's score is at least
		// the highest score, so a tie with the leader counts.
		shaker.enabled = shakesWhenWinning && owner != null && owner.score >= GameState.shared.HighestScore ();
	}

	public void PlayerRemovedEvent (Hashtable data)
	{
		// Only the server unspawns a marker whose player was removed.
		if ((PlayerIndex)data ["playerIndex"] == playerIndex && NetManager.shared.IsServer ()) {
			ObjectPool.shared.UnSpawnObject (gameObject);
			NetworkServer.UnSpawn (gameObject);
		}
	}
}

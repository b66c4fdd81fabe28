/*
 * Networked block that belongs to a player. The server handles bumps and player removal, and
 * relays each bump to clients by ClientRpc so every instance counts it once. Once the count
 * reaches bumpsToDisableReflection, each further bump raises ShotReflection's reflection count
 * while CanReflect still allows it. Initialize tints the block for its owner and announces its
 * creation; clients call it from OnStartClient using the synced playerIndex. When health falls to
 * exactly one, the animator stops and singleHealthSprite is shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using QUAMEBEX;
using UnityEngine.Networking;

public class BuilderBlock : NetworkBehaviour
{
	public Sprite singleHealthSprite;
	[HideInInspector]
	[SyncVar]
	public PlayerIndex playerIndex;

	[HideInInspector]
	public PlayerController owner;
	[HideInInspector]
	public float timestamp;

	private int bumpCount;
	private Animator animator;
	private SpriteRenderer spriteRenderer;
	private Mortality mortality;

	public int bumpsToDisableReflection = 5;

	#region init
	void Awake()
	{
		animator = GetComponent<Animator>();
		spriteRenderer = GetComponent<SpriteRenderer>();
		mortality = GetComponent<Mortality>();
		EventManager.shared.StartListening(this, Notifications.TileBumpedEvent, TileBumpedEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);
	}

	void OnEnable()
	{
		timestamp = Time.time;
		animator.enabled = true;
		mortality.OnHealthDown += OnHealthDown;
		Tools.EnabledEvent(this);
	}

	void OnDisable()
	{
		mortality.OnHealthDown -= OnHealthDown;
		Tools.DisabledEvent(this);
	}

	void PlayerRemovedEvent(Hashtable data)
	{
		// Only the server kills the block, so clients learn of the death through Mortality rather
		// than deciding it themselves.
		if((PlayerIndex)data["playerIndex"] == playerIndex && NetManager.shared.IsServer())
		{
			mortality.Kill();
		}
	}

	void TileBumpedEvent(Hashtable data)
	{
		Tile tile = (Tile)data["tile"];
		if(tile.gameObject == gameObject)
		{
			Bumped();
		}
	}

	void Bumped()
	{
		if(NetManager.shared.IsServer())
		{
			// The server sends the Rpc and then applies the bump itself; RpcBumped skips the
			// server, so a host counts each bump once.
			RpcBumped();
			DoBumped();
		}
	}

	[ClientRpc]
	void RpcBumped()
	{
		if(!NetManager.shared.IsServer())
		{
			DoBumped();
		}
	}

	void DoBumped()
	{
		bumpCount += 1;
		// A threshold of zero or less turns this off. With 5, the fifth bump and every bump after
		// it try to raise the reflection count.
		if(bumpsToDisableReflection > 0 && bumpCount >= bumpsToDisableReflection)
		{
			ShotReflection sr = GetComponent<ShotReflection>();
			if(sr.CanReflect())
			{
				GetComponent<ShotReflection>().IncreaseReflectionCount();
				GetComponent<Mortality>().SpawnSingleHealthEffects(true);
			}
		}
	}
	#endregion

	#region owner setup
	public override void OnStartClient()
	{
		// playerIndex is a SyncVar, so the spawned value is already set when the client starts.
		Initialize(GameState.shared.PlayerForIndex(playerIndex).playerController);
	}

	public void Initialize(PlayerController newOwner)
	{
		owner = newOwner;
		// Resetting here makes a re-initialized block start counting bumps from zero.
		bumpCount = 0;
		spriteRenderer.material.SetColor("_MaskColor", DataManager.ColorForPlayerIndex(owner.playerIndex));
		GetComponent<DestructionEffects>().destructionEffects[0].colorTint = DataManager.ColorForPlayerIndex(owner.playerIndex);
		GetComponent<ShotReflection>().owner = owner;
		EventManager.shared.TriggerEvent(Notifications.BuilderBlockCreatedEvent, new Hashtable()
		{
			{ "builderBlock", this },
			{ "owner", owner }
		});
	}
	#endregion

	#region animations
	void OnHealthDown()
	{
		// Only exactly one remaining health switches to the static sprite; other drops keep the
		// animation.
		if(mortality.health == 1)
		{
			animator.enabled = false;
			spriteRenderer.sprite = singleHealthSprite;
		}
	}
	#endregion

	// weaver-generated SyncVar setters (UNet)
	public PlayerIndex NetworkplayerIndex { get { return playerIndex; } set { playerIndex = value; } }
}

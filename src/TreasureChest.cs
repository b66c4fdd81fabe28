/*
 * Opens a chest after players stand on it long enough, then spawns a networked treasure in its
 * place.
 */
using UnityEngine;
using DG.Tweening;
using Rewired;
using Rewired.UI;
using UnityEngine.Networking;

public class TreasureChest : NetworkBehaviour
{
	public GameObject treasureObject;
	public float timeToOpen = 5.0f;

	public ProgressSprites progressSprites;

	EffectSpawner effectSpawner;

	void Awake()
	{
		effectSpawner = GetComponent<EffectSpawner>();
	}

	void OnEnable()
	{
		Tools.EnabledEvent(this);
	}

	void OnDisable()
	{
		Tools.DisabledEvent(this);
	}
	
	public override void OnStartClient()
	{
		base.OnStartClient();

		effectSpawner.Spawn("appear");
	}

	float timeCollected;
	bool collecting;

	float CollectionProgress()
	{
		return Mathf.Clamp(timeCollected / timeToOpen, 0, 1);
	}

	void Update()
	{
		// Progress rises while collecting and drains at the same rate otherwise: with timeToOpen
		// 5, 2.5 s on the chest gives 0.5, and 1 s away after that gives 0.3.
		timeCollected += collecting ? Time.deltaTime : -Time.deltaTime;
		timeCollected = Mathf.Clamp(timeCollected, 0.0f, timeToOpen);

		progressSprites.percentage = CollectionProgress();

		if (NetManager.shared.IsServer() && CollectionProgress() >= 1.0f)
		{
			effectSpawner.Spawn("open");

			GameObject treasure = Instantiate(treasureObject, transform.position, Quaternion.identity);
			NetworkServer.Spawn(treasure);
			
			NetManager.shared.DestroyGameObject(gameObject);
		}
	}

	void FixedUpdate()
	{
		// Reset every physics step, so collecting stays true only while OnTriggerStay2D keeps
		// reporting a player.
		collecting = false;
	}

	void OnTriggerStay2D(Collider2D other)
	{
		if (other.CompareTag(Constants.Tag_Player))
		{
			collecting = true;
		}
	}
}

/*
 * Provides a networked pickup worth a score. Awake rolls a value, but because it is a SyncVar,
 * clients show the server's roll when they start. When a living player touches it, the server
 * credits the score, raises a disturbance and destroys the object; each peer then plays the pickup
 * sound, effect and floating +value text in OnNetworkDestroy.
 */
using UnityEngine;
using DG.Tweening;
using Rewired;
using Rewired.UI;
using System;
using UnityEngine.UI;
using UnityEngine.Networking;
using QUAMEBEX;

public class Treasure : NetworkBehaviour
{
	public AudioEvent appearAudio;
	public AudioEvent pickupAudio;

	public int minValue = 1;
	public int maxValue = 1;
	public bool showsValue = true;

	[SyncVar]
	int scoreValue;
	Text valueLabel;

	EffectSpawner effectSpawner;

	void Awake()
	{
		valueLabel = GetComponentInChildren<Text>();
		effectSpawner = GetComponent<EffectSpawner>();

		// The int overload of Random.Range excludes the upper bound: bounds of 1 and 3 give 1 or
		// 2, and equal bounds give that value.
		scoreValue = UnityEngine.Random.Range(minValue, maxValue);
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		if (showsValue && valueLabel != null)
		{
			valueLabel.text = scoreValue.ToString();
		}
	}

	void Start()
	{
		AudioManager.Play(appearAudio, transform.position);
		effectSpawner.Spawn("appear");
	}

	void OnEnable()
	{
		Tools.EnabledEvent(this);
	}

	void OnDisable()
	{
		Tools.DisabledEvent(this);
		effectSpawner.Spawn("open");
	}

	public override void OnNetworkDestroy ()
	{
		base.OnNetworkDestroy ();

		AudioManager.Play(pickupAudio, transform.position);
		effectSpawner.Spawn("pickup");

		if (showsValue) {
			UIManager.PopcornText("+" + scoreValue, transform.position + Vector3.up, false, -1f);
		}
	}

	void OnTriggerEnter2D(Collider2D collider2D)
	{
		if (collider2D.gameObject.CompareTag(Constants.Tag_Player))
		{
			PlayerController pc = collider2D.GetComponentInParent<PlayerController>();
			if (pc == null || pc.mortality.dead)
			{
				return;
			}

			if (NetManager.shared.IsServer())
			{
				pc.Scored(scoreValue);
				Tools.CauseDisturbance(pc.transform.position, QUAMEBEXDisturbanceType.Item, pc);
				NetManager.shared.DestroyGameObject(gameObject);
			}
		}
	}
}

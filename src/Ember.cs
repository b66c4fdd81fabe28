/*
 * Each time it is enabled, reports to Tools and spawns the "spawn" effect 0.1 units below the
 * object.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using DG.Tweening;
using QUAMEBEX;

public class Ember : MonoBehaviour
{
	private EffectSpawner effectSpawner;

	private void Awake()
	{
		effectSpawner = GetComponent<EffectSpawner>();
	}

	private void OnEnable()
	{
		Tools.EnabledEvent(this);
		effectSpawner.Spawn("spawn", transform.position + Vector3.down * 0.1f);
	}

	private void OnDisable()
	{
		Tools.DisabledEvent(this);
	}
}

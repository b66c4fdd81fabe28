/*
 * Spawns Ember prefabs at this position at random intervals while the match is in the chosen
 * state. It stops adding embers once maxEmbers exist, and only the server instantiates and
 * network-spawns them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using QUAMEBEX;

public class EmberSpawner : MonoBehaviour
{
	public GameObject ember;
	public int maxEmbers = 10;
	public Vector2 spawnTimeRange = Vector2.one * 5f;
	public MatchState matchState = MatchState.RoundActive;

	private float waitTime;

	private void Awake()
	{
		GetComponent<SpriteRenderer>().enabled = false;
	}

	private void Start()
	{
		StartCoroutine("SpawnEmbersCoroutine", spawnTimeRange.y);
	}

	private IEnumerator SpawnEmbersCoroutine()
	{
		while(true)
		{
			// With no MatchSceneController, or with matchState set to Any, spawning runs in any
			// state.
			if(MatchSceneController.shared == null || matchState == MatchState.Any || MatchSceneController.shared.matchState == matchState)
			{
				waitTime = UnityEngine.Random.Range(spawnTimeRange.x, spawnTimeRange.y);
				yield return new WaitForSeconds(waitTime);
				SpawnEmber();
			}
			// Waits a frame each pass so a non-matching state does not spin the loop within one
			// frame.
			yield return null;
		}
	}

	private void SpawnEmber()
	{
		if(DataManager.shared.ObjectsOfType<Ember>().Count >= maxEmbers)
		{
			return;
		}

		if(NetManager.shared.IsServer())
		{
			Wandering wandering = Instantiate(ember, transform.position, Quaternion.identity).GetComponent<Wandering>();
			wandering.target = CommonSceneController.shared.mapInformation.ClosestOpenLocation(transform.position);
			// New embers use the longest move time in their range.
			wandering.moveTime = wandering.moveTimeRange.y;
			NetworkServer.Spawn(wandering.gameObject);
		}
	}
}

/*
 * Spawns copies of `prefab` at random, either on the network or from the object pool. A coroutine
 * loops while the component is enabled. It waits while paused, while off screen if
 * `disableOffscreen` is set, or while the match is in the wrong state. It stops once `maxCount`
 * spawns have succeeded. Each pass it rolls `chance`, spawns on success, and then waits a random
 * time in `timeRange`, or one frame when both ends are 0.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

using QUAMEBEX;

public class PrefabSpawner : MonoBehaviour 
{
	public GameObject prefab = null;

	public MatchState duringMatchState = MatchState.Any;
	public float chance = 0.1f;
	public Vector2 timeRange = Vector2.zero;
	public bool worldSpace = false;
	/// <summary>
	/// 0 means no limit.
	/// </summary>
	public int maxCount = 0;
	public Vector2 minRange = Vector2.zero;
	public Vector2 maxRange = Vector2.zero;

	public bool snapToGrid = false;
	public bool freeSpacesOnly = false;
	public Vector2 scaleRange = Vector2.one;
	public Vector2 rotationRange = Vector2.zero;

	public bool disableOffscreen = false;
	public bool networkSpawned = false;

	private int spawnCount = 0;
	private bool offscreen = false;

	void Awake()
	{
		// Starts as off screen, so with `disableOffscreen` nothing spawns before the first
		// visibility callback.
		offscreen = true;
	}

	private void OnEnable()
	{
		// Each enable restarts the count, so `maxCount` applies per enable.
		spawnCount = 0;

		StartCoroutine ("SpawnerCoroutine");
	}
	
	private void OnDisable()
	{
		StopCoroutine ("SpawnerCoroutine");	
	}

	private void OnBecameVisible()
	{
		offscreen = false;
	}

	void OnBecameInvisible()
	{
		offscreen = true;
	}

	private void SpawnPrefab()
	{
		if (networkSpawned && !NetManager.shared.IsServer ()) {
			return;
		}

		// Pooled spawning needs the shared pool; without it the spawn is skipped and not counted.
		if (!networkSpawned && ObjectPool.shared == null) {
			return;
		}

		Vector3 worldPoint = Vector3.zero;

		if (freeSpacesOnly) 
		{
			worldPoint = CommonSceneController.shared.mapInformation.GetRandomNonBlocker();
		}
		else
		{
			// Offsets are relative to this object when `worldSpace` is set, and to the origin
			// otherwise. z is fixed at 1.
			worldPoint = new Vector3 ((worldSpace ? transform.position.x : 0f) + Random.Range (minRange.x, maxRange.x), (worldSpace ? transform.position.y : 0f) + Random.Range (minRange.y, maxRange.y), 1f);
		}

		if (snapToGrid)
            worldPoint = worldPoint.Round();

		GameObject prefabObject = null;
		if (networkSpawned) 
		{
			prefabObject = GameObject.Instantiate (prefab, worldPoint, Quaternion.identity);
			NetworkServer.Spawn (prefabObject);
		}
		else
		{
			prefabObject = ObjectPool.shared.GetPooledObject (prefab);
			if (prefabObject == null) {
				// An empty pool skips this spawn without counting it.
				return;
			}

			prefabObject.transform.position = worldPoint;
			prefabObject.SetActive(true);
		}



		if (worldSpace)
		{
			prefabObject.transform.parent = CommonSceneController.shared.effectsContainer.transform;
		}

		float scale = Random.Range (scaleRange.x, scaleRange.y);
		prefabObject.transform.localScale = new Vector3 (scale, scale, prefabObject.transform.localScale.z);

		float rotation = Random.Range (rotationRange.x, rotationRange.y);
		prefabObject.transform.eulerAngles = new Vector3 (0f, 0f, rotation);

		// Counts only spawns that produced an object.
		spawnCount++;
	}

	private IEnumerator SpawnerCoroutine()
	{
		while (true) 
		{
			if ((disableOffscreen && offscreen) || (GameState.shared != null && GameState.shared.paused)) 
			{
				yield return null;
				continue;
			}

			if (maxCount > 0 && spawnCount >= maxCount) 
			{
				break;
			}

			if (duringMatchState != MatchState.Any && MatchSceneController.shared != null && duringMatchState != MatchSceneController.shared.matchState) 
			{
				yield return null;
				continue;
			}

			// Rolled once per pass. With `chance` 0.1 and `timeRange` (1,3), each 1–3 s wait ends
			// in a 10% spawn roll.
			if (Random.value < chance) 
			{
		        SpawnPrefab ();
			}

			if (timeRange.x > 0f || timeRange.y > 0f) 
			{
				yield return new WaitForSeconds (Random.Range (timeRange.x, timeRange.y));
			} 
			else 
			{
				yield return new WaitForEndOfFrame ();
			}
		}
	}
}

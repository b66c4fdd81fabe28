/*
 * Spawn point tiles register in a shared static list during Awake, and each registration re-sorts
 * that list and assigns player indices by sort position. In Start, a point holding an index waits
 * for all clients, makes sure a player record exists, then spawns the player object with that
 * player's connection authority and destroys the tile. The shared list and counter reset once
 * every registered point has run Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;

public class Tile_SpawnPoint : Tile 
{
	[Header("Player Settings")]
	public GameObject playerObject;
	public bool forceBot;

	[HideInInspector] public QUAMEBEX.PlayerIndex playerIndex = QUAMEBEX.PlayerIndex.None;
	private static List<Tile_SpawnPoint> spawnPoints;
	/// <summary>
	/// Counts Start calls; Awake zeroes it, so it counts only points started after the last
	/// registration.
	/// </summary>
	private static int spawnPointsUsed;
	private GameObject playerInstance;
	private PlayerController playerController;
	private WaitForSeconds spawnWait;

	public override void Awake() 
	{
		base.Awake();

		spawnWait = new WaitForSeconds(0.1f);
		GetComponent<SpriteRenderer>().enabled = false;

		if(spawnPoints == null) { spawnPoints = new List<Tile_SpawnPoint>(); }
		spawnPointsUsed = 0;
		spawnPoints.Add(this);
		SortSpawnPoints();
	}

	public override void Start() 
	{
		base.Start();

		if(playerIndex != QUAMEBEX.PlayerIndex.None)
		{
			StartCoroutine("SpawnPlayerCoroutine");
		}

		spawnPointsUsed++;
		// Once every registered point has started, the list is emptied so a later set of points
		// begins fresh.
		if(spawnPointsUsed == spawnPoints.Count)
		{
			spawnPointsUsed  = 0;
			spawnPoints.Clear();
		}
	}

	private void SortSpawnPoints()
	{
		// Remote clients skip sorting, so their points keep index None and spawn nothing.
		if(NetManager.shared.IsRemoteClient()) { return; }

		List<Tile_SpawnPoint> sortedPoints = new List<Tile_SpawnPoint>();
		Tile_SpawnPoint lowestX = this;
		for(int i=0; i<spawnPoints.Count; i++)
		{
			// The start point has the lowest x+y; e.g. (1,2) with sum 3 beats (0,4) with sum 4.
			if(spawnPoints[i].transform.position.x+spawnPoints[i].transform.position.y < lowestX.transform.position.x+lowestX.transform.position.y)
			{
				lowestX = spawnPoints[i];
			}
		}
		sortedPoints.Add(lowestX);

		Tile_SpawnPoint nextClosest = lowestX;
		while(sortedPoints.Count < spawnPoints.Count)
		{
			for(int i=0; i<spawnPoints.Count; i++)
			{
				if(sortedPoints.Contains(spawnPoints[i])) { continue; }

				// Each pass keeps the unsorted point farthest from the last added one, with ties
				// going to the later list entry.
				if(Vector3.Distance(spawnPoints[i].transform.position, sortedPoints.Last().transform.position) 
				   >= Vector3.Distance(nextClosest.transform.position, sortedPoints.Last().transform.position))
				{
					nextClosest = spawnPoints[i];
				}
			}
			sortedPoints.Add(nextClosest);
		}
		for(int i=0; i<sortedPoints.Count; i++)
		{
			// A point takes its sort position as index, replaced by the GameState player at that
			// position, or None when fewer players exist.
			sortedPoints[i].playerIndex = (QUAMEBEX.PlayerIndex)i;

			if(GameState.shared != null)
			{
				if(GameState.shared.players.Count > i)
				{
					sortedPoints[i].playerIndex = GameState.shared.players[i].playerIndex;
				}
				else if(GameState.shared.players.Count > 0)
				{
					sortedPoints[i].playerIndex = QUAMEBEX.PlayerIndex.None;
				}
			}
		}

		spawnPoints = sortedPoints;
	}
	
	
	IEnumerator SpawnPlayerCoroutine() 
	{
		// Polls every 0.1 seconds until all clients report ready.
		while(!NetManager.shared.AllClientsReady())
		{
			yield return spawnWait;
		}

		SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
		if(player == null) 
		{
			GameState.shared.AddPlayer(playerIndex, forceBot ? QUAMEBEX.SIGPlayerType.Bot : QUAMEBEX.SIGPlayerType.Local, NetManager.shared.GUIDForLocalConnection());

			// AddPlayer's record may appear late, so this checks again each frame.
			while(player == null) 
			{
				yield return new WaitForEndOfFrame();
				player = GameState.shared.PlayerForIndex(playerIndex);
				ControllerManager.shared.Reset();
			}
		}

		playerInstance = Instantiate(playerObject, transform.position, Quaternion.identity);
		playerController = playerInstance.GetComponent<PlayerController>();
		playerController.NetworkplayerIndex = playerIndex;
		playerController.NetworkspawnPosition = transform.position;

		NetManager.shared.SpawnWithClientAuthority(playerInstance, player.connectionGUID);
		NetManager.shared.DestroyGameObject(gameObject);
	}
}

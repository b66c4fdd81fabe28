/*
 * After all players are created, spawns a breath effect at each living player who has stood still
 * longer than idleTime, at most once per breathInterval.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using QUAMEBEX;

[RequireComponent(typeof(EffectSpawner))]
public class ColdBreath : MonoBehaviour
{
	public float idleTime = 5f;
	public float breathInterval = 2f;

	private bool initialized;
	private PlayerController[] playerControllers;
	private float[] lastBreathTimes;
	private int index;
	private int count;

	private EffectSpawner effectSpawner;

	private void Awake()
	{
		effectSpawner = GetComponent<EffectSpawner>();

		EventManager.shared.StartListening(this, Notifications.AllPlayersCreatedEvent, AllPlayersCreatedEvent);
	}

	private void AllPlayersCreatedEvent(Hashtable data)
	{
		initialized = true;

		// Takes a snapshot of the controllers; players created later are not tracked.
		playerControllers = GameState.shared.players.Select(p => p.playerController).ToArray();
		count = playerControllers.Length;
		lastBreathTimes = new float[count];
		for(index = 0; index < count; index += 1)
		{
			lastBreathTimes[index] = 0f;
		}
	}

	private void Update()
	{
		if(!initialized)
		{
			return;
		}

		// For example, with breathInterval 2 and a last breath at 10, the next breath needs
		// Time.time above 12 as well as stillTime above idleTime.
		for(index = 0; index < count; index += 1)
		{
			// Player alive, idle and interval has passed since last breath?
			if(playerControllers[index] != null &&
				!playerControllers[index].mortality.dead &&
				playerControllers[index].stillTime > idleTime &&
				Time.time - breathInterval > lastBreathTimes[index])
			{
				lastBreathTimes[index] = Time.time;
				// Passes the body sprite's flipX so the effect faces the same way as the player.
				effectSpawner.Spawn("breath", Color.white, playerControllers[index].transform.position, playerControllers[index].bodySprite.flipX);
			}
		}
	}
}

/*
 * Keeps a list of living players and, when following is on, eases this object toward their average
 * position on each physics step. The list is filled from player-tagged objects in OnEnable and
 * emptied in OnDisable. Between those points, spawn and kill notifications registered once in
 * Awake keep it current. The z coordinate stays at the depth the object had in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraEffects : MonoBehaviour {

	//--------------------------------------------------------------
	// Public

	public bool followsPlayers 								= false;

	//--------------------------------------------------------------
	// Private

		private Vector3 originalPosition;

		/// <summary>
		/// Controllers currently counted in the average position.
		/// </summary>
		private List<PlayerController> players;

	//--------------------------------------------------------------
	// Awake
	private void Awake()
	{
		originalPosition										= transform.position;
		players													= new List<PlayerController>();

		EventManager.shared.StartListening(this, Notifications.PlayerSpawnedEvent, PlayerSpawnedEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent);
	}

	private void OnEnable() {
		GameObject[] playerTaggedObjects							= GameObject.FindGameObjectsWithTag(Constants.Tag_Player);

        foreach(GameObject playerTagObject in playerTaggedObjects)
        {
			PlayerController playerController					= playerTagObject.GetComponent<PlayerController>();

			if(playerController != null && !playerController.mortality.dead)
			{
				players.Add(playerController);
			}
		}
	}

	private void OnDisable() {
		players.Clear();
	}

	public void PlayerSpawnedEvent(Hashtable data)
    {
		// The payload must carry the controller under the key "playerController". An entry of
		// another type makes the cast throw.
		PlayerController playerController						= (PlayerController)data["playerController"];

		if (!playerController.mortality.dead && !players.Contains(playerController))
		{
			players.Add(playerController);
		}
	}
	public void PlayerKilledEvent(Hashtable data)
    {
		PlayerController playerController						= (PlayerController)data["playerController"];
		
		// A player that is not in the list is ignored.
		if (players.Contains(playerController))
		{
			players.Remove(playerController);
		}
	}

	//--------------------------------------------------------------
	// FixedUpdate
	void FixedUpdate ()
	{
		// Players at (2, 0) and (-4, 6) average to (-1, 3). The object then covers 10% of the
		// remaining distance on each step, so it approaches that point gradually instead of
		// snapping to it.
		if (followsPlayers && players.Count > 0)
		{
			Vector3 newPosition									= new Vector3(0.0f, 0.0f, originalPosition.z);
			foreach(PlayerController player in players)
			{
				newPosition										+= player.transform.position;
			}

			newPosition											/= players.Count;
			// The sum started from the original z and added every player's z before the division,
			// so z is put back here.
			newPosition.z										= originalPosition.z;
			// Only the z of this field is read later, so overwriting it with the target leaves the
			// depth unchanged.
			originalPosition									= newPosition;

			transform.position									= Vector3.Lerp(transform.position, newPosition, 0.1f);
		}
	}
}

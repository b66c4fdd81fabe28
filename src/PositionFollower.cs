/*
 * Each frame, places the object at `parent`'s position plus `offset`. It stops following when
 * disabled, or when a ghost-toggle event turns off the ghost of the player it follows; in that
 * case it also moves itself off screen.
 */
using UnityEngine;
using System.Collections;

public class PositionFollower : MonoBehaviour 
{
	public GameObject parent = null;
	public Vector3 offset = Vector3.zero;

	private void Awake()
	{
		EventManager.shared.StartListening(this, Notifications.GhostToggledEvent, GhostToggledEvent);
	}

	private void OnDisable()
	{
		parent = null;
	}

	public void Update()
	{
		if (parent == null)
		{
			return;
		}

		transform.position = parent.transform.position + offset;
	}

	private void GhostToggledEvent(Hashtable data)
	{
		bool ghostEnabled = (bool)data ["ghostEnabled"];
		if (!ghostEnabled)
		{
			PlayerController playerController = (PlayerController)data ["playerController"];
			if(playerController.gameObject == parent)
			{
				parent = null;
				Tools.MoveOffscreen (gameObject);
			}
		}
	}
}

/*
 * While an owner is set, copies velocityMultiplier onto that player's external multiplier every
 * frame. The owner is cleared when this component is disabled or when that player's ghost mode is
 * turned off.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using Rewired;
using MEC;
using Coroutine = MEC.Timing;


public class VelocityEffector : MonoBehaviour
{
	public PlayerController owner;
	public float velocityMultiplier = 1f;
	
	private void Awake()
	{
		EventManager.shared.StartListening(this, Notifications.GhostToggledEvent, GhostToggledEvent);
	}
	
	private void OnDisable()
	{
		owner = null;
	}
	
	public void Update ()
	{
		// No player is currently on it, exit
		if (owner == null) return;
		
		owner.externalVelocityMultiplier = velocityMultiplier;
	}
	
	
	private void GhostToggledEvent(Hashtable data)
	{
		// Release an owner
		var ghostEnabled = (bool)data["ghostEnabled"];
		// Only ghost mode being turned off releases the owner.
		if (ghostEnabled) return;
		
		var playerController = (PlayerController)data["playerController"];
		if (playerController == owner)
		{
			owner = null;
		}
	}
}

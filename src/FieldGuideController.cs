/*
 * Runs the field guide scene: on start it resets the network host and marks it ready when the
 * reset event arrives. UI calls move two camera waypointers together, clear meteors or switch a
 * blizzard. Releasing Cancel returns to the title scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class FieldGuideController : MenuController
{
	public CanvasGroup menuCanvas;
	
	public CameraWaypointer waypointer;
	public CameraWaypointer alternateWaypointer;
	
	public GameObject blizzardObject;

	#region Setup & Shutdown
	
	public override void Awake()
	{
		base.Awake();
		
		EventManager.shared.StartListening(this, Notifications.NetHostResetEvent, NetHostResetEvent);
	}
	
	private void Start()
	{
		NetManager.shared.ResetHost();
	}
	
	private void NetHostResetEvent(Hashtable data)
	{
		NetManager.shared.Ready();
	}
	
	#endregion
	
	#region Update & Input
	
	private void Update()
	{
		HandleInput();
	}
	
	private void HandleInput()
	{
		if (ControllerManager.shared.WasReleasedByAnyone("Cancel"))
		{
			Back();
		}
	}
	
	#endregion
	
	#region Custom Methods
	
	public void ShowSet(string setID)
	{
		waypointer.MoveToWaypoint(setID);
		// Both waypointers use the same setID, so each needs a waypoint with that key.
		alternateWaypointer.MoveToWaypoint(setID);
	}
	
	public void OffscreenMeteors()
	{
		// Every Meteor currently in the scene is destroyed, not just the visible ones.
		Meteor[] meteors = FindObjectsOfType<Meteor>();
		for (int i = meteors.Length - 1; i >= 0; i--)
		{
			Destroy(meteors[i].gameObject);
		}
	}
	
	public void ToggleBlizzard(bool isOn)
	{
		if (isOn)
		{
			blizzardObject.GetComponent<Blizzard>().StartBlizzard();
		}
		else
		{
			blizzardObject.GetComponent<Blizzard>().StopBlizzardInstantly(5f);
		}
	}
	
	#endregion
	
	#region State Controls
	
	public void Back()
	{
		// The menu stops taking clicks while the scene change is under way.
		menuCanvas.interactable = false;
		SetNextScene("TitleScene");
	}
	
	#endregion
}

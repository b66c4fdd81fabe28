/*
 * Moves a camera to a named position from an editable list with one eased tween, optionally
 * forcing a fixed z. New named positions can be appended at runtime.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

using DG.Tweening;
using QUAMEBEX;

public class CameraWaypointer : MonoBehaviour
{
    //--------------------------------------------------------------
    // Public

	public bool useCustomZ 									= false;
	public float customZ 									= 0.0f;

	public float transitionTime 							= 0.25f;

    public Camera waypointCamera;
    public KeyPosition[] waypoints;

	//--------------------------------------------------------------
	// MoveToWaypoint
    public void MoveToWaypoint(string waypointID)
	{
		// An unknown ID returns without moving. When keys are duplicated, the first match wins.
		if (waypoints.Where(sp => sp.key == waypointID).Count() <= 0) return;

		Vector3 waypoint 									= waypoints.Where(sp => sp.key == waypointID).First().position;
		
		waypoint.z 											= useCustomZ ? customZ : waypoint.z;

		// Killing by an id unique to this component stops any earlier move, so two moves never
		// pull on the position at once.
		DOTween.Kill("waypointCamera_" + GetInstanceID());
		DOTween.To(()=> waypointCamera.transform.position, x=> waypointCamera.transform.position = x, waypoint, transitionTime).SetEase(Ease.OutCubic).SetId("waypointCamera_" + GetInstanceID());
	}
	public void AddWayPoint(KeyPosition newKeyPosition)
	{
		List<KeyPosition> newPositions						= new List<KeyPosition>(waypoints);
		newPositions.Add(newKeyPosition);

		// The array is rebuilt with one extra element. Duplicate keys are not rejected.
		waypoints 											= newPositions.ToArray();
	}
}

/*
 * Moves the object every frame in one of three inspector-chosen modes: no motion, a circle around
 * the position it had in Awake, or a fixed step per frame.
 */
using UnityEngine;

public class ConstantMotion : MonoBehaviour {

	//--------------------------------------------------------------
	// Public

    public ConstantMotionType motionType                    = ConstantMotionType.None;

	public float radius 									= 1.0f;
	public Vector2 linear 									= Vector2.zero;
	public float speed 										= 1.0f;

	//--------------------------------------------------------------
	// Private

	private	Vector3 originalPosition;

	//--------------------------------------------------------------
	// Awake
	void Awake ()
	{
		originalPosition										= transform.position;
	}

	//--------------------------------------------------------------
	// Update
	void Update ()
	{
		switch(motionType)
		{
			case ConstantMotionType.None: break;
			case ConstantMotionType.Circular:
				{
					// Sin on x and Cos on y start the object at the top of the circle, (x, y +
					// radius), and trace it clockwise. Speed is in radians per second, so speed 1
					// takes about 6.28 seconds per lap.
					transform.position							= new Vector3(originalPosition.x + Mathf.Sin(Time.time * speed) * radius, originalPosition.y + Mathf.Cos(Time.time * speed) * radius, originalPosition.z);
				}
			break;
			case ConstantMotionType.Linear:
				{
					// The offset is added once per frame with no time scaling, so linear (0.1, 0)
					// at 60 frames per second covers 6 units per second.
					transform.position							= new Vector3(transform.position.x + linear.x, transform.position.y + linear.y, transform.position.z);
				}
			break;
		}
	}
}

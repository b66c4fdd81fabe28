/*
 * Fires a configured trigger on an animator each time the chosen notification reaches the listener
 * registered in Awake.
 */
using UnityEngine;
using System.Collections;

public class AnimationOnEvent : MonoBehaviour 
{
	public Notifications notification;
	public string trigger;
	public Animator animator;

	void Awake()
	{
		EventManager.shared.StartListening(this, notification, Listener);
	}

	void Listener(Hashtable data)
	{
		animator.SetTrigger(trigger);
	}
}

/*
 * Turns a list of objects on while this renderer is seen and off while it is not, firing a
 * matching event each time.
 */
using UnityEngine;
using UnityEngine.Events;

public class OffscreenDisabler : MonoBehaviour 
{
	public GameObject[] objectsToToggle = null;
	public UnityEvent offscreenEvent = null;
	public UnityEvent onscreenEvent = null;

	private void Awake()
	{
		// Starts in the hidden state: the objects are inactive and `offscreenEvent` fires once,
		// until the first visibility callback.
		OnBecameInvisible ();
	}

	void OnBecameVisible()
	{
		for (int i = 0; i < objectsToToggle.Length; i++) 
		{
			objectsToToggle [i].SetActive (true);
		}

		onscreenEvent.Invoke ();
	}

	void OnBecameInvisible()
	{
		for (int i = 0; i < objectsToToggle.Length; i++) 
		{
			objectsToToggle [i].SetActive (false);
		}

		offscreenEvent.Invoke ();
	}
}

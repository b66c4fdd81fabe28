/*
 * Staggers enabling of behaviours. At Start each listed component is switched off, then switched
 * back on after its own delay, with all delays counting from the same moment.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class TimedComponent
{
	public MonoBehaviour component;
	public float delayTime;
}

public class ComponentTiming : MonoBehaviour
{
	//--------------------------------------------------------------
	// Public

	public TimedComponent[] timedComponents;

	//--------------------------------------------------------------
	// Start
	void Start ()
	{
		for(int i = 0; i < timedComponents.Length; i++)
		{
			StartCoroutine(TimeComponent(timedComponents[i]));
		}
	}

	private IEnumerator TimeComponent(TimedComponent timedComponent)
	{
		// A component that was already disabled is still enabled once its delay ends.
		timedComponent.component.enabled = false;

		yield return new WaitForSeconds(timedComponent.delayTime);

		timedComponent.component.enabled = true;
	}
}

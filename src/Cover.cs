/*
 * Reports its enable and disable to Tools and does nothing else.
 */
using UnityEngine;
using QUAMEBEX;

public class Cover : MonoBehaviour
{
	private void OnEnable()
	{
		Tools.EnabledEvent(this);
	}

	private void OnDisable()
	{
		Tools.DisabledEvent(this);
	}
}

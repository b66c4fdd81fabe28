/*
 * Switches the texture behind this `Text` to point filtering when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class PointFilteredText : MonoBehaviour 
{
	private void Start()
	{
		GetComponent<Text> ().mainTexture.filterMode = FilterMode.Point;
	}
}

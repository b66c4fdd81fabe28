/*
 * Holds one flag, `navmapIgnores`, for other code to read.
 */
using UnityEngine;

public class ObjectFlags : MonoBehaviour 
{
	public bool navmapIgnores = false;
}

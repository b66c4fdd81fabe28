/*
 * Keeps its object alive across scene loads. After each load, objects tagged as managers are
 * compared by creation time and newer duplicates are removed, so the earliest survives.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/* Persistence.cs
 * 
 * Put this on any GameObject that you want to persist after a scene load/unload
 */

public class Persistence : MonoBehaviour 
{
	[HideInInspector]
	public float timeCreated = 0f;
	public bool destroyIdenticals = true;

	private void Awake()
	{
		SceneManager.sceneLoaded += SceneLoaded;

		timeCreated = Time.time;

		DontDestroyOnLoad (transform.gameObject);
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= SceneLoaded;
	}

	private void SceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (destroyIdenticals) 
		{
			GameObject[] managers = GameObject.FindGameObjectsWithTag (Constants.Tag_Managers);
			// Every surviving copy runs this, but only removes copies created strictly later than
			// itself. Two objects created at the same time therefore both remain.
			for (int i = managers.Length - 1; i >= 0; i--) 
			{
				Persistence persistence = managers [i].GetComponent<Persistence> ();
				if (persistence != null && persistence.timeCreated > timeCreated) 
				{
					DestroyImmediate (managers[i]);
				}
			}
		}
	}
}

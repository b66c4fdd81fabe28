/*
 * Creates the prefab only if no object already carries the prefab's tag, then removes its own
 * object in both cases.
 */
using UnityEngine;

public class SingleInstanceSpawner : MonoBehaviour
{
    public GameObject prefab;

    private void Awake()
    {
        if(GameObject.FindWithTag(prefab.tag) == null)
        {
            Instantiate(prefab);
        }

        Destroy(gameObject);
    }
}

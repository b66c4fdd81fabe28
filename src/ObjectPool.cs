/*
 * Reuses instances, with one list per prefab, where an inactive instance counts as free.
 * GetPooledObject returns the first inactive instance, or creates one under the pool; it stays
 * inactive until the caller activates it. UnSpawnObject deactivates pooled instances and puts them
 * back under the pool, and destroys anything else. Each non-additive scene load sends every active
 * instance back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// Reuses instances of often spawned prefabs (projectiles, effects). Instances live under the pool,
// inactive while unused; GetPooledObject hands one out inactive (the caller places and activates it)
// and makes a new one when all are in use.
public class ObjectPool : MonoBehaviour
{
    public static ObjectPool shared;

    /// <summary>
    /// It jumps straight to 1 in Initialize; nothing here reports partial progress.
    /// </summary>
    public float loadingProgress = 0.0f;

    /// <summary>
    /// Keyed by the prefab asset; each list holds that prefab's instances, whether active or not.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();
    bool initialized;

    void Awake()
    {
        if (shared == null) {
            shared = this;
            SceneManager.sceneLoaded += SceneLoaded;
        } else if (shared != this) {
            Destroy(gameObject);
        }
    }

    public void Initialize()
    {
        // Later calls return early, so ObjectsPooledEvent is raised once.
        if (initialized) {
            return;
        }
        initialized = true;
        loadingProgress = 1.0f;
        EventManager.shared.TriggerEvent(Notifications.ObjectsPooledEvent);
    }

    public GameObject GetPooledObject(GameObject prefab)
    {
        if (prefab == null) {
            return null;
        }
        List<GameObject> pool = PoolFor(prefab);
        for (int i = 0; i < pool.Count; i++) {
            // The returned instance stays in the list and inactive, so until the caller activates
            // it, the next call returns the same one.
            if (!pool[i].activeSelf) {
                return pool[i];
            }
        }
        return CreateInstance(prefab);
    }

    public void UnSpawnObject(GameObject instance)
    {
        if (instance == null) {
            return;
        }
        foreach (List<GameObject> pool in pools.Values) {
            if (pool.Contains(instance)) {
                instance.SetActive(false);
                // Back under the pool, where CreateInstance first placed it.
                instance.transform.SetParent(transform);
                return;
            }
        }
        // Objects that are in no pool are destroyed instead, so callers can pass any instance.
        Destroy(instance);
    }

    GameObject CreateInstance(GameObject prefab)
    {
        GameObject instance = Instantiate(prefab);
        // Removes the "(Clone)" suffix that Instantiate adds to the name.
        instance.name = prefab.name;
        instance.transform.SetParent(transform);
        // Created inactive, so GetPooledObject's check treats it as free.
        instance.SetActive(false);
        PoolFor(prefab).Add(instance);
        return instance;
    }

    List<GameObject> PoolFor(GameObject prefab)
    {
        List<GameObject> pool;
        if (!pools.TryGetValue(prefab, out pool)) {
            pool = new List<GameObject>();
            pools.Add(prefab, pool);
        }
        // Destroyed Unity objects compare equal to null, so entries destroyed elsewhere drop out
        // whenever a list is read.
        pool.RemoveAll(instance => instance == null);
        return pool;
    }

    // Whatever the last scene was using comes back to the pool.
    void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // An additive load keeps the current scene, so its instances stay in use.
        if (mode == LoadSceneMode.Additive) {
            return;
        }
        foreach (List<GameObject> pool in pools.Values) {
            pool.RemoveAll(instance => instance == null);
            foreach (GameObject instance in pool) {
                if (instance.activeSelf) {
                    // UnSpawnObject changes only the parent and active state, never the list being
                    // iterated.
                    UnSpawnObject(instance);
                }
            }
        }
    }
}

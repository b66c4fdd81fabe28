using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// Reuses instances of often spawned prefabs (projectiles, effects). Instances live under the pool,
// inactive while unused; GetPooledObject hands one out inactive (the caller places and activates it)
// and makes a new one when all are in use. Initialize pre-makes pooledAmount of each pooledObjects prefab.
public class ObjectPool : MonoBehaviour
{
    public static ObjectPool shared;

    public GameObject[] pooledObjects = new GameObject[0];
    public int pooledAmount = 5;
    public float loadingProgress = 0.0f;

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
        if (initialized) {
            return;
        }
        initialized = true;
        StartCoroutine(InitializeCoroutine());
    }

    public GameObject GetPooledObject(GameObject prefab)
    {
        if (prefab == null) {
            return null;
        }
        List<GameObject> pool = PoolFor(prefab);
        for (int i = 0; i < pool.Count; i++) {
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
                instance.transform.SetParent(transform);
                return;
            }
        }
        Destroy(instance);
    }

    IEnumerator InitializeCoroutine()
    {
        int total = pooledObjects.Length * pooledAmount;
        int created = 0;
        for (int i = 0; i < pooledObjects.Length; i++) {
            for (int j = PoolFor(pooledObjects[i]).Count; j < pooledAmount; j++) {
                CreateInstance(pooledObjects[i]);
                created++;
            }
            loadingProgress = total > 0 ? (float)((i + 1) * pooledAmount) / total : 1f;
            yield return null;
        }
        loadingProgress = 1.0f;
        DebugManager.LOG_POOL("{0} objects pooled", created);
        EventManager.shared.TriggerEvent(Notifications.ObjectsPooledEvent);
    }

    GameObject CreateInstance(GameObject prefab)
    {
        GameObject instance = Instantiate(prefab);
        instance.name = prefab.name;
        instance.transform.SetParent(transform);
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
        pool.RemoveAll(instance => instance == null);
        return pool;
    }

    // Whatever the last scene was using comes back to the pool.
    void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Additive) {
            return;
        }
        foreach (List<GameObject> pool in pools.Values) {
            pool.RemoveAll(instance => instance == null);
            foreach (GameObject instance in pool) {
                if (instance.activeSelf) {
                    UnSpawnObject(instance);
                }
            }
        }
    }
}

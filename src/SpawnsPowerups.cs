/*
 * Gives a dying object a small chance to drop a powerup that has not already dropped since the
 * last reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpawnsPowerups : MonoBehaviour
{
    /// <summary>
    /// This list is static, so all instances share one record of dropped prefabs. Each Awake
    /// replaces it, and each OnEnable or map reset empties it.
    /// </summary>
    private static List<GameObject> spawnedObjects;

    private Mortality mortality;
    private float spawnChance = 0.05f;

    private void Awake()
    {
        mortality = gameObject.GetComponentInParent<Mortality>();

        spawnedObjects = new List<GameObject>();
    }

    private void OnEnable()
    {
        mortality.OnDeath += OnDeath;
        EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
        spawnedObjects.Clear();
    }

    private void OnDisable()
    {
        mortality.OnDeath -= OnDeath;
    }

    public void MapResetEvent(Hashtable data)
    {
        spawnedObjects.Clear();
    }

    void OnDeath()
    {
        if(Random.value <= spawnChance && DataManager.shared != null)
        {
            // Once as many prefabs have dropped as are listed, nothing more drops. The loop below
            // keeps drawing until it picks a prefab not yet recorded.
            if(spawnedObjects.Count >= DataManager.shared.powerups.Count)
            {
                return;
            }

            GameObject spawnPrefab = null;

            do
            {
                spawnPrefab = DataManager.shared.powerups[Random.Range(0, DataManager.shared.powerups.Count)];
            }
            while(spawnedObjects.Contains(spawnPrefab));

            spawnedObjects.Add(spawnPrefab);
            Instantiate(spawnPrefab, transform.position, Quaternion.identity);
        }
    }
}

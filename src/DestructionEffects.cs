/*
 * Spawns pooled debris around a point. For each configured entry it picks a random count and plays
 * the entry's sound once if the count is positive. For each piece it takes a random prefab from
 * the pool, tints, places, scales, mirrors and rotates it, and gives any Rigidbody2D an impulse
 * equal to the piece's offset from the point.
 */
using UnityEngine;

using System;

[System.Serializable]
public class DestructionEffect
{
    /// <summary>
    /// Entries with an empty array are skipped entirely, sound included.
    /// </summary>
    public GameObject[] effectObjects;

    public float minMagnitude;
    public float maxMagnitude                   = 1.0f;

    /// <summary>
    /// Scales the vertical magnitude range to give an elliptical spread. With 0.5 and magnitudes
    /// from 0 to 1, y offsets reach at most 0.5 while x offsets reach 1.
    /// </summary>
    public float ellipseFactor                  = 0.5f;

    public Color colorTint 						= Color.white;

    public int minCount                         = 1;
    public int maxCount                         = 1;

    /// <summary>
    /// Not a range: each piece gets exactly minScale or maxScale with equal odds, multiplied onto
    /// the prefab's own scale.
    /// </summary>
    public float minScale                       = 0.5f;
    public float maxScale                       = 1.0f;

    public Vector2 rotationRange                = Vector2.zero;

    public AudioEvent audioEvent;
}

public class DestructionEffects : MonoBehaviour {

    public DestructionEffect[] destructionEffects;

    public void SpawnEffects(Vector3 position)
    {
        // Do Destruction Effect
        foreach(DestructionEffect destructionEffect in destructionEffects)
        {
            if(destructionEffect.effectObjects.Length > 0)
            {
                float scale;

                float randomAngle;
                float randomX;
                float randomY;

                // The integer Random.Range excludes its upper bound, so the + 1 makes maxCount
                // reachable. Counts of 1 and 3 give 1, 2 or 3 pieces.
                int spawnCount                      = UnityEngine.Random.Range(destructionEffect.minCount, destructionEffect.maxCount + 1);

                // The sound plays once per entry, not once per piece, even if the pool later
                // returns nothing.
                if(spawnCount > 0)
                {
                    AudioManager.Play(destructionEffect.audioEvent, position);
                }

                GameObject destructionEffectObject 	= null;
                GameObject spawnObject 				= null;
                
                for(int i = 0; i < spawnCount; i++)
                {
                    destructionEffectObject         = destructionEffect.effectObjects[UnityEngine.Random.Range(0, destructionEffect.effectObjects.Length)];
                    spawnObject                     = ObjectPool.shared.GetPooledObject(destructionEffectObject);

                    // A null from the pool skips this piece only, and the loop continues.
                    if(spawnObject == null) continue;

                    SpriteRenderer spriteRenderer   = spawnObject.GetComponent<SpriteRenderer>();
                    if(spriteRenderer != null)
                    {
                        spriteRenderer.color        = destructionEffect.colorTint;
                    }

                    spawnObject.SetActive(true);

                    randomAngle                     = UnityEngine.Random.value * Mathf.PI * 2;

                    // Each axis draws its own magnitude, and Abs plus an independent random sign
                    // chooses the quadrant. For example, angle π/6 with magnitudes 1 and 0.5 gives
                    // x = ±0.5 and y = ±0.433.
                    randomX                         = Mathf.Abs(Mathf.Sin(randomAngle) * UnityEngine.Random.Range(destructionEffect.minMagnitude, destructionEffect.maxMagnitude)) * (UnityEngine.Random.value < 0.5f ? -1 : 1);
                    randomY                         = Mathf.Abs(Mathf.Cos(randomAngle) * UnityEngine.Random.Range(destructionEffect.minMagnitude * destructionEffect.ellipseFactor, destructionEffect.maxMagnitude * destructionEffect.ellipseFactor)) * (UnityEngine.Random.value < 0.5f ? -1 : 1);

                    spawnObject.transform.position  = new Vector3(position.x + randomX, position.y + randomY, position.z);

                    scale                           = (UnityEngine.Random.value < 0.5f) ? destructionEffect.minScale : destructionEffect.maxScale;
                    spawnObject.transform.localScale= destructionEffectObject.transform.localScale * scale;

                    // Pieces placed left of the point are turned 180 degrees about y, which
                    // mirrors them.
                    float flip                      = (spawnObject.transform.position.x < position.x) ? 180.0f : 0.0f;
                    spawnObject.transform.eulerAngles= new Vector3(0.0f, flip, UnityEngine.Random.Range(destructionEffect.rotationRange.x, destructionEffect.rotationRange.y));

                    Rigidbody2D rigidBody           = spawnObject.GetComponent<Rigidbody2D>();
                    if(rigidBody != null)
                    {
                        // The impulse reuses the offset, so a piece placed 0.5 to the left also
                        // gets an impulse of 0.5 to the left.
                        rigidBody.AddForce(new Vector2(randomX, randomY), ForceMode2D.Impulse);
                    }
                }   
            }
        }
    }
}

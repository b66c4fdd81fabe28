/*
 * Spawns pooled visual effects looked up by tag, placing each copy at a random offset around a
 * location with a random uniform scale, an optional horizontal flip and a sprite tint. The three
 * short Spawn overloads supply the current transform position, Color.clear and no forced flip, and
 * all of them reach the four-argument Spawn. That method does nothing when no shared pool exists
 * or the tag has no effect. When the object is enabled, a non-empty onEnableTag triggers a spawn
 * at once.
 */
using UnityEngine;
using DG.Tweening;

public class EffectSpawner : MonoBehaviour
{
    public EffectToSpawn[] effects;
    public string onEnableTag = string.Empty;

    void OnEnable()
    {
        if (!string.IsNullOrEmpty(onEnableTag))
        {
            Spawn(onEnableTag);
        }
    }

    /// <summary>
    /// Linear search that returns the first entry whose tag matches exactly, or null; with
    /// duplicate tags, the later entries are never reached.
    /// </summary>
    public EffectToSpawn EffectForTag(string tag)
    {
        for (int i = 0; i < effects.Length; i++)
        {
            if (effects[i].tag == tag)
            {
                return effects[i];
            }
        }

        return null;
    }

    public void Spawn(string tag)
    {
        Spawn(tag, Color.clear, transform.position, false);
    }

    public void Spawn(string tag, Color colorTint)
    {
        Spawn(tag, colorTint, transform.position, false);
    }

    public void Spawn(string tag, Vector3 location)
    {
        Spawn(tag, Color.clear, location, false);
    }

    public void Spawn(string tag, Color colorTint, Vector3 location, bool forceFlip=false)
    {
        if (ObjectPool.shared == null)
        {
            return;
        }

        Vector3 spawnEulerAngles = Vector3.zero;
        EffectToSpawn effect = EffectForTag(tag);
        if (effect == null || effect.effect == null)
        {
            return;
        }

        for (int i = 0; i < effect.count; i++)
        {
            // A null from the pool skips only this copy, and the loop goes on for the remaining
            // count.
            GameObject spawnedObject = ObjectPool.shared.GetPooledObject(effect.effect);
            if (spawnedObject == null)
            {
                continue;
            }

            spawnedObject.SetActive(true);
            // Random offsets apply only to x and y, and z comes from location; for example, xRange
            // (-0.5, 0.5) at x = 3 gives an x between 2.5 and 3.5.
            spawnedObject.transform.position = new Vector3(location.x + UnityEngine.Random.Range(effect.xRange.x, effect.xRange.y), location.y + UnityEngine.Random.Range(effect.yRange.x, effect.yRange.y), location.z);
            float sizeValue = UnityEngine.Random.Range(effect.sizeRange.x, effect.sizeRange.y);
            // One random value scales both x and y, which keeps the aspect ratio, and the z scale
            // is left as it was.
            spawnedObject.transform.localScale = new Vector3(sizeValue, sizeValue, spawnedObject.transform.localScale.z);
            // A y rotation of 180 mirrors the effect; forceFlip always flips it, and randomFlip
            // flips it about half the time.
            spawnEulerAngles.y = (effect.randomFlip && UnityEngine.Random.value < 0.5f) || forceFlip ? 180f : 0f;
            spawnedObject.transform.eulerAngles = spawnEulerAngles;

            SpriteRenderer[] spriteRenderers = spawnedObject.GetComponentsInChildren<SpriteRenderer>();
            for (int j = 0; j < spriteRenderers.Length; j++)
            {
                // A Color.clear argument means the effect's own tint is used, so a fully
                // transparent tint can't be requested directly.
                spriteRenderers[j].color = colorTint == Color.clear ? effect.colorTint : colorTint;
            }
        }
    }
}

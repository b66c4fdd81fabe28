/*
 * Hides the assigned sprite renderer on Awake when hideSpriteOnAwake is set; the object itself
 * stays active.
 */
using UnityEngine;

public class HidesSprite : MonoBehaviour
{
    public SpriteRenderer spriteRenderer = null;
    public bool hideSpriteOnAwake = true;

	void Awake()
	{
        if(hideSpriteOnAwake && spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }
    }
}

/*
 * Flashes a sprite by setting the "_BrightnessAmount" float on its material from a coroutine,
 * alternating high brightness with a dimmer or black value for a set number of cycles. On its
 * first call, Flash records the renderer's shared and instance materials, then cancels any flash
 * in progress and starts a new one. StopFlashing restores the material chosen by returnMaterial,
 * and it also runs when the object is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Flasher : MonoBehaviour
{
	public int flashCount = 5;
	public float flashTime = 0.02f;
	public bool flashToBlack = false;

	public SpriteRenderer spriteRenderer = null;
	public ReturnMaterial returnMaterial;

    private Material startingMaterial = null;
    private Material sharedMaterial = null;
    private bool materialsAssigned = false;
	/// <summary>
	/// Built once in Awake, so later changes to flashTime don't change the wait.
	/// </summary>
	private WaitForSeconds flashTimeWait;

	[HideInInspector]
	public float brightness
	{
		get { return spriteRenderer.material.GetFloat("_BrightnessAmount"); }
		set { spriteRenderer.material.SetFloat("_BrightnessAmount", value); }
	}

	void Awake()
	{
		flashTimeWait = new WaitForSeconds(flashTime);
		if (spriteRenderer == null)
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
		}
	}

    void OnDisable()
    {
        StopFlashing();
    }

	/// <summary>
	/// A negative argument, the default, uses flashCount; 0 starts a coroutine that finishes at
	/// once.
	/// </summary>
	public void Flash(int flashTimes = -1)
	{
		if (!materialsAssigned)
		{
			// Read before material, because reading Renderer.material gives the renderer its own
			// instance, and this line keeps the original asset.
			sharedMaterial = spriteRenderer.sharedMaterial;
			startingMaterial = spriteRenderer.material;
			materialsAssigned = true;
		}

		StopFlashing();

		flashTimes = flashTimes < 0 ? flashCount : flashTimes;

		StartCoroutine(FlashCoroutine(flashTimes));
	}

	private void StopFlashing()
	{
		StopAllCoroutines();

        // Before the first Flash there is nothing recorded to restore.
        if(spriteRenderer == null || !materialsAssigned)
        {
            return;
        }

        if (materialsAssigned)
        {
            switch (returnMaterial)
            {
                case ReturnMaterial.SharedMaterial:
                Tools.ReturnToMaterial(spriteRenderer, sharedMaterial);
                    // Returns so that brightness, which goes through spriteRenderer.material, is
                    // not set after the shared material is put back.
                    return;
                case ReturnMaterial.StartingMaterial:
                    spriteRenderer.material = startingMaterial;
                    break;
            }
        }

		brightness = flashToBlack ? -2f : 1f;
	}

	private IEnumerator FlashCoroutine(int flashTimes)
	{
		int index = 0;
		while(index < flashTimes)
		{
			// Each cycle waits twice, so 5 flashes at 0.02 s last about 0.2 s.
			brightness = 2f;
			yield return flashTimeWait;
			brightness = flashToBlack ? -2f : 1.1f;
			yield return flashTimeWait;

			index += 1;
		}
		
		StopFlashing();
        yield return null;
	}
}

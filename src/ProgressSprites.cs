/*
 * Shows one sprite from `stages` chosen by a fraction from 0 to 1.
 */
using UnityEngine;

public class ProgressSprites : MonoBehaviour 
{
	public SpriteRenderer spriteRenderer = null;
	public Sprite[] stages = null;

	private int spriteIndex = 0;

	private float _percentage = 0f;
    public float percentage
    {
		get { 
			return _percentage;
		}
		set {
			_percentage = value;
			// Truncates to an index. With 5 stages, 0.6 × 4 = 2.4 gives stage 2, and only exactly
			// 1 reaches the last stage. Values outside 0–1 give an index outside the array.
			spriteIndex = (int)(percentage * (stages.Length - 1));
			spriteRenderer.sprite = stages [spriteIndex];
		}
    }

}

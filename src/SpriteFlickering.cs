/*
 * Changes a SpriteRenderer's sprite once per frame, after rendering, either at random or in a
 * fixed sequence.
 */
using UnityEngine;
using System.Collections;

public class SpriteFlickering : MonoBehaviour
{
    public SpriteRenderer source;
    public FlickerType flickerType;
    public float chance = 0.1f;
    public Sprite[] sprites;

    private int cycleIndex = 0;

    void Start()
    {
        StartCoroutine("FlickerCoroutine");
    }

    IEnumerator FlickerCoroutine()
    {
        while(true)
        {
            yield return new WaitForEndOfFrame();

            switch(flickerType)
            {
                case FlickerType.Random:
                {
                    // Each frame has a probability of `chance` of switching (0.1 means about one
                    // frame in ten), and the random pick can be the current sprite.
                    if(Random.value <= chance)
                    {
                        source.sprite = sprites[Random.Range(0, sprites.Length)];
                    }
                    break;
                }
                case FlickerType.Cycle:
                {
                    source.sprite = sprites[cycleIndex];
                    // The index is advanced by one and passed through Wrap with bounds 0 and the
                    // last index.
                    cycleIndex = (cycleIndex + 1).Wrap(0, sprites.Length - 1);
                    break;
                }
            }
        }
    }
}

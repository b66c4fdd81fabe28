/*
 * Repeatedly waits a random time, then gives the renderer a random sprite and random flips.
 */
using UnityEngine;
using System.Collections;

public class SpriteRandomization : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Vector2 timeRange;
    public bool randomFlipX;
    public bool randomFlipY;
    public Sprite[] sprites;

    void Start()
    {
        StartCoroutine("ChangeSprite");
    }

    IEnumerator ChangeSprite()
    {
        // timeRange.x and timeRange.y are the shortest and longest wait in seconds.
        yield return new WaitForSeconds(Random.Range(timeRange.x, timeRange.y));

        spriteRenderer.sprite = sprites[Random.Range(0, sprites.Length)];
        // An axis is flipped only when its flag is set, and then with even odds.
        spriteRenderer.flipX = (randomFlipX && Random.value < 0.5f) ? true : false;
        spriteRenderer.flipY = (randomFlipY && Random.value < 0.5f) ? true : false;

        // Each pass starts a new coroutine instead of looping, and StopAllCoroutines in OnDisable
        // ends the chain.
        StartCoroutine("ChangeSprite");
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }
}

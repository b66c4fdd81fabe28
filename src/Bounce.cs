/*
 * Makes an object hop in place by shifting its local y along a parabola, with a pooled shadow kept
 * at ground level beneath it. StartBouncing resets state and runs a coroutine that rolls gravity
 * and velocity, waits for a fixed update, attaches the shadow and calls BounceTimes. Update
 * applies each frame's height change and starts the next, weaker bounce whenever the height falls
 * to zero, until the count runs out.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Bounce : MonoBehaviour
{
    public Vector2 velocityRange = new Vector2(1, 1);
    public Vector2 gravityRange = new Vector2(-15, -15);
    public float bounceChance = 0.5f;
    public int bounceCount = 2;
    public GameObject shadow;
    public bool resetWhenStopped;
    public bool shadowFadesOut;
    private float startTime;
    private int bounceNumber;
    private float bounceVelocity;
    private float yOffset;
    private float lastYOffset;
    private Color shadowColor = new Color(1, 1, 1, 0.5f);
    private GameObject shadowInstance;
    private SpriteRenderer shadowSprite;
    private float shadowYOffset;
    private bool shadowFading;
    private Vector3 startPosition = Vector3.zero;
    private new Renderer renderer;
    private float gravity;

    void Awake()
    {
        renderer = gameObject.GetComponent<Renderer>();
        startPosition = transform.localPosition;
    }

    void OnEnable()
    {
        // Random.value lies between 0 and 1, so bounceChance 0.5 bounces about half the time and 1
        // never skips.
        if(Random.value > bounceChance)
        {
            return;
        }

        StartBouncing();
    }

    void OnDisable()
    {
        StopBouncing();
    }

    public bool IsBouncing()
    {
        return bounceNumber > 0;
    }

    public void StartBouncing()
    {
        StopBouncing();
        StartCoroutine(StartBouncingCoroutine());
    }

    public void StopBouncing()
    {
        StopAllCoroutines();

        lastYOffset = yOffset = 0;
        bounceNumber = 0;

        if(resetWhenStopped)
        {
            transform.localPosition = startPosition;
        }

        if(shadowInstance != null)
        {
            DOTween.Kill(shadowSprite, false);
            shadowFading = false;
            shadowInstance.SetActive(false);
            shadowInstance = null;
        }
    }

    IEnumerator StartBouncingCoroutine()
    {
        startPosition = transform.localPosition;

        gravity = Random.Range(gravityRange.x, gravityRange.y);
        // Doubled here because every BounceTimes call halves it; with velocityRange (1, 1) it is 2
        // here and 1 after that first halving.
        bounceVelocity = 2.0f * Random.Range(velocityRange.x, velocityRange.y);

        yield return Constants.WAIT_FOR_FIXED_UPDATE;

        if(shadow != null)
        {
            // The shadow's scale comes from the renderer's bounds with the height halved, and
            // shadowYOffset places it half the bounds height below the centre.
            Vector3 shadowScale = renderer.bounds.size;
            shadowScale.y = shadowScale.y / 2.0f;

            shadowInstance = ObjectPool.shared.GetPooledObject(shadow);

            if(shadowInstance != null)
            {
                shadowSprite = shadowInstance.GetComponent<SpriteRenderer>();
                shadowInstance.transform.SetParent(gameObject.transform);
                shadowInstance.SetActive(true);
                shadowInstance.transform.localScale = shadowScale;
                shadowSprite.color = shadowColor;
                shadowYOffset = renderer.bounds.size.y / 2.0f;
            }
        }

        BounceTimes(bounceCount);
    }

    public void BounceTimes(int numberOfBounces)
    {
        startTime = Time.time;
        lastYOffset = 0;
        bounceNumber = numberOfBounces;
        bounceVelocity *= 0.5f;
    }

    void Update()
    {
        if(!IsBouncing())
        {
            if(shadowInstance != null && shadowFadesOut && !shadowFading)
            {
                shadowFading = true;
                shadowSprite.color = shadowColor;
                shadowSprite.DOColor(Color.clear, 1).SetRelative(false);
            }

            return;
        }

        var timeInAir = Time.time - startTime;

        // Height under constant gravity: with velocity 1 and gravity -15, y = t - 7.5t², peaking
        // near 0.033 at t ≈ 0.067 s and back at zero at t ≈ 0.133 s, which ends that bounce.
        yOffset = (bounceVelocity * timeInAir) + (gravity * timeInAir * timeInAir) / 2.0f;

        if(shadowInstance != null)
        {
            // Subtracting the last applied offset gives the height the object rests at, so the
            // shadow stays on the ground while the object rises.
            shadowInstance.transform.position = new Vector3(transform.position.x, (transform.position.y - lastYOffset) - shadowYOffset, transform.position.z);
        }

        // Only the change since the last frame is added, so other moves of the object in between
        // are kept.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + yOffset - lastYOffset, transform.localPosition.z);
        lastYOffset = yOffset;

        if(yOffset <= 0.0f)
        {
            BounceTimes(bounceNumber - 1);
        }
    }
}

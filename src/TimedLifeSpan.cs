/*
 * Ends an object's life after a random wait. On enable it can fade the sprite's _Alpha shader
 * value to zero, then flickers the renderer a set number of times, then acts according to
 * `method`: destroy, deactivate, kill, or stop the particles. Each enable rerolls the wait and
 * fade durations from their ranges and starts over. Disabling cancels pending invokes and tweens
 * and also runs the removal.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class TimedLifeSpan : MonoBehaviour
{
    public enum Method
    {
        Destroy,
        Deactivate,
        Kill,
        StopParticles
    }

    public bool fadesOut;
    public int flickersOut = 2;
    public Vector2 waitTimeRange = Vector2.zero;
    public Vector2 fadeTimeRange = Vector2.zero;
    public Method method = Method.Destroy;

    private float fadeTime;
    private float waitTime;
    private SpriteRenderer spriteRenderer;
    private Material sharedMaterial;
    private WaitForSeconds flickerWait;
    private ParticleSystem _particleSystem;

    [HideInInspector]
    public float alpha
    {
        get
        {
            return spriteRenderer.material.GetFloat("_Alpha");
        }

        set
        {
            spriteRenderer.material.SetFloat("_Alpha", value);
        }
    }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();

        if(spriteRenderer != null)
        {
            this.sharedMaterial = spriteRenderer.sharedMaterial;
        }

        _particleSystem = GetComponent<ParticleSystem>();
        // Each half of a flicker lasts 1/30 s, so with flickersOut set to 2 the sprite is hidden
        // and shown twice over about 0.13 s.
        flickerWait = new WaitForSeconds(1f / 30f);
    }

    private void SceneUnloaded()
    {
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        CancelInvoke();
        DOTween.Kill(this);

        Remove();
    }

    private void OnEnable()
    {
        if(spriteRenderer != null)
        {
            alpha = 1.0f;
            // Putting back the saved shared material replaces any material instance left from a
            // previous run.
            spriteRenderer.material = sharedMaterial;
        }

        fadeTime = Random.Range(fadeTimeRange.x, fadeTimeRange.y);
        waitTime = Random.Range(waitTimeRange.x, waitTimeRange.y);

        if(fadesOut)
        {
            DOTween.To(() => alpha, x => alpha = x, 0.0f, fadeTime)
                   .SetTarget(this)
                   .SetDelay(waitTime)
                   .OnComplete(() =>
                   {
                       spriteRenderer.material = sharedMaterial;
                   });
        }

        // Flickering starts only after both the wait and the fade have elapsed.
        StartCoroutine(Flicker(waitTime + fadeTime));
    }

    private IEnumerator Flicker(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        if(spriteRenderer != null)
        {
            int flickerIndex = 0;

            while(flickerIndex < flickersOut)
            {
                spriteRenderer.enabled = false;
                yield return flickerWait;

                spriteRenderer.enabled = true;
                yield return flickerWait;

                flickerIndex++;
            }
        }

        Cleanup();
    }

    public void Cleanup()
    {
        StopAllCoroutines();

        if(_particleSystem != null)
        {
            _particleSystem.Stop();

            // When there is a particle system, emission stops first and removal follows fadeTime
            // seconds later.
            Invoke("Remove", fadeTime);
        }
        else
        {
            Remove();
        }
    }

    private void Remove()
    {
        if(method == Method.Destroy)
        {
            Destroy(gameObject);
        }
        else if(method == Method.Deactivate)
        {
            gameObject.SetActive(false);
        }
        else if(method == Method.Kill)
        {
            gameObject.GetComponent<Mortality>().Kill();
        }
        else if(method == Method.StopParticles)
        {
            gameObject.GetComponent<ParticleSystem>().Stop();
        }
    }
}

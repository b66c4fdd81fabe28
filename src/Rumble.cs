/*
 * Shakes an object by jittering its local position around a remembered base point, shrinking the
 * shake distance every step until it drops below 0.01 and the object snaps back. StartRumble
 * clears any running shake before launching the coroutine, and StopRumbling, also run on enable
 * and disable once Start has happened, is the one reset path.
 */
using System.Collections;
using UnityEngine;

// makes an object shake


public class Rumble : MonoBehaviour
{
    public float shakeDecayRate = 0.25f;
    public float shakeDistance = 0.5f;
    /// <summary>
    /// A negative value turns off the automatic rumble that Start schedules.
    /// </summary>
    public float rumbleAfterTime = -1f;
    public bool relative;

    [HideInInspector] public bool isRumbling;

    private Vector3 originalPosition;
    private float currentShakeDistance;
    private bool hasStarted;

    
    // PRIVATE -----
    

    void Awake()
    {
        originalPosition = transform.localPosition;
        currentShakeDistance = 0f;
    }

    
    void Start()
    {
        hasStarted = true;
        if (rumbleAfterTime >= 0f) Invoke("DelayedRumble", rumbleAfterTime);
    }

    
    void OnEnable()
    {
        if (hasStarted) StopRumbling();
    }
    
    
    void OnDisable()
    {
        if (hasStarted) StopRumbling();
    }

    
    private IEnumerator RumbleCoroutine(float scale = 1f)
    {
        isRumbling = true;

        while (true)
        {
            // pick a location within the shake distance circle
            var randomX = Random.value * currentShakeDistance - currentShakeDistance / 2;
            var randomY = Random.value * currentShakeDistance - currentShakeDistance / 2;

            // Each offset stays within plus or minus half the current distance on each axis, and z
            // keeps its base value.
            transform.localPosition = new Vector3(originalPosition.x + randomX, originalPosition.y + randomY, originalPosition.z);

            // lerp the shake distance down
            currentShakeDistance = Mathf.Lerp(currentShakeDistance, 0f, shakeDecayRate);

            // With shakeDistance 0.5 and decay 0.25 the distance loses a quarter per step (0.5,
            // 0.375, 0.28...) and falls below 0.01 after 14 steps.
            yield return Constants.WAIT_FOR_FIXED_UPDATE;

            // when shake distance is very small, stop everything
            if (currentShakeDistance < 0.01f)
            {
                StopRumbling();
                break;
            }
        }
    }


    private void StopRumbling()
    {
        StopAllCoroutines();

        currentShakeDistance = 0f;
        transform.localPosition = originalPosition;
        isRumbling = false;
    }
    
    
    // PUBLIC -----

    
    public void DelayedRumble()
    {
        StartRumble();
    }
    
    
    public void StartRumble(float scale = 1f)
    {
        if (!gameObject.activeSelf) return;

        // The base is captured again only while idle, so an offset taken in mid-shake never
        // becomes the new rest position.
        if (relative && !isRumbling) originalPosition = transform.localPosition;

        StopRumbling();
      
        currentShakeDistance = shakeDistance * scale;
        StartCoroutine(RumbleCoroutine(scale));
    }
}

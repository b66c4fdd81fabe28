/*
 * Animates one flock member: while grounded it sometimes pecks or hops, and when the flock moves
 * it picks a random offset around the flock waypoint and flies there in a DOTween sequence. flock
 * must be assigned before UpdateLocalWaypoint runs, because the spread and waypoint are read from
 * it. isFlying changes only in the sequence's start and complete callbacks, and it blocks idle
 * actions.
 */
using DG.Tweening;
using UnityEngine;

public class Bird : MonoBehaviour
{
    public bool isFlying { get; private set; }

    [HideInInspector]
    public Birds flock;

    private Vector3 localWaypoint;
    private Animator animator;
    private Sequence flyingTweenSequence;

    private void Awake()
    {
        isFlying = false;

        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (!isFlying)
        {
            // Roughly a 1% chance per frame, so idle actions depend on frame rate; each one is
            // split evenly between a peck and a hop.
            if (Random.value < 0.01f)
            {
                if (Random.value < 0.5f)
                {
                    animator.Play("bird_peck");
                }
                else
                {
                    // A hop flips the facing between 0 and 180 degrees and moves 0.25 units that
                    // way, so facing 180 gives -0.25.
                    float newYAngle = transform.eulerAngles.y == 0f ? 180f : 0f;
                    transform.eulerAngles = new Vector3(0f, newYAngle, 0f);

                    float moveAmount = newYAngle == 180f ? -0.25f : 0.25f;

                    animator.Play("bird_hop");
                    // Both tweens are computed from the starting position, which makes an arc:
                    // from x=0 facing 0, the bird rises to (0.125, +0.25) in 0.1s, then lands at
                    // (0.25, 0) after a 0.1s delay.
                    transform.DOLocalMove(new Vector3(transform.localPosition.x + moveAmount / 2f, transform.localPosition.y + Mathf.Abs(moveAmount), transform.localPosition.z), 0.1f);
                    transform.DOLocalMove(new Vector3(transform.localPosition.x + moveAmount, transform.localPosition.y, transform.localPosition.z), 0.1f).SetDelay(0.1f);
                }
            }
        }
    }

    public void UpdateLocalWaypoint(bool immediately)
    {
        // The offset is uniform in [-spread/2, spread/2); with the default spread of 1.5, each
        // bird ends within 0.75 of the waypoint on x and y.
        float x = Random.value * flock.randomSpread - flock.randomSpread / 2f;
        float y = Random.value * flock.randomSpread - flock.randomSpread / 2f;

        localWaypoint = new Vector3(flock.flockWaypoint.x + x, flock.flockWaypoint.y + y, flock.flockWaypoint.z);

        if (immediately)
        {
            transform.localPosition = localWaypoint;
        }
        else
        {
            FlyToWaypoint();
        }
    }

    public void FlyToWaypoint()
    {
        flyingTweenSequence = DOTween.Sequence();

        float breakoutAngle = Random.Range(0f, 2f * Mathf.PI);
        // The breakout point is 5 units away in a random direction, so the bird first bursts
        // outward before heading for its waypoint.
        Vector3 breakoutWaypoint = new Vector3(transform.localPosition.x + Mathf.Cos(breakoutAngle) * 5f, transform.localPosition.y + Mathf.Sin(breakoutAngle) * 5f, flock.flockWaypoint.z);

        // Timeline: up to 0.1s stagger, a 1–2s breakout, a 0.25s pause, then a 2–3s approach.
        flyingTweenSequence.AppendInterval(Random.value * 0.1f);
        flyingTweenSequence.Append(transform.DOLocalMove(breakoutWaypoint, Random.value * 1f + 1f).SetEase(Ease.OutSine));
        flyingTweenSequence.AppendInterval(0.25f);
        flyingTweenSequence.Append(transform.DOLocalMove(localWaypoint, Random.value * 1f + 2f).SetEase(Ease.InOutSine));

        flyingTweenSequence.OnStart(() =>
        {
            isFlying = true;
            GetComponent<Renderer>().sortingLayerName = "Effects Above";
            animator.Play("bird_flying");
        });

        flyingTweenSequence.OnComplete(() =>
        {
            isFlying = false;
            GetComponent<Renderer>().sortingLayerName = "Characters";
            animator.Play("bird_idle");
        });

        flyingTweenSequence.Play();
    }
}

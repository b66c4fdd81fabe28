/*
 * Gives an Animator a random playback speed between minSpeed and maxSpeed once in Awake, and again
 * on every enable when differentEachTime is set.
 */
using UnityEngine;

public class AnimationSpeed : MonoBehaviour
{
    private Animator animator;
    public float minSpeed = 1;
    public float maxSpeed = 1;
    public bool differentEachTime;


    void Awake()
    {
        animator = GetComponent<Animator>();
        RandomizeSpeed();
    }

    void OnEnable()
    {
        if(differentEachTime)
        {
            RandomizeSpeed();
        }
    }

    public void RandomizeSpeed()
    {
        if(animator != null)
        {
            animator.speed = Random.Range(minSpeed, maxSpeed);
        }
    }
}

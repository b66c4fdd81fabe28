/*
 * Each call to ChooseNewDirection gives the rigidbody a random impulse and sets a new random
 * animation speed.
 */
using UnityEngine;


public class Slimeball : MonoBehaviour
{
    public float maxVelocity = 5f;
    public Vector2 bounceTimeRange = Vector2.one;

    private Animator animator;
    private Vector2 direction = Vector2.zero;
    private Rigidbody2D _rigidbody2D;

    void Awake()
    {
        animator = GetComponent<Animator>();
        _rigidbody2D = GetComponent<Rigidbody2D>();
    }

    public void ChooseNewDirection()
    {
        animator.speed = UnityEngine.Random.Range(bounceTimeRange.x, bounceTimeRange.y);
        // Each axis is drawn independently from ±maxVelocity, so a diagonal impulse can reach
        // about 1.41 × maxVelocity.
        direction = new Vector3(UnityEngine.Random.Range(-maxVelocity, maxVelocity), UnityEngine.Random.Range(-maxVelocity, maxVelocity));
        _rigidbody2D.WakeUp();
        _rigidbody2D.AddForce(direction, ForceMode2D.Impulse);
    }
}

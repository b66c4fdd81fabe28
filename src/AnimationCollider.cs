/*
 * Plays a bump reaction on a set of animators when a projectile, or a player without the silent
 * steps powerup, enters this object's 2D trigger, and plays a sound at this position.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationCollider : MonoBehaviour
{
    public AudioEvent bumpAudio;
    public Animator[] animators;
    public string animationTrigger = "bump";
    public Vector2 speedRange = Vector2.one;

    void OnTriggerEnter2D(Collider2D collider2D)
    {
        if(collider2D.gameObject.CompareTag(Constants.Tag_Projectile))
        {
            Interact();
            return;
        }

        PlayerController player = collider2D.gameObject.GetComponentInParent<PlayerController>();

        if(player != null && !player.powerups.silentSteps)
        {
            Interact();
            return;
        }
    }

    public void Interact()
    {
        for(int i = 0; i < animators.Length; i++)
        {
            // Each animator rolls its own speed between speedRange.x and speedRange.y, so
            // animators sharing one trigger play out of step.
            animators[i].speed = Random.Range(speedRange.x, speedRange.y);
            animators[i].SetTrigger(animationTrigger);
        }

        AudioManager.Play(bumpAudio, transform.position);
    }
}

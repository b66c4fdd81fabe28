/*
 * After being enabled, waits a stage-based number of physics steps before turning its collider on,
 * and leaves it off if all the colliders it lists as blocking have been hit. A trigger contact
 * raises StagedTriggerEvent carrying this component, its handler and the other collider.
 */
using UnityEngine;
using System.Collections;

public class StagedCollision : MonoBehaviour
{
    public GameObject handler;
    public StagedCollision[] blockedBy;
    public bool hit;
    public int stage;
    public Collider2D thisCollider;

    private bool blocked;

    void FixedUpdate()
    {
        // The object counts as blocked only when the list is non-empty and every entry has hit
        // set.
        blocked = blockedBy.Length > 0;
        
        for(int i=0; i<blockedBy.Length; i++)
        {
            if(!blockedBy[i].hit)
            {
                blocked = false;
                break;
            }
        }
    }

    void OnEnable()
    {
        thisCollider.enabled = false;
        blocked = false;
        hit = false;

        StopCoroutine("StageEnableCoroutine");
        StartCoroutine("StageEnableCoroutine");
    }

    IEnumerator StageEnableCoroutine()
    {
        thisCollider.enabled = false;

        // Waits two fixed steps per stage, so stage 3 turns the collider on after six steps.
        for(int i=0; i<stage; i++)
        {
            yield return Constants.WAIT_FOR_FIXED_UPDATE;
            yield return Constants.WAIT_FOR_FIXED_UPDATE;
        }

        thisCollider.enabled = !blocked;
    }

    void OnTriggerEnter2D(Collider2D collider2D)
    {
        EventManager.shared.TriggerEvent(Notifications.StagedTriggerEvent, new Hashtable()
                                         {
                                             {"stagedCollision", this},
                                             {"handler", handler},
                                             {"collider2D", collider2D}
                                         });
    }
}

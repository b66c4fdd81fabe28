/*
 * Turns on an assigned GameObject and an assigned Behaviour when this component awakes; either
 * target may be left empty.
 */
using UnityEngine;

public class EnableOnAwake : MonoBehaviour
{
    public GameObject gameObjectTarget;
    public Behaviour behaviourTarget;

    void Awake()
    {
        if(gameObjectTarget != null)
        {
            gameObjectTarget.SetActive(true);
        }

        if(behaviourTarget != null)
        {
            behaviourTarget.enabled = true;
        }
    }
}

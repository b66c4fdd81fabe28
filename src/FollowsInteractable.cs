using QUAMEBEX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Make components follow their parent's interactability.
/// </summary>
public class FollowsInteractable : MonoBehaviour
{
    public MonoBehaviour[] components;

    CanvasGroup canvasGroup;
    public float checkRate = 0.25f;

    // Unity Method.
    void Start()
    {
        // Nearest CanvasGroup on this object or its parents. If there is none, InteractableCheck
        // does nothing.
        canvasGroup = GetComponentInParent<CanvasGroup>();
    }

    // Unity Method.
    void OnEnable()
    {
        // Polled every checkRate seconds instead of every frame. The string must match the method
        // name.
        InvokeRepeating( "InteractableCheck", 0.0f, checkRate );
    }

    // Unity Method.
    void OnDisable()
    {
        CancelInvoke( "InteractableCheck" );
    }

    /// <summary>
    /// If check for interactable.
    /// </summary>
    void InteractableCheck()
    {
        if ( canvasGroup == null )
            return;

        for ( int c = 0; c < components.Length; c++ )
        {
            components[c].enabled = canvasGroup.interactable;
        }
    }
}

/*
 * When the selected feature is off in Constants.FEATURES, Awake deactivates this object, destroys
 * it and/or dims its CanvasGroup, as the flags choose; any combination can apply.
 */
using UnityEngine;

public class FeatureDependency : MonoBehaviour
{
    public QUAMEBEX.Features feature;

    public bool destroy = false;
    public bool deactivate = true;
    public bool disableCanvas = false;

    void Awake()
    {
        if (!Constants.FEATURES[feature])
        {
            if (deactivate)
            {
                gameObject.SetActive(false);
            }

            if (destroy)
            {
                Destroy(gameObject);
            }

            if (disableCanvas)
            {
                // Needs a CanvasGroup on this object; it blocks interaction and shows the group at
                // 0.35 alpha.
                gameObject.GetComponent<CanvasGroup>().interactable = false;
                gameObject.GetComponent<CanvasGroup>().alpha = 0.35f;
            }
        }
    }
}

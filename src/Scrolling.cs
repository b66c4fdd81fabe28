/*
 * Moves its object at a constant speed rolled once per instance and repositions it when its
 * renderer is no longer visible, so it can scroll back in. Awake picks the x and y speeds from the
 * min and max fields and caches the main camera. Update advances localPosition by speed times
 * frame time. OnBecameInvisible either mirrors the object across the parent's origin or, in
 * seamless mode, moves it behind the farthest sibling so that sibling tiles form an endless strip.
 */
using UnityEngine;

public class Scrolling : MonoBehaviour
{
    public float minXSpeed;
    public float maxXSpeed;
    public float minYSpeed;
    public float maxYSpeed;
    public bool isSeamless;

    private float xSpeed;
    private float ySpeed;

    private Camera mainCamera;

    private void Awake()
    {
        xSpeed = Random.Range(minXSpeed, maxXSpeed);
        ySpeed = Random.Range(minYSpeed, maxYSpeed);

        mainCamera = Camera.main;
    }

    private void Update()
    {
        transform.localPosition = new Vector3(transform.localPosition.x + xSpeed * Time.deltaTime,
                                              transform.localPosition.y + ySpeed * Time.deltaTime,
                                              transform.localPosition.z);
    }

    private void OnBecameInvisible()
    {
        // Nothing happens when there is no main camera to measure against or when the object is
        // not active in the hierarchy.
        if(mainCamera == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        Vector3 homePosition = transform.localPosition;
    
        Vector3 screenPosition = mainCamera.WorldToViewportPoint(transform.position);

        if(!isSeamless)
        {
            if(xSpeed != 0)
            {
                // An axis is mirrored only when it is moving and its viewport coordinate has left
                // the 0–1 range. For example, localPosition.x 12 becomes -12, which puts the
                // object on the other side of the parent's origin.
                if(screenPosition.x < 0 || screenPosition.x > 1)
                {
                    homePosition.x = -transform.localPosition.x;
                }
            }

            if(ySpeed != 0)
            {
                if(screenPosition.y < 0 || screenPosition.y > 1)
                {
                    homePosition.y = -transform.localPosition.y;
                }
            }
        }

        if(isSeamless)
        {
            // Every child of the parent, this object included, must have a Renderer. When moving
            // left, x becomes the largest sibling x plus that sibling's rendered width: with
            // siblings at 0, 10 and 20 and width 10, the one at 0 goes to 30. Moving right uses
            // the smallest x minus the width instead, and y follows the same rules.
            for(int i=0; i<transform.parent.childCount; i++)
            {
                Transform sibling = transform.parent.GetChild(i);
                Renderer renderer = sibling.GetComponent<Renderer>();

                if(xSpeed < 0)
                {
                    if(sibling.localPosition.x + renderer.bounds.size.x > homePosition.x)
                    {
                        homePosition.x = sibling.localPosition.x + renderer.bounds.size.x;
                    }
                }

                if(xSpeed > 0)
                {
                    if(sibling.localPosition.x - renderer.bounds.size.x < homePosition.x)
                    {
                        homePosition.x = sibling.localPosition.x - renderer.bounds.size.x;
                    }
                }

                if(ySpeed < 0)
                {
                    if(sibling.localPosition.y + renderer.bounds.size.y > homePosition.y)
                    {
                        homePosition.y = sibling.localPosition.y + renderer.bounds.size.y;
                    }
                }

                if(ySpeed > 0)
                {
                    if(sibling.localPosition.y - renderer.bounds.size.y < homePosition.y)
                    {
                        homePosition.y = sibling.localPosition.y - renderer.bounds.size.y;
                    }
                }
            }
        }

        transform.localPosition = homePosition;
    }
}

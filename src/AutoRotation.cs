/*
 * Turns the object every frame by rotationAmount times multiplier in degrees per second, either by
 * adding to its world Euler angles or through Rotate in the chosen space.
 */
using UnityEngine;

public class AutoRotation : MonoBehaviour
{
    public Vector3 rotationAmount;
    public bool additiveRotation;
    public float multiplier = 1.0f;
    public Space relativity = Space.Self;

    void Update()
    {
        if(additiveRotation)
        {
            transform.eulerAngles += rotationAmount * multiplier * Time.deltaTime;
        }
        else
        {
            transform.Rotate(rotationAmount * multiplier * Time.deltaTime, relativity);
        }
    }
}

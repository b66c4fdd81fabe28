/*
 * A serializable pairing of a string key with a 3D position.
 */
using UnityEngine;

[System.Serializable]
public struct KeyPosition
{
    public string key;
    public Vector3 position;

    public KeyPosition(string key, Vector3 position)
    {
        this.key = key;
        this.position = position;
    }
}

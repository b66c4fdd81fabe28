/*
 * Pairs a locale string with the sprite used for that locale.
 */
using UnityEngine;

[System.Serializable]
public struct LocalizedSprite
{
    public string locale;
    public Sprite sprite;
}

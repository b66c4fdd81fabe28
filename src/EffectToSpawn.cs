/*
 * Inspector-editable settings for one effect spawn: prefab, tag, position and size ranges, count,
 * tint and a flip switch.
 */
using UnityEngine;

[System.Serializable]
public class EffectToSpawn
{
    public string tag;          
    public GameObject effect;
    public Vector2 xRange           = Vector2.zero;
    public Vector2 yRange           = Vector2.zero;
    public Vector2 sizeRange;
    public int count                = 1;
    public Color colorTint 			= Color.white;
    public bool randomFlip;
}

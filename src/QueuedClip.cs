/*
 * An audio event queued to play at a point, with volume and pitch multipliers.
 */
using UnityEngine;

public class QueuedClip
{
    public AudioEvent audioEvent;
    public Vector3 point;
    public float volumeMultiplier = 1f;
    public float pitchMultiplier = 1f;
    public bool isReplay;
}

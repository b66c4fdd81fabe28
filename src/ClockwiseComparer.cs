using System.Collections.Generic;
using UnityEngine;

// Orders points clockwise around an origin, starting straight up; nearer first on the same bearing.
public class ClockwiseComparer : IComparer<Vector3>
{
    Vector3 origin;

    public ClockwiseComparer(Vector3 origin)
    {
        this.origin = origin;
    }

    public int Compare(Vector3 a, Vector3 b)
    {
        int byAngle = Bearing(a).CompareTo(Bearing(b));
        if (byAngle != 0) {
            return byAngle;
        }
        return (a - origin).sqrMagnitude.CompareTo((b - origin).sqrMagnitude);
    }

    float Bearing(Vector3 point)
    {
        float angle = (float)System.Math.Atan2(point.x - origin.x, point.y - origin.y);
        return angle < 0f ? angle + 2f * Mathf.PI : angle;
    }
}

using UnityEngine;

/// <summary>
/// An axis-aligned box in the XY plane, such as the part of the world a camera sees.
/// </summary>
public struct AABB
{
    public Vector2 min;
    public Vector2 max;

    public AABB(Vector2 min, Vector2 max)
    {
        this.min = min;
        this.max = max;
    }

    public bool Contains(Vector2 point)
    {
        return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
    }

    /// <summary>
    /// Grows the box by amount on every side.
    /// </summary>
    public void Enlarge(float amount)
    {
        min -= Vector2.one * amount;
        max += Vector2.one * amount;
    }
}

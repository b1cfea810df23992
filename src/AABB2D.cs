using UnityEngine;

/// <summary>
/// A box in the XY plane built by encapsulating points; after Clear it is empty and holds none.
/// </summary>
public struct AABB2D
{
    public Vector2 min;
    public Vector2 max;

    public void Clear()
    {
        min = new Vector2(float.MaxValue, float.MaxValue);
        max = new Vector2(float.MinValue, float.MinValue);
    }

    public void Encapsulate(Vector2 point)
    {
        min = new Vector2(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y));
        max = new Vector2(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y));
    }

    public void Enlarge(float amount)
    {
        min -= Vector2.one * amount;
        max += Vector2.one * amount;
    }

    public static explicit operator Bounds(AABB2D box)
    {
        return new Bounds((box.min + box.max) * 0.5f, box.max - box.min);
    }
}

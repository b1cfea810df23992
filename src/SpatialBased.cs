using UnityEngine;

/// <summary>
/// An item that SpatialItemContainer can hold: an id and a position.
/// </summary>
public abstract class SpatialBased
{
    public abstract uint ID { get; }
    public abstract Vector2 Position { get; }
}

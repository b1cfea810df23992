using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A uniform grid of cells over a rectangle, holding items by id. An item stays in the cell of the
/// position it was added at; positions outside the rectangle go to the nearest edge cell.
/// </summary>
public class SpatialItemContainer<T> where T : SpatialBased
{
    public bool m_Initialized;

    Vector2 m_Min;
    Vector2 m_CellSize;
    int m_CellsX;
    int m_CellsY;
    List<T>[] m_Cells = new List<T>[0];
    LinkedList<T> m_All = new LinkedList<T>();
    Dictionary<uint, LinkedListNode<T>> m_Nodes = new Dictionary<uint, LinkedListNode<T>>();
    Dictionary<uint, int> m_CellIndices = new Dictionary<uint, int>();

    public void Initialize(Vector2 min, Vector2 max, int cellsX, int cellsY)
    {
        m_Min = min;
        m_CellSize = new Vector2((max.x - min.x) / cellsX, (max.y - min.y) / cellsY);
        m_CellsX = cellsX;
        m_CellsY = cellsY;
        m_Cells = new List<T>[cellsX * cellsY];
        for (int i = 0; i < m_Cells.Length; ++i)
            m_Cells[i] = new List<T>();
        m_Initialized = true;
    }

    public int Count { get { return m_All.Count; } }

    public LinkedList<T> All()
    {
        return m_All;
    }

    /// <summary>
    /// An item with the id of one already held replaces it.
    /// </summary>
    public void Add(T item)
    {
        Remove(item.ID);
        int cell = CellX(item.Position.x) + CellY(item.Position.y) * m_CellsX;
        m_Cells[cell].Add(item);
        m_CellIndices[item.ID] = cell;
        m_Nodes[item.ID] = m_All.AddLast(item);
    }

    public bool Remove(uint id)
    {
        LinkedListNode<T> node;
        if (!m_Nodes.TryGetValue(id, out node))
            return false;
        m_Cells[m_CellIndices[id]].Remove(node.Value);
        m_All.Remove(node);
        m_Nodes.Remove(id);
        m_CellIndices.Remove(id);
        return true;
    }

    public T Find(uint id)
    {
        LinkedListNode<T> node;
        return m_Nodes.TryGetValue(id, out node) ? node.Value : null;
    }

    /// <summary>
    /// A new list of the items whose position lies within radius of center.
    /// </summary>
    public List<T> FindInRange(Vector2 center, float radius)
    {
        var result = new List<T>();
        if (!m_Initialized)
            return result;
        int xMax = CellX(center.x + radius), yMax = CellY(center.y + radius);
        for (int y = CellY(center.y - radius); y <= yMax; ++y)
        {
            for (int x = CellX(center.x - radius); x <= xMax; ++x)
            {
                var cell = m_Cells[x + y * m_CellsX];
                for (int i = 0; i < cell.Count; ++i)
                {
                    if ((cell[i].Position - center).sqrMagnitude <= radius * radius)
                        result.Add(cell[i]);
                }
            }
        }
        return result;
    }

    public void Clear()
    {
        for (int i = 0; i < m_Cells.Length; ++i)
            m_Cells[i].Clear();
        m_All.Clear();
        m_Nodes.Clear();
        m_CellIndices.Clear();
    }

    int CellX(float x)
    {
        return Mathf.Clamp(Mathf.FloorToInt((x - m_Min.x) / m_CellSize.x), 0, m_CellsX - 1);
    }

    int CellY(float y)
    {
        return Mathf.Clamp(Mathf.FloorToInt((y - m_Min.y) / m_CellSize.y), 0, m_CellsY - 1);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A shape as a line through corner points; Sample spreads points along it, about m_Spacing apart.
/// </summary>
[Serializable]
public class ShapeSampler
{
    public Vector3[] m_Corners = new Vector3[0];
    public float m_Spacing = 1f;

    public List<Vector3> Sample()
    {
        var points = new List<Vector3>();
        for (int i = 0; i + 1 < m_Corners.Length; ++i)
        {
            Vector3 a = m_Corners[i], b = m_Corners[i + 1];
            int count = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / m_Spacing));
            for (int j = 0; j < count; ++j)
                points.Add(a + (b - a) * ((float)j / count));
        }
        if (m_Corners.Length > 0)
            points.Add(m_Corners[m_Corners.Length - 1]);
        return points;
    }
}

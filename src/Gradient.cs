/*
 * UI mesh effect that recolors every vertex by its height. The lowest vertex gets bottomColor, the
 * highest gets topColor, and those between get a linear blend. The vertex's own color is replaced,
 * not tinted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class Gradient : BaseMeshEffect
{
    [SerializeField]
    Color32	topColor	= Color.white;
    [SerializeField]
    Color32	bottomColor	= Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        int count = vh.currentVertCount;
        List<UIVertex> vertexList = new List<UIVertex>();
        // The vertices are copied first because finding the lowest and highest y needs a full pass
        // before any color is set.
        for (int i = 0; i < count; ++i)
        {
            UIVertex vertexTemp = new UIVertex();
            vh.PopulateUIVertex(ref vertexTemp, i);
            vertexList.Add(vertexTemp);
        }

        if (count > 0)
        {
            float bottomY = vertexList[0].position.y;
            float topY = vertexList[0].position.y;
            for (int i = 1; i < count; i++)
            {
                float y = vertexList[i].position.y;
                if (y > topY)
                {
                    topY = y;
                }
                else if (y < bottomY)
                {
                    bottomY = y;
                }
            }

            float height = topY - bottomY;
            for (int i = 0; i < count; ++i)
            {
                UIVertex vertex = vertexList[i];
                // Example: with bottomY at -10 and topY at 10, a vertex at y 0 gets t = 0.5,
                // halfway between the two colors.
                vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / height);
                vh.SetUIVertex(vertex, i);
            }
        }
    }
}

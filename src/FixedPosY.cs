/*
 * Pins its world Y to m_PosY at Start and, when m_UpdateEveryFrame is set, in every LateUpdate.
 * Because LateUpdate runs after Update, this overrides any movement made there, while X and Z stay
 * free.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class FixedPosY : MonoBehaviour
{
    public float m_PosY = 0;
    public bool m_UpdateEveryFrame = true;

    // Use this for initialization
    void Start()
    {
        SetHeight();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (m_UpdateEveryFrame)
        {
            SetHeight();
        }
    }

    void SetHeight()
    {
        Vector3 pos = transform.position;
        pos.y = m_PosY;
        transform.position = pos;
    }
}

/*
 * Pins its world position to m_WorldPosition at Start and, when m_UpdateEveryFrame is set, in
 * every LateUpdate. This overrides movement done in Update, whether by this object or by a parent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class FixedPosition : MonoBehaviour
{
    public Vector3 m_WorldPosition;
    public bool m_UpdateEveryFrame = true;

    // Use this for initialization
    void Start()
    {
        SetPosition();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (m_UpdateEveryFrame)
        {
            SetPosition();
        }
    }

    void SetPosition()
    {
        transform.position = m_WorldPosition;
    }
}

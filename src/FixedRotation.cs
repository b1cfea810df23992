/*
 * Holds its world rotation at the Euler angles in m_Rotation, in degrees, at Start and, when
 * m_UpdateEveryFrame is set, in every LateUpdate. This keeps a rotating parent from turning it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class FixedRotation : MonoBehaviour
{
    public Vector3 m_Rotation;
    public bool m_UpdateEveryFrame = true;

    // Use this for initialization
    void Start()
    {
        SetRotation();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (m_UpdateEveryFrame)
        {
            SetRotation();
        }
    }

    void SetRotation()
    {
        transform.rotation = Quaternion.Euler(m_Rotation);
    }
}

/*
 * Schedules its GameObject's destruction m_Time seconds after Start; changing m_Time later has no
 * effect.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class DestroyOnTime : MonoBehaviour
{
    public float m_Time = 1;

    void Start()
    {
        Destroy(gameObject, m_Time);
    }
}

/*
 * Exposes destroying its own GameObject as public methods for events to call. DestroyThis defers
 * removal to the end of the frame, while DestroyThisImmediate removes it at once.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class DestroyCallback : MonoBehaviour {

    public void DestroyThis()
    {
        Destroy(gameObject);
    }

    public void DestroyThisImmediate()
    {
        DestroyImmediate(gameObject);
    }
}

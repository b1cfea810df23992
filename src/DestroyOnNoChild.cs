/*
 * Destroys its GameObject on the first frame it has no children, which is the very first frame if
 * it starts empty.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class DestroyOnNoChild : MonoBehaviour
{

    private void Update()
    {
        if (transform.childCount == 0)
        {
            Destroy(gameObject);
        }
    }
}

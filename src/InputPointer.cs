/*
 * Reads the primary pointer from the first touch on a mobile device that has a touch, and
 * otherwise from the left mouse button.
 */
using System;
using UnityEngine;
using Object = System.Object;
using String = System.String;

public class InputPointer {

    public static Vector2 screenPosition
    {
        get
        {
            // A mobile device with no touches falls back to the mouse values.
            if (Application.isMobilePlatform && Input.touchCount > 0)
            {
                return Input.GetTouch(0).position;
            }
            return Input.mousePosition;
        }
    }

    public static bool isDrag
    {
        get
        {
            if (Application.isMobilePlatform && Input.touchCount > 0)
            {
                var type = Input.GetTouch(0).phase;
                // Drag holds from Began through Moved and Stationary. A Canceled touch counts as
                // neither down, drag nor up.
                return type == TouchPhase.Stationary || type == TouchPhase.Moved || type == TouchPhase.Began;
            }
            return Input.GetMouseButton(0);
        }
    }

    public static bool isDown
    {
        get
        {
            if (Application.isMobilePlatform && Input.touchCount > 0)
            {
                var type = Input.GetTouch(0).phase;
                // Began and Ended, like GetMouseButtonDown and GetMouseButtonUp, are each seen on
                // a single frame.
                return type == TouchPhase.Began;
            }
            return Input.GetMouseButtonDown(0);
        }
    }
    public static bool isUp
    {
        get
        {
            if (Application.isMobilePlatform && Input.touchCount > 0)
            {
                var type = Input.GetTouch(0).phase;
                return type == TouchPhase.Ended;
            }
            return Input.GetMouseButtonUp(0);
        }
    }
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Pointer state of a UI area: m_Down and m_Up hold for the frame after the pointer went down or
/// up on it, m_Pressed from down to up. Destination is the pointer's screen position, followed
/// while pressed.
/// </summary>
public class UIPointerBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    protected bool m_Down;
    protected bool m_Up;
    protected bool m_Pressed;

    Vector2 m_Destination;

    public Vector2 Destination
    {
        get { return m_Pressed ? InputPointer.screenPosition : m_Destination; }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_Down = true;
        m_Pressed = true;
        m_Destination = eventData.position;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_Up = true;
        m_Pressed = false;
        m_Destination = eventData.position;
    }

    void LateUpdate()
    {
        m_Down = false;
        m_Up = false;
    }
}

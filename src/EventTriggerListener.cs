/*
 * Lets other code react to pointer events on a UI object without writing its own handler. Get
 * finds or adds the one listener component, and callers assign its callback fields. Unity's event
 * system then calls the interface methods, and each of them forwards to its matching field.
 */
using Delegates;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Passes the pointer events of its object on to parameterless callbacks.
/// </summary>
public class EventTriggerListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public VoidCallback onDown;
    public VoidCallback onUp;
    public VoidCallback onEnter;
    public VoidCallback onExit;
    public VoidCallback onClick;

    /// <summary>
    /// The object's listener, added on first use.
    /// </summary>
    public static EventTriggerListener Get(GameObject go)
    {
        var listener = go.GetComponent<EventTriggerListener>();
        // Reusing the existing component means all callers share one set of callback fields on the
        // object.
        return listener != null ? listener : go.AddComponent<EventTriggerListener>();
    }

    public void OnPointerDown(PointerEventData eventData) { Call(onDown); }
    public void OnPointerUp(PointerEventData eventData) { Call(onUp); }
    public void OnPointerEnter(PointerEventData eventData) { Call(onEnter); }
    public void OnPointerExit(PointerEventData eventData) { Call(onExit); }
    public void OnPointerClick(PointerEventData eventData) { Call(onClick); }

    /// <summary>
    /// An unset callback is skipped, so an event with no subscriber does nothing.
    /// </summary>
    static void Call(VoidCallback callback)
    {
        if (callback != null)
            callback();
    }
}

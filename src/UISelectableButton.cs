using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A button that stays selected: a click raises onButtonClicked, and Select shows or hides m_Selected.
/// </summary>
public class UISelectableButton : MonoBehaviour, IPointerClickHandler
{
    public GameObject m_Selected;
    public bool m_IsSelected;
    public UnityEvent onButtonClicked = new UnityEvent();

    public void Select(bool selected)
    {
        m_IsSelected = selected;
        if (m_Selected != null)
            m_Selected.SetActive(selected);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onButtonClicked.Invoke();
    }
}

using DG.Tweening;
using UnityEngine;

/// <summary>
/// Fades the CanvasGroup from m_From to m_To each time the object is shown; hiding is at once.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UITweenAlpha : MonoBehaviour
{
    public float m_From = 0f;
    public float m_To = 1f;
    public float m_Duration = 0.3f;

    void OnEnable()
    {
        var group = GetComponent<CanvasGroup>();
        group.DOKill();
        group.alpha = m_From;
        group.DOFade(m_To, m_Duration);
    }

    /// <summary>
    /// Seconds the fade takes when shown (forward); going back takes none.
    /// </summary>
    public float Duration(bool forward)
    {
        return forward ? m_Duration : 0f;
    }
}

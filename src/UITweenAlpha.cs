using DG.Tweening;
using UnityEngine;

/// <summary>
/// Fades the CanvasGroup in over m_Duration each time the object is shown.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UITweenAlpha : MonoBehaviour
{
    public float m_Duration = 0.3f;

    void OnEnable()
    {
        var group = GetComponent<CanvasGroup>();
        group.DOKill();
        group.alpha = 0f;
        group.DOFade(1f, m_Duration);
    }

    public float Duration(bool forward)
    {
        return m_Duration;
    }
}

using DG.Tweening;
using UnityEngine;

/// <summary>
/// The in-game black screen: SetBlack covers the view at once, FadeScreen fades the cover away.
/// </summary>
public class InGameUI : MonoBehaviour
{
    public static InGameUI Inst;

    public CanvasGroup m_BlackScreen;
    public float m_FadeDuration = 0.5f;

    void Awake()
    {
        Inst = this;
    }

    public void SetBlack()
    {
        m_BlackScreen.DOKill();
        m_BlackScreen.alpha = 1f;
        m_BlackScreen.gameObject.SetActive(true);
    }

    public void FadeScreen()
    {
        m_BlackScreen.DOKill();
        m_BlackScreen.DOFade(0f, m_FadeDuration).OnComplete(() => m_BlackScreen.gameObject.SetActive(false));
    }

    /// <summary>
    /// True while the cover is shown fully black.
    /// </summary>
    public bool IsBlack()
    {
        return m_BlackScreen.gameObject.activeSelf && m_BlackScreen.alpha >= 1f;
    }
}

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Previous/next page buttons over pages 1..m_MaxPageNum; only a click raises onPageChanged.
/// </summary>
public class UIPageSelector : MonoBehaviour
{
    public int m_CurrentPageIndex = 1;
    public int m_MaxPageNum = 0;
    public Text m_PageText;
    public UnityEvent onPageChanged = new UnityEvent();

    /// <summary>
    /// The current page is kept within 1..max (1 when there is no page).
    /// </summary>
    public void SetPageNum(int current, int max)
    {
        m_MaxPageNum = max;
        m_CurrentPageIndex = Mathf.Clamp(current, 1, Mathf.Max(max, 1));
        if (m_PageText != null)
        {
            m_PageText.text = string.Format(Localization.PageNumFormat, m_CurrentPageIndex, Mathf.Max(max, 1));
        }
    }

    public void OnClickPrevious()
    {
        GoToPage(m_CurrentPageIndex - 1);
    }

    public void OnClickNext()
    {
        GoToPage(m_CurrentPageIndex + 1);
    }

    private void GoToPage(int page)
    {
        if (page < 1 || page > m_MaxPageNum)
        {
            return;
        }
        SetPageNum(page, m_MaxPageNum);
        onPageChanged.Invoke();
    }
}

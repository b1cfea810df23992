using UnityEngine;

/// <summary>
/// The social page: tabs of SocialViewUI lists (follow, fans, search), one shown at a time. Showing a
/// list starts it again from its first page.
/// </summary>
public class SocialUI : UIEventListener
{
    public SocialViewUI[] m_Views;
    private int m_Current = 0;

    public override void OnEnterUI()
    {
        ShowView(m_Current);
    }

    public override void OnExitUI()
    {
        m_Views[m_Current].OnExitUI();
    }

    public void ShowView(int idx)
    {
        for (int i = 0; i < m_Views.Length; ++i)
        {
            if (i != idx && m_Views[i].gameObject.activeSelf)
            {
                m_Views[i].OnExitUI();
                m_Views[i].gameObject.SetActive(false);
            }
        }
        m_Current = idx;
        var view = m_Views[idx];
        view.gameObject.SetActive(true);
        view.OnEnterUI();
        view.ResetPageIndex();
        view.ClearItems();
    }
}

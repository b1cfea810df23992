/*
 * Asks for repeated taps before leaving the game: the first tap shows a tip, and reaching
 * m_QuitCount taps within m_TimeInterval of that first tap calls BackToLobby.
 */
using UnityEngine;

public class InGameBackToLobbyUI : MonoBehaviour
{

    public float m_TimeInterval = 1.0f;       // 时间间隔
    private float m_LastClickTime = 0f;

    public int m_QuitCount = 2; // 确认次数

    private int m_CurrentCount = 0;

    void Update()
    {
        if (m_CurrentCount > 0)
        {
            // The window is timed from the first tap only: taps at 0 s and 0.8 s quit, while taps
            // at 0 s and 1.2 s start over.
            if (Time.time - m_LastClickTime > m_TimeInterval)
            {
                this.m_CurrentCount = 0;
            }
        }
    }

    public void OnButtonClicked()
    {

        this.m_CurrentCount++;

        if (this.m_CurrentCount == 1)
        {
            UILobby.Current.ShowTips(Localization.TipsBackToLobby, 1.0f);
            this.m_LastClickTime = Time.time;
        }
        else if (this.m_CurrentCount >= this.m_QuitCount)
        {
            InGameScene.Inst.BackToLobby();
            this.m_CurrentCount = 0;
        }
    }
}

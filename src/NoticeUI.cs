/*
 * Marks the notice as shown when the page starts, and copies the stored notice text into the
 * content label if there is any.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticeUI : MonoBehaviour
{
    public GameObject m_Content;

    private void Start()
    {
        GameRuntimeMP.IsNoticeShowed = true;
        var notice = LocalPlayerDatabase.NoticeInfo;
        if (notice != null && !string.IsNullOrEmpty(notice.notice) && m_Content != null)
        {
            m_Content.GetComponent<Text>().text = notice.notice;
        }
    }
}

using Delegates;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI root of a scene: timed tips and one message box with an OK or Yes/No choice. A button
/// closes the box, then runs its callback.
/// </summary>
public class UILobby : MonoBehaviour
{
    public static UILobby Current;

    public Text m_Tips;
    public float m_TipsDuration = 2f;

    public GameObject m_MessageBox;
    public Text m_MessageBoxTitle;
    public Text m_MessageBoxContent;
    public Button m_MessageBoxYes;
    public Button m_MessageBoxNo;

    VoidCallback m_OnYes;
    VoidCallback m_OnNo;

    void Awake()
    {
        Current = this;
        m_MessageBoxYes.onClick.AddListener(() => CloseMessageBox(m_OnYes));
        m_MessageBoxNo.onClick.AddListener(() => CloseMessageBox(m_OnNo));
    }

    void OnDestroy()
    {
        if (Current == this)
            Current = null;
    }

    /// <summary>
    /// Shows the text for duration seconds (m_TipsDuration when 0); a newer tip replaces it.
    /// </summary>
    public void ShowTips(string text, float duration = 0)
    {
        m_Tips.text = text;
        m_Tips.gameObject.SetActive(true);
        CancelInvoke("HideTips");
        Invoke("HideTips", duration > 0 ? duration : m_TipsDuration);
    }

    void HideTips()
    {
        m_Tips.gameObject.SetActive(false);
    }

    public void ShowMessageBoxOK(string content, string ok, string title, VoidCallback onOK)
    {
        ShowMessageBox(content, ok, null, title, onOK, null);
    }

    public void ShowMessageBoxYesNo(string content, string yes, string no, string title, VoidCallback onYes, VoidCallback onNo = null)
    {
        ShowMessageBox(content, yes, no, title, onYes, onNo);
    }

    /// <summary>
    /// A box still open is replaced, and its callbacks are dropped.
    /// </summary>
    void ShowMessageBox(string content, string yes, string no, string title, VoidCallback onYes, VoidCallback onNo)
    {
        m_MessageBoxTitle.text = title;
        m_MessageBoxContent.text = content;
        m_MessageBoxYes.GetComponentInChildren<Text>(true).text = yes;
        m_MessageBoxNo.gameObject.SetActive(no != null);
        if (no != null)
            m_MessageBoxNo.GetComponentInChildren<Text>(true).text = no;
        m_OnYes = onYes;
        m_OnNo = onNo;
        m_MessageBox.SetActive(true);
    }

    void CloseMessageBox(VoidCallback callback)
    {
        m_MessageBox.SetActive(false);
        m_OnYes = null;
        m_OnNo = null;
        if (callback != null)
            callback();
    }
}

using System.Collections.Generic;
using Delegates;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI root of a scene: timed tips, one message box with an OK or Yes/No choice (a button closes the
/// box, then runs its callback), a tip dialog, a stack of popups over m_Dimmer and one page shown
/// at a time.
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

    public RectTransform m_TipDialog;
    public Text m_TipDialogText;

    public GameObject m_Dimmer;
    public UIPage m_StartPage;

    VoidCallback m_OnYes;
    VoidCallback m_OnNo;
    List<UIPopup> m_Popups = new List<UIPopup>();
    UIPage m_CurrentPage;
    UIPage m_LastPage;

    void Awake()
    {
        Current = this;
        m_MessageBoxYes.onClick.AddListener(() => CloseMessageBox(m_OnYes));
        m_MessageBoxNo.onClick.AddListener(() => CloseMessageBox(m_OnNo));
        // A tap on the dimmer closes the top popup.
        m_Dimmer.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (CurrentPopup() != null)
                CurrentPopup().GoBack();
        });
    }

    void Start()
    {
        if (m_StartPage != null)
            GoToPage(m_StartPage);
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
        ShowMessageBoxYesNo(content, ok, null, title, onOK);
    }

    /// <summary>
    /// A box still open is replaced, and its callbacks are dropped.
    /// </summary>
    public void ShowMessageBoxYesNo(string content, string yes, string no, string title, VoidCallback onYes, VoidCallback onNo = null)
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

    /// <summary>
    /// Shows the message at anchor's position (the origin without one) moved by offset, mirrored
    /// sideways when flip is set; it hides after duration seconds, or stays when duration is 0.
    /// </summary>
    public void ShowTipDialog(string message, Vector2 offset, float duration, RectTransform anchor, bool flip)
    {
        m_TipDialogText.text = message;
        m_TipDialog.position = (anchor != null ? anchor.position : Vector3.zero) + (Vector3)offset;
        m_TipDialog.localScale = new Vector3(flip ? -1f : 1f, 1f, 1f);
        m_TipDialog.gameObject.SetActive(true);
        CancelInvoke("HideTipDialog");
        if (duration > 0)
            Invoke("HideTipDialog", duration);
    }

    public void HideTipDialog()
    {
        CancelInvoke("HideTipDialog");
        m_TipDialog.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the popup on top of the others (moving it there if it is open); the dimmer shows
    /// while any popup is open.
    /// </summary>
    public void Popup(UIPopup popup)
    {
        m_Popups.Remove(popup);
        m_Popups.Add(popup);
        m_Dimmer.SetActive(true);
        popup.gameObject.SetActive(true);
    }

    public UIPopup CurrentPopup()
    {
        return m_Popups.Count > 0 ? m_Popups[m_Popups.Count - 1] : null;
    }

    /// <summary>
    /// Closes the popup (UIPopup.GoBack); the one beneath becomes current.
    /// </summary>
    public void ClosePopup(UIPopup popup)
    {
        m_Popups.Remove(popup);
        popup.gameObject.SetActive(false);
        m_Dimmer.SetActive(m_Popups.Count > 0);
    }

    /// <summary>
    /// Hides the current page, after its UIEventListeners' OnExitUI, and shows this one, then calls
    /// its OnEnterUI. Going to the current page does nothing.
    /// </summary>
    public void GoToPage(UIPage page)
    {
        if (page == m_CurrentPage)
            return;
        if (m_CurrentPage != null)
        {
            foreach (var listener in m_CurrentPage.gameObject.GetComponents<UIEventListener>())
                listener.OnExitUI();
            m_CurrentPage.gameObject.SetActive(false);
        }
        m_LastPage = m_CurrentPage;
        m_CurrentPage = page;
        page.gameObject.SetActive(true);
        foreach (var listener in page.gameObject.GetComponents<UIEventListener>())
            listener.OnEnterUI();
    }

    public UIPage CurrentPage()
    {
        return m_CurrentPage;
    }

    /// <summary>
    /// The page that the current one was entered from; null on the first page.
    /// </summary>
    public UIPage GetTopStateCurrentPage()
    {
        return m_LastPage;
    }
}

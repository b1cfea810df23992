using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The lobby's main page: shows the player's name and gold, refreshes the lobby data and opens the
/// notice once per run. A player who is not logged in is sent back to Loading.
/// </summary>
public class GameLobbyUI : MonoBehaviour
{
    public static GameLobbyUI Inst;

    public InputField m_NameField;
    public Text m_Gold;
    public UIPopup m_Notice;

    void Awake()
    {
        Inst = this;
    }

    void Start()
    {
        if (LocalPlayerDatabase.LoginInfo == null)
        {
            SceneManager.LoadScene("Loading");
            return;
        }
        LocalPlayerDatabase.OnPlayerInfoChanged += ShowPlayerInfo;
        LocalPlayerDatabase.OnNoticeChanged += ShowNotice;
        ShowPlayerInfo();
        if (!GameRuntimeMP.IsNoticeShowed)
            LocalPlayerDatabase.RefreshNotice();
        LocalPlayerDatabase.RefreshTopOne();
        LocalPlayerDatabase.RefreshGradeSummary();
        LocalPlayerDatabase.RefreshShareInfo();
        LocalPlayerDatabase.RefreshGuide();
        LocalPlayerDatabase.RefreshPlayerInfo();
    }

    void OnDestroy()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= ShowPlayerInfo;
        LocalPlayerDatabase.OnNoticeChanged -= ShowNotice;
        if (Inst == this)
            Inst = null;
    }

    void ShowPlayerInfo()
    {
        var info = LocalPlayerDatabase.PlayerInfo;
        if (info == null)
            return;
        m_NameField.text = info.publicInfo.accountName;
        m_Gold.text = info.gold.ToString();
    }

    void ShowNotice()
    {
        if (!GameRuntimeMP.IsNoticeShowed && m_Notice != null)
            UILobby.Current.Popup(m_Notice);
    }

    /// <summary>
    /// A new server day began: fetches the day's share rewards and the player info with the new
    /// day stamp, then lets OverDayChecker watch for the next day.
    /// </summary>
    public void RefreshOverDayInfo()
    {
        LocalPlayerDatabase.RefreshShareInfo();
        LocalPlayerDatabase.RefreshPlayerInfo(OverDayChecker.Inst.StartTimer);
    }
}

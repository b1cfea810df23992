using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the program in the Loading scene: loads the tables, points GameHttpManager at the server,
/// logs in with the newest history account (as a tourist when there is none or it fails), then
/// loads the lobby.
/// </summary>
public class GameStarter : MonoBehaviour
{
    public string m_ServerURL;

    void Start()
    {
        GameSettings.Inst.ReLoadLocalResources();
        GameHttpManager.Inst.URL = m_ServerURL;
        var accounts = LocalPlayerDatabase.HistoryAccounts;
        if (accounts.Count > 0)
            LocalPlayerDatabase.PlatformAutoLogin(accounts[0].accountName, accounts[0].loginKey, EnterLobby, TouristLogin);
        else
            TouristLogin();
    }

    void TouristLogin()
    {
        LocalPlayerDatabase.TouristLogin(EnterLobby);
    }

    void EnterLobby()
    {
        SceneManager.LoadScene("Lobby");
    }
}

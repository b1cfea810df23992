/*
 * Opens a player's space page when the button is clicked. For the local player it opens that page
 * directly. For anyone else it first fetches their info from the server, passes it to the
 * other-space page and clears that player's new-fans flag. SetPlayerID sets which player and which
 * list slot the button stands for.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PlayerSpaceButton : MonoBehaviour
{
    public UIPage m_OtherSpaceUI;
    public UIPage m_MySpaceUI;
    [SerializeField]
    private uint m_PlayerID = 0;
    [SerializeField]
    private int m_IdxInPage = -1;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        if (m_PlayerID == LocalPlayerDatabase.LoginInfo.roleID)
        {
            UILobby.Current.GoToPage(m_MySpaceUI);
        }
        else
        {
            var req = new GameMessages.HttpRequestPlayerInfo();
            req.requestRoleID = m_PlayerID;
            GameHttpManager.Inst.Send<GameMessages.HttpResponsePlayerInfo>(req, (resp) =>
            {
                UILobby.Current.GoToPage(m_OtherSpaceUI);
                UILobby.Current.CurrentPage().GetComponent<MySpaceUI>().UseOtherPlayerInfo(m_PlayerID, resp);
                ClearNewFansState();
            });
        }
    }

    private void ClearNewFansState()
    {
        // The flag is cleared only for a slot inside the array, so a negative index or a missing
        // array leaves the flags unchanged.
        if (m_IdxInPage >= 0 && GameRuntimeMP.NewFansNotificationState != null && GameRuntimeMP.NewFansNotificationState.Length > m_IdxInPage)
        {
            GameRuntimeMP.NewFansNotificationState[m_IdxInPage] = false;
        }
    }

    public void SetPlayerID(uint playerID, int idxInPage = -1)
    {
        m_PlayerID = playerID;
        m_IdxInPage = idxInPage;
    }
}

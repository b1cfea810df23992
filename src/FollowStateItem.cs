/*
 * Keeps a pair of follow buttons in step with the local follow list. While enabled, the item
 * listens to OnFollowListChanged, and UpdateState re-reads the list on enable, on a new target and
 * on each change. Follow and cancel send their request through LocalPlayerDatabase, then show a
 * tip and raise OnFollowStateChanged when it completes.
 */
using Delegates;
using UnityEngine;

/// <summary>
/// Follow and cancel-follow buttons for one player: m_Follow shows while the local player does not
/// follow them, m_CancelFollow while they do. Cancelling asks first.
/// </summary>
public class FollowStateItem : MonoBehaviour
{
    public GameObject m_Follow;
    public GameObject m_CancelFollow;
    public VoidCallback OnFollowStateChanged;
    private uint m_PlayerID;

    private void OnEnable()
    {
        LocalPlayerDatabase.OnFollowListChanged += UpdateState;
        UpdateState();
    }

    private void OnDisable()
    {
        // Unsubscribing on disable keeps the static event from calling an item that is disabled or
        // destroyed.
        LocalPlayerDatabase.OnFollowListChanged -= UpdateState;
    }

    public void SetFollowInfo(uint playerID, string accountName)
    {
        m_PlayerID = playerID;
        UpdateState();
    }

    private void UpdateState()
    {
        var followed = LocalPlayerDatabase.IsInFollowList(m_PlayerID);
        m_Follow.SetActive(!followed);
        m_CancelFollow.SetActive(followed);
    }

    public void OnClickFollow()
    {
        LocalPlayerDatabase.Follow(m_PlayerID, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsFollowSuccess);
            StateChanged();
        });
    }

    public void OnClickCancelFollow()
    {
        // The id is copied so the confirmed cancel targets the player shown when the button was
        // clicked.
        var playerID = m_PlayerID;
        UILobby.Current.ShowMessageBoxYesNo(Localization.MsgBoxCancelFollow, Localization.MsgBoxConfirm, Localization.MsgBoxCancel, Localization.MsgBoxTitle, () =>
        {
            LocalPlayerDatabase.CancelFollow(playerID, () =>
            {
                UILobby.Current.ShowTips(Localization.TipsFollowCancel);
                StateChanged();
            });
        });
    }

    private void StateChanged()
    {
        if (OnFollowStateChanged != null)
        {
            OnFollowStateChanged();
        }
    }
}

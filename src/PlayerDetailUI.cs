/*
 * Configures a player detail card. Follow and flower controls are hidden for the local player or
 * when operations are prohibited, the header shows the given info, and the space button is hidden
 * while an in-game scene instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDetailUI : MonoBehaviour
{
    public PlayerInfoUI m_PlayerInfo;
    public PlayerSpaceButton m_PlayerSpaceButton;
    public FollowStateItem m_FollowStateItem;
    public FlowerButton m_FlowerButton;

    public void SetInfo(GameMessages.PlayerPublicInfo info, uint playerID, bool prohibitOperation)
    {
        var showFollowAndFlower = playerID != LocalPlayerDatabase.LoginInfo.roleID && !prohibitOperation;
        m_FollowStateItem.gameObject.SetActive(showFollowAndFlower);
        // Both widgets receive the player's details even when they are hidden.
        m_FollowStateItem.SetFollowInfo(playerID, info.accountName);
        m_FlowerButton.gameObject.SetActive(showFollowAndFlower);
        m_FlowerButton.SetFlowerInfo(playerID, info.accountName);
        m_PlayerInfo.UseOtherPlayerInfo(info);
        m_PlayerSpaceButton.gameObject.SetActive(InGameSceneMP.Inst == null);
        m_PlayerSpaceButton.SetPlayerID(playerID);
    }
}

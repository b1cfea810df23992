/*
 * Sends a flower in checked steps: SetFlowerInfo stores the target id, and a click compares the
 * local gold with the configured cost, asks for confirmation, then sends and raises OnFlowerSent
 * once the send completes.
 */
using Delegates;
using UnityEngine;

/// <summary>
/// Sends one player a flower for the settings' coin cost, after asking.
/// </summary>
public class FlowerButton : MonoBehaviour
{
    public VoidCallback OnFlowerSent;
    private uint m_PlayerID;

    public void SetFlowerInfo(uint playerID, string accountName)
    {
        m_PlayerID = playerID;
    }

    public void OnClickSendFlower()
    {
        var cost = LocalPlayerDatabase.Settings.flowerCostCoin;
        // The check is strictly less-than, so gold equal to the cost is enough.
        if (LocalPlayerDatabase.PlayerInfo.gold < cost)
        {
            UILobby.Current.ShowTips(string.Format(Localization.TipsNoEnoughMoney, Localization.Coin));
            return;
        }
        // Copying the id fixes the target at click time, so a SetFlowerInfo call before confirming
        // does not change the receiver.
        var playerID = m_PlayerID;
        UILobby.Current.ShowMessageBoxYesNo(string.Format(Localization.FlowerConfirmFormat, cost), Localization.MsgBoxConfirm, Localization.MsgBoxCancel, Localization.MsgBoxTitle, () =>
        {
            LocalPlayerDatabase.SendFlower(playerID, () =>
            {
                UILobby.Current.ShowTips(Localization.TipsFlowerSent);
                if (OnFlowerSent != null)
                {
                    OnFlowerSent();
                }
            });
        });
    }
}

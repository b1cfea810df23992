/*
 * Fills the flower ranking popup. UseOtherPlayerInfo shows the player's total at once and removes
 * the previous rows. It then asks the server for the top m_Count senders and clones the hidden
 * template once for each returned entry under m_Content.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup listing who sent a player flowers, most first: one m_ItemTemplate clone per sender.
/// </summary>
public class FlowerRankUI : MonoBehaviour
{
    public Text m_Total;
    public Text m_ItemTemplate;
    public Transform m_Content;
    public int m_Count = 20;
    private List<Text> m_Items = new List<Text>();

    private void Awake()
    {
        // The template stays hidden; only its activated clones appear in the list.
        m_ItemTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// playerID 0 and a null info mean the local player.
    /// </summary>
    public void UseOtherPlayerInfo(uint playerID, GameMessages.HttpResponsePlayerInfo info)
    {
        var shown = info != null ? info : LocalPlayerDatabase.PlayerInfo;
        m_Total.text = string.Format(Localization.FlowerReceiveNumFormat, shown.flowerTotalNum);
        // Old rows are destroyed before the request is sent, so a new call starts from an empty
        // list.
        for (int i = 0; i < m_Items.Count; ++i)
        {
            Destroy(m_Items[i].gameObject);
        }
        m_Items.Clear();
        var req = new GameMessages.HttpRequestFlowerDetails();
        // Leaving requestRoleID unset for id 0 asks for the local player's senders.
        if (playerID != 0)
        {
            req.requestRoleID = playerID;
        }
        // The request covers ranks 1 to m_Count, which is 1 to 20 with the default.
        req.startID = 1;
        req.endID = m_Count;
        GameHttpManager.Inst.Send<GameMessages.HttpResponseFlowerDetails>(req, (resp) =>
        {
            // The response arrays are read in step by index, so publicInfo and flowerNum must be
            // at least as long as roleID.
            for (int i = 0; i < resp.roleID.Length; ++i)
            {
                var item = Instantiate(m_ItemTemplate);
                item.text = resp.publicInfo[i].accountName + " " + string.Format(Localization.CountFormat, resp.flowerNum[i]);
                item.transform.SetParent(m_Content, false);
                item.gameObject.SetActive(true);
                m_Items.Add(item);
            }
        });
    }
}

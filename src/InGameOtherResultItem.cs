/*
 * Fills one result row from a player's summary and name info. It keeps that player's public info,
 * id and NPC flag so ShowPlayerDetail can later open the detail popup for the same player. SetInfo
 * must therefore run before ShowPlayerDetail.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameOtherResultItem : MonoBehaviour
{
	public UIRankText m_Rank;
	public Text m_ItemName;
	public Text m_FinalLength;
	public Text m_MaxLength;
	public Text m_Kill;
	public Text m_AccountName;
	public FollowStateItem m_FollowStatus;
	public RemoteTexture m_HeadIcon;
	public UIStateImage m_Sex;
	public UIPopup m_PlayerDetailUI;

	private GameMessages.PlayerPublicInfo m_PlayerInfo;
	private uint m_SlitherId;
	private bool m_IsNPC;

	public void SetInfo(GameMessages.PlayerSummaryInfo info, GameMessages.NameInfo nameInfo, int rank, uint slitherId)
	{
		if (m_Rank != null)
		{
			m_Rank.current = rank.ToString();
		}

		// The NPC check decides whether the follow control is shown, and it is also passed to the
		// detail popup.
		m_IsNPC = InGameSceneMP.Inst.IsNpc(slitherId);

		m_ItemName.text = nameInfo.name;
		// Lengths are floored, so 12.9 shows as "12".
		m_FinalLength.text = Mathf.FloorToInt(info.length).ToString();
		m_MaxLength.text = Mathf.FloorToInt(info.maxLength).ToString();
		m_Kill.text = info.totalKillCount.ToString();
		m_AccountName.text = nameInfo.publicInfo.accountName;
		m_Sex.StateIndex = nameInfo.publicInfo.sex;
		m_HeadIcon.SetTexture(nameInfo.publicInfo.iconURL, null);
		m_FollowStatus.SetFollowInfo(slitherId, nameInfo.publicInfo.accountName);

		m_FollowStatus.gameObject.SetActive(!m_IsNPC);

		m_PlayerInfo = nameInfo.publicInfo;
		m_SlitherId = slitherId;
	}

	public void ShowPlayerDetail ()
	{
		UILobby.Current.Popup(m_PlayerDetailUI);
		// Reads the popup that the line above just opened and hands it the stored player data.
		UILobby.Current.CurrentPopup().GetComponent<PlayerDetailUI>().SetInfo(m_PlayerInfo, m_SlitherId, m_IsNPC);
	}
}

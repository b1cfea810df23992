/*
 * Builds the final results screen. It turns off the game scene object and fills the local name and
 * coin reward, or the witness player's info. It adds a row for each ranked player except the last
 * entry, which fills the MVP row. Finally it replaces the waiting placeholders with self-rank data
 * when that exists. If the local player's name info is missing, it loads the lobby instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InGameSummaryUI : MonoBehaviour
{
	public Text m_MyName;
	public UIRankText m_MyRank;
	public Text m_MyLength;
	public Text m_MyMaxLength;
	public Text m_MyKill;
	public Text m_RewardCount;
	public GameObject m_Reward;
	public PlayerInfoUI m_PlayerInfoUI;
	public InGameOtherResultItem m_ResultItemTemplate;
	public InGameOtherResultItem m_MVPItem;
	public Transform m_Content;
	public string m_Waiting;

	void Start ()
	{
		InGameSceneMP.Inst.gameObject.SetActive(false);
		m_ResultItemTemplate.gameObject.SetActive(false);

		uint playerId = InGameSceneMP.Inst.LocalSlitherId;
		GameMessages.NameInfo nameInfo = InGameSceneMP.Inst.GetNameInfo(playerId);
		if (nameInfo == null)
		{
			BackToLobdy();
			return;
		}

		StatisticsReport.Inst.ActiveStat("InGameUI_Summary");

		m_MyName.text = nameInfo.name;
		// Placeholders stay on screen if GameOverSelfRank is null.
		m_MyRank.current = m_Waiting;
		m_MyLength.text = m_Waiting;
		m_MyMaxLength.text = m_Waiting;
		m_MyKill.text = m_Waiting;

		if (GameRuntimeMP.WitnessMode)
		{
			m_Reward.gameObject.SetActive(false);
			m_PlayerInfoUI.UseOtherPlayerInfo(nameInfo.publicInfo);
		}
		else
		{
			m_Reward.gameObject.SetActive(true);
			m_RewardCount.text = string.Format(Localization.CountFormat, GameRuntimeMP.GameRewards.rewardCoins);
		}

		// The last entry of ranks is the MVP and gets no row. Rows are numbered i + 1 by array
		// position, so skipped entries still use up a rank number.
		for (int i = 0; i < GameRuntimeMP.GameOverRanks.ranks.Length - 1; ++i)
		{
			GameMessages.PlayerSummaryInfo info = GameRuntimeMP.GameOverRanks.ranks[i];
			GameMessages.NameInfo userInfo = InGameSceneMP.Inst.GetNameInfo(info.id);
			if (userInfo == null)
			{
				continue;
			}

			InGameOtherResultItem item = GameObject.Instantiate(m_ResultItemTemplate);
			item.gameObject.SetActive(true);
			item.transform.SetParent(m_Content, false);
			item.SetInfo(info, userInfo, i + 1, info.id);
		}

		GameMessages.PlayerSummaryInfo mvpInfo = GameRuntimeMP.GameOverRanks.ranks[GameRuntimeMP.GameOverRanks.ranks.Length - 1];
		GameMessages.NameInfo mvpInfoUser = InGameSceneMP.Inst.GetNameInfo(mvpInfo.id);
		// The MVP row gets rank 0.
		m_MVPItem.SetInfo(mvpInfo, mvpInfoUser, 0, mvpInfo.id);

		if (GameRuntimeMP.GameOverSelfRank != null)
		{
			GameMessages.PlayerSummaryInfo selfInfo = GameRuntimeMP.GameOverSelfRank.rank;
			m_MyRank.current = string.Format(Localization.RankFormat, selfInfo.rank);
			m_MyLength.text = Mathf.FloorToInt(selfInfo.length).ToString();
			m_MyMaxLength.text = Mathf.FloorToInt(selfInfo.maxLength).ToString();
			m_MyKill.text = selfInfo.totalKillCount.ToString();
		}
	}

	public void BackToLobdy()
	{
		// The scene is loaded by the name "Lobby".
		SceneManager.LoadScene("Lobby");
	}
}

/*
 * Leaderboard overlay. Awake builds MaxItem rows plus a separate row for the local player.
 * OnRankSync fills the rows from the server's top-rank list, colours the local player green, and
 * hides the separate row when the local player is already in the list. Update refreshes the
 * separate row each frame, rewriting its text only when the score or rank has changed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the rank, score and name widgets of one leaderboard row.
/// </summary>
public class InGameRankItem : MonoBehaviour
{
	public UIRankText m_Rank;
	public UnityEngine.UI.Text m_Score;
	public UnityEngine.UI.Text m_SlitherName;
}

public class InGameRankUI : GameNetBehaviour
{
	/// <summary>
	/// Number of rows built; topRanks entries past this count are ignored.
	/// </summary>
	private const int MaxItem = 10;

	public InGameRankItem m_RankItemPrefab;
	public GameObject m_MyRank;

	private List<InGameRankItem> m_Items = new List<InGameRankItem>();
	private InGameRankItem m_MyItem;
	private bool m_IsMyItemInRankList;

	private int m_CurrScore;
	private int m_CurrRank;

	void Awake()
	{
		// Runs GameNetBehaviour's Awake first.
		base.Awake();

		// Clones copy the template's inactive state, so each one is activated explicitly below.
		m_RankItemPrefab.gameObject.SetActive(false);

		InGameRankItem item = null;
		for (int i = 0; i < MaxItem; ++i)
		{
			item = GameObject.Instantiate(m_RankItemPrefab);
			item.gameObject.SetActive(true);
			item.transform.SetParent(transform, false);

			item.m_Rank.current = string.Empty;
			item.m_Score.text = string.Empty;
			item.m_SlitherName.text = string.Empty;
			Color color = Color.white;
			item.m_SlitherName.color = color;
			item.m_Score.color = color;
			item.m_Rank.outsideColor = color;

			m_Items.Add(item);
		}

		item = GameObject.Instantiate(m_RankItemPrefab);
		item.gameObject.SetActive(true);
		item.transform.SetParent(m_MyRank.transform, false);

		item.m_Rank.current = string.Empty;
		item.m_Score.text = string.Empty;
		item.m_SlitherName.text = string.Empty;
		Color myColor = Color.green;
		item.m_SlitherName.color = myColor;
		item.m_Score.color = myColor;
		item.m_Rank.outsideColor = myColor;

		m_MyItem = item;
	}

	void Update()
	{
		// Shows dashes when there is no local slither, when it is dead, or when its rank is 0.
		if (InGameScene.Inst.LocalSlither == null || InGameScene.Inst.LocalSlither.Body.IsDead || InGameScene.Inst.LocalSlither.Rank == 0)
		{
			m_MyItem.m_Score.text = "-";
			m_MyItem.m_Rank.current = "-";
			// Forgotten, so the same score and rank are written again on return.
			m_CurrScore = -1;
			m_CurrRank = -1;
		}
		else
		{
			int score = Mathf.FloorToInt(InGameScene.Inst.LocalSlither.IntScore);
			int rank = InGameScene.Inst.LocalSlither.Rank;
			// After game over, the final rank and length from the self-rank summary replace the
			// live values.
			if (GameRuntimeMP.GameOverSelfRank != null)
			{
				GameMessages.PlayerSummaryInfo info = InGameOverUI.GetPlayerSummaryInfo(ref rank);
				if (info != null)
				{
					score = Mathf.FloorToInt(info.length);
				}
			}
			if (score != m_CurrScore)
			{
				m_CurrScore = score;
				m_MyItem.m_Score.text = score.ToString();
			}

			if (rank != m_CurrRank)
			{
				m_CurrRank = rank;
				m_MyItem.m_Rank.current = rank.ToString();
			}
		}

		// The name is filled once, while the text is still empty.
		if(InGameScene.Inst.LocalSlither != null && m_MyItem.m_SlitherName.text.Length == 0)
		{
			m_MyItem.m_SlitherName.text = InGameScene.Inst.LocalSlither.Name;
		}
	}

	public override void OnRankSync(GameMessages.RpcRankSync msg)
	{
		m_IsMyItemInRankList = false;
		for (int i = 0; i < msg.topRanks.Length; ++i)
		{
			if (i < MaxItem)
			{
				m_Items[i].m_Rank.current = (i + 1).ToString();
				m_Items[i].m_Score.text = Mathf.FloorToInt(msg.topRanks[i].score).ToString();
				// In team mode the name is the team name plus member count, for example "Red(4)".
				if(GameRuntimeMP.TeamMode)
				{
					m_Items[i].m_SlitherName.text = string.Format("{0}({1})", InGameSceneMP.Inst.GetTeamInfo((int)msg.topRanks[i].id).name, msg.topRanks[i].slitherNum);
				}
				else if(InGameSceneMP.Inst != null)
				{
					GameMessages.NameInfo nameInfo = InGameSceneMP.Inst.GetNameInfo(msg.topRanks[i].id);
					m_Items[i].m_SlitherName.text = nameInfo != null ? nameInfo.name : string.Empty;
				}
				else
				{
					Slither slither = InGameScene.Inst.FindSlither(msg.topRanks[i].id);
					m_Items[i].m_SlitherName.text = slither != null ? slither.Name : string.Empty;
				}

				InGameRankItem mItem = m_Items[i];
				// Rows are reused between syncs, so colours are reset every time; a row that held
				// the local player earlier turns white again.
				if (msg.topRanks[i].id == InGameScene.Inst.LocalSlitherId)
				{
					Color color = Color.green;
					mItem.m_Rank.outsideColor = color;
					mItem.m_SlitherName.color = color;
					mItem.m_Score.color = color;
					m_IsMyItemInRankList = true;
				}
				else
				{
					Color color = Color.white;
					mItem.m_Rank.outsideColor = color;
					mItem.m_SlitherName.color = color;
					mItem.m_Score.color = color;
				}
			}
		}
		m_MyRank.SetActive(!m_IsMyItemInRankList);

		// Clears leftover rows when the list is shorter; with 6 entries, rows 6 to 9 are blanked.
		if (MaxItem > msg.topRanks.Length)
		{
			for (int i = msg.topRanks.Length; i < MaxItem; ++i)
			{
				m_Items[i].m_Rank.current = string.Empty;
				m_Items[i].m_Score.text = string.Empty;
				m_Items[i].m_SlitherName.text = string.Empty;
			}
		}
	}
}

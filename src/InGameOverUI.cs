/*
 * Steps through the post-match panels: own rank first, then a record panel if score or
 * maxContinueKill beat the stored best, then grade-up if the rewarded grade is above the stored
 * grade. Last, it refreshes local player info and invokes OnEnd. In witness mode the record and
 * grade panels are skipped. All comparisons read LocalPlayerDatabase before the refresh in
 * ShowEnd, so the refresh has to stay last. Each panel hides the continue button for
 * m_MinShowDelay seconds, and the lobby dimmer's button is off while this UI is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

public class InGameOverUI : MonoBehaviour
{
    [System.Serializable]
    public class BreakRecordParams
    {
        public Text m_OldScore;
        public Text m_NewScore;
        public Text m_OldContinueKill;
        public Text m_NewContinueKill;

		public GameObject m_Score;
		public GameObject m_Kill;
    }
    [System.Serializable]
    public class GradeUpParams
    {
        public GradeItem m_OldGrade;
        public GradeItem m_NewGrade;
    }

    public GameObject m_SelfRank;
    public GameObject m_BreakRecord;
    public GameObject m_GradeUp;

    public Text m_SelfRankText;

    public BreakRecordParams m_BreakRecordParams;
    public GradeUpParams m_GradeUpParams;

    public Button m_ContinueButton;
	public float m_MinShowDelay = 1;

	public UnityEvent OnEnd;

    private State m_State;

    void Start()
    {
        m_State = State.ShowSelfRank;
        ShowSelfRank();
    }

    void OnEnable()
    {
        UILobby.Current.m_Dimmer.GetComponent<Button>().enabled = false;
    }

    void OnDisable()
    {
        UILobby.Current.m_Dimmer.GetComponent<Button>().enabled= true;
    }

    void EnableButton ()
    {
        m_ContinueButton.gameObject.SetActive(true);
    }

	void EnableButtonLater ()
	{
		m_ContinueButton.gameObject.SetActive(false);
		// Invoke looks the method up by this name string.
		Invoke("EnableButton", m_MinShowDelay);
	}

    void ShowSelfRank()
    {
		EnableButtonLater();

		m_SelfRank.SetActive(true);
        m_BreakRecord.SetActive(false);
        m_GradeUp.SetActive(false);

        // If GameOverSelfRank is null, the helper leaves this at 0, so the text shows rank 0.
        int selfRank = 0;
        GetPlayerSummaryInfo(ref selfRank);
        m_SelfRankText.text = string.Format(Localization.RankFormat, selfRank);
    }

    void ShowBreakRecord()
    {
		EnableButtonLater();
		m_SelfRank.SetActive(false);
		m_BreakRecord.SetActive(true);
		m_GradeUp.SetActive(false);

		m_BreakRecordParams.m_OldScore.text = LocalPlayerDatabase.PlayerInfo.historyScore.ToString();
		m_BreakRecordParams.m_NewScore.text = GameRuntimeMP.GameOver.maxScore.ToString();
		m_BreakRecordParams.m_OldContinueKill.text = LocalPlayerDatabase.PlayerInfo.maxContinueKill.ToString();
		m_BreakRecordParams.m_NewContinueKill.text = GameRuntimeMP.GameOver.maxContinueKill.ToString();
		// Each row shows only for a value that was actually beaten. With history score 500 and new
		// max 620, the score row shows; with equal kill counts, the kill row stays hidden.
		m_BreakRecordParams.m_Score.SetActive(LocalPlayerDatabase.PlayerInfo.historyScore < GameRuntimeMP.GameOver.maxScore);
		m_BreakRecordParams.m_Kill.SetActive(LocalPlayerDatabase.PlayerInfo.maxContinueKill < GameRuntimeMP.GameOver.maxContinueKill);
	}

    void ShowGradeUp()
    {
		EnableButtonLater();

		m_SelfRank.SetActive(false);
        m_BreakRecord.SetActive(false);
        m_GradeUp.SetActive(true);

		// The old grade comes from stored info that ShowEnd has not yet refreshed.
		m_GradeUpParams.m_OldGrade.SetGrade(LocalPlayerDatabase.PlayerInfo.publicInfo.grade);
		m_GradeUpParams.m_NewGrade.SetGrade(GameRuntimeMP.GameRewards.newGrade);
    }

    private void ShowEnd()
    {
        m_State = State.End;

        // OnEnd runs from both callbacks, so the sequence finishes whether the refresh succeeds or
        // fails.
        LocalPlayerDatabase.RefreshPlayerInfo(
            delegate ()
            {
                OnEnd.Invoke();
            },
            delegate()
            {
                OnEnd.Invoke();
            });
    }

    bool TryShowBreakRecord()
    {
        if (GameRuntimeMP.WitnessMode == true)
        {
            return false;
        }

        if ( LocalPlayerDatabase.PlayerInfo.historyScore < GameRuntimeMP.GameOver.maxScore ||
            LocalPlayerDatabase.PlayerInfo.maxContinueKill < GameRuntimeMP.GameOver.maxContinueKill)
        {
            m_State = State.ShowBreakRecord;
            ShowBreakRecord();
            return true;
        }
        return false;
    }

    bool TryShowGradeUp()
    {
        if (GameRuntimeMP.WitnessMode == true)
        {
            return false;
        }

        if (LocalPlayerDatabase.PlayerInfo.publicInfo.grade < GameRuntimeMP.GameRewards.newGrade)
        {
            m_State = State.ShowGradeUp;
            ShowGradeUp();
            return true;
        }
        return false;
    }

    public void OnContinueClicked()
    {
        // End has no case, so extra clicks after ShowEnd are ignored.
        switch (m_State)
        {
            case State.ShowSelfRank:
                {
                    if (!TryShowBreakRecord())
                    {
                        if (!TryShowGradeUp())
                        {
                            ShowEnd();
                        }
                    }
                }
                break;

            case State.ShowBreakRecord:
                {
                    if (!TryShowGradeUp())
                    {
                        ShowEnd();
                    }
                }
                break;

            case State.ShowGradeUp:
                {
                    ShowEnd();
                }
                break;
        }
    }

	/// <summary>
	/// Writes the final rank into the ref argument and returns the summary. When no self-rank
	/// exists, it returns null and leaves the caller's rank unchanged; InGameRankUI relies on this
	/// to keep the live rank.
	/// </summary>
	public static GameMessages.PlayerSummaryInfo GetPlayerSummaryInfo(ref int rank)
	{
		if(GameRuntimeMP.GameOverSelfRank != null)
		{
			rank = GameRuntimeMP.GameOverSelfRank.rank.rank;
			return GameRuntimeMP.GameOverSelfRank.rank;
		}
		return null;
	}

    private enum State
    {
        ShowSelfRank,
        ShowBreakRecord,
        ShowGradeUp,
        End,
    }
}

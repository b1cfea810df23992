/*
 * Steps through the end-of-guide panels: completion first, then rewards if the guide gave coins or
 * diamonds, then grade-up if this is the grade guide and the player's grade equals m_GradeShown,
 * then OnEnd. Each Continue click moves on through m_State, and panels that don't apply are
 * skipped. Every panel hides the continue button for m_MinShowDelay seconds. While this UI is
 * enabled, the lobby dimmer's button is turned off so clicking the dimmer can't cut the sequence
 * short.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

public class InGameOverGuideUI : MonoBehaviour
{
	[System.Serializable]
	public class RewardParqams
	{
		public Text m_CoinNum;
		public Text m_DiamondNum;

		public GameObject m_Coin;
		public GameObject m_Diamond;
	}
	[System.Serializable]
	public class GradeUpParams
	{
		public GradeItem m_OldGrade;
		public GradeItem m_NewGrade;
	}

	public GameObject m_Complete;
	public GameObject m_Reward;
	public GameObject m_GradeUp;

	public Text m_GuideName;
	public Text m_SelfRankText;

	/// <summary>
	/// Guide id for which the rank line and the grade-up panel apply.
	/// </summary>
	public int m_GradeGuideID;
	/// <summary>
	/// Grade expected after the grade guide; the grade-up panel shows the grade one below it as the
	/// old grade.
	/// </summary>
	public int m_GradeShown;

	public RewardParqams m_RewardParams;
	public GradeUpParams m_GradeUpParams;

	public Button m_ContinueButton;
	public float m_MinShowDelay = 1;
	public UnityEvent OnEnd;

    private int rankHash;
    private State m_State;

	void Start ()
	{
        m_State = State.ShowComplete;
        ShowGuideComplete();
    }

    /// <summary>
    /// Turned back on in OnDisable, so the dimmer works again once this UI goes away.
    /// </summary>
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
		// Invoke finds the method by its name string, so renaming EnableButton would silently stop
		// the button from reappearing.
		Invoke("EnableButton", m_MinShowDelay);
	}

	void ShowGuideComplete()
    {
		EnableButtonLater();
		m_Complete.SetActive(true);
        m_Reward.SetActive(false);
        m_GradeUp.SetActive(false);

        m_GuideName.text = LocalResources.GuideTable.Get(GameRuntimeMP.GuideID).Name;

        // The rank line is written only for the grade guide, and only when a local slither and the
        // text field both exist.
        if (GameRuntimeMP.GuideID == m_GradeGuideID && InGameScene.Inst.LocalSlither != null && m_SelfRankText != null)
        {
            m_SelfRankText.text = string.Format(Localization.RankFormat, InGameScene.Inst.LocalSlither.Rank);
        }
    }

    void ShowReward()
    {
		EnableButtonLater();
		m_Complete.SetActive(false);
		m_Reward.SetActive(true);
		m_GradeUp.SetActive(false);

		m_RewardParams.m_CoinNum.text = string.Format(Localization.CountFormat, GameRuntimeMP.GuideRewards.rewardCoin);
        m_RewardParams.m_DiamondNum.text = string.Format(Localization.CountFormat, GameRuntimeMP.GuideRewards.rewardDiamond);
        // An amount of zero hides that reward's icon; TryShowReward guarantees at least one amount
        // is positive.
        m_RewardParams.m_Coin.SetActive(GameRuntimeMP.GuideRewards.rewardCoin > 0);
        m_RewardParams.m_Diamond.SetActive(GameRuntimeMP.GuideRewards.rewardDiamond > 0);
    }

    void ShowGradeUp()
    {
		EnableButtonLater();
		m_Complete.SetActive(false);
		m_Reward.SetActive(false);
		m_GradeUp.SetActive(true);

		// With m_GradeShown 3 the panel shows 2 moving to 3.
		m_GradeUpParams.m_OldGrade.SetGrade(m_GradeShown - 1);
        m_GradeUpParams.m_NewGrade.SetGrade(m_GradeShown);
    }

    private void ShowEnd()
    {
        m_State = State.End;
       
        OnEnd.Invoke();
    }
       
    bool TryShowReward()
    {
        // Null rewards, or zero coins and zero diamonds, skip the reward panel.
        if (GameRuntimeMP.GuideRewards != null)
        {
            if (GameRuntimeMP.GuideRewards.rewardCoin > 0 ||
                GameRuntimeMP.GuideRewards.rewardDiamond > 0)
            {
                m_State = State.ShowReward;
                ShowReward();
                return true;
            }
        }
        return false;
    }

	bool TryShowGradeUp ()
	{
		// The grade must equal m_GradeShown exactly; any other grade skips the panel.
		if (GameRuntimeMP.GuideID == m_GradeGuideID && LocalPlayerDatabase.PlayerInfo.publicInfo.grade == m_GradeShown)
		{
			m_State = State.ShowGradeUp;
			ShowGradeUp();

			return true;
		}
		return false;
	}

	public void OnContinueClicked()
    {
        // End has no case, so clicks after the sequence finishes do nothing.
        switch (m_State)
        {
            case State.ShowComplete:
                {
                    if (!TryShowReward())
                    {
						if (!TryShowGradeUp())
						{
							ShowEnd();
						}
                    }
                }
                break;

            case State.ShowReward:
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

    private enum State
    {
        ShowComplete,
        ShowReward,
        ShowGradeUp,
        End,
    }
}

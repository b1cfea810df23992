/*
 * Fills a player-space page with stats, ranks, relation counts and action buttons. It shows the
 * local player, or another player after UseOtherPlayerInfo sets a nonzero ID. Enabling the page
 * and player-info change events set a dirty flag, and Update then redraws everything once from the
 * matching info source. The follow and flower widgets call back into UpdateRelationCount. For
 * another player that method refreshes counts from the server, and for self it asks the local
 * database. Click handlers open the photo page and the flower-rank and grade popups, or start a
 * game that watches or joins the viewed player, reporting which page the entry came from.
 */
using UnityEngine;
using UnityEngine.UI;

public class MySpaceUI : MonoBehaviour
{
    public GameObject m_Container;
    public Text m_Title;
    public UIRankText m_GradeRank;
    public Text m_TrophyCount;
    public UIRankText m_TrophyRank;
    public Text m_HistoryScore;
    public UIRankText m_ScoreRank;
    public Text m_KillCount;
    public UIRankText m_KillRank;
    public Text m_MaxContinueKill;
    public Text m_ChampionCount;
    public Text m_Follow;
    public Text m_Fans;
    public Text m_Flowers;
    public FollowStateItem m_FollowStatus;
    public FlowerButton m_FlowerButton;
    public UIStateItem m_WatchAndJoin;
    public PlayerInfoUI m_PlayerInfoUI;
    public UIPage m_PhotoUI;
    public UIPopup m_GradeInfoUI;
    public UIPopup m_FlowerRankUI;
    public GameObject m_RedPointAccount;
    public GameObject m_PhotoButton;
    public GameObject m_AccountButton;
    private bool m_IsDirty = false;
    /// <summary>
    /// Zero means the page shows the local player. Any other value selects m_OtherPlayerInfo.
    /// </summary>
    private uint m_OtherPlayerID = 0;
    private GameMessages.HttpResponsePlayerInfo m_OtherPlayerInfo = null;

    private void MarkDirty()
    {
        m_IsDirty = true;
    }

    private void Update()
    {
        if (m_IsDirty)
        {
            UpdateContent();
            m_IsDirty = false;
        }
    }

    private void OnEnable()
    {
        // Marking dirty before subscribing makes the first frame after enabling draw current data.
        MarkDirty();
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
    }

    private void OnDisable()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
    }

    private void UpdateContent()
    {
        var info = m_OtherPlayerID != 0 ? m_OtherPlayerInfo : LocalPlayerDatabase.PlayerInfo;
        // Until info exists, both the stats container and the player header are hidden.
        if (info == null)
        {
            m_Container.SetActive(false);
            m_PlayerInfoUI.gameObject.SetActive(false);
        }
        else
        {
            m_Container.SetActive(true);
            m_PlayerInfoUI.gameObject.SetActive(true);
            // A rank of 0 means unranked, so the NotInRank text is shown instead of a number.
            m_GradeRank.current = info.gradeRank == 0 ? Localization.NotInRank : info.gradeRank.ToString();
            m_TrophyCount.text = info.trophyCount.ToString();
            m_TrophyRank.current = info.trophyRank == 0 ? Localization.NotInRank : info.trophyRank.ToString();
            m_HistoryScore.text = string.Format(Localization.ScoreFormat, info.historyScore);
            m_ScoreRank.current = info.scoreRank == 0 ? Localization.NotInRank : info.scoreRank.ToString();
            m_KillCount.text = info.killCount.ToString();
            m_KillRank.current = info.killRank == 0 ? Localization.NotInRank : info.killRank.ToString();
            m_MaxContinueKill.text = info.maxContinueKill.ToString();
            m_ChampionCount.text = info.championCount.ToString();
            m_Follow.text = string.Format(Localization.FollowNumFormat, info.followNum);
            m_Fans.text = string.Format(Localization.FansNumFormat, info.fansNum);
            m_Flowers.text = string.Format(Localization.FlowerNumFormat, info.flowerTotalNum);
            if (m_WatchAndJoin != null)
            {
                // Watch and join appear only for another player. Their state is 1 while that
                // player is in a game and 0 otherwise.
                m_WatchAndJoin.gameObject.SetActive(m_OtherPlayerID != 0);
                m_WatchAndJoin.state = info.isInGame ? 1 : 0;
            }
            if (m_FollowStatus != null)
            {
                m_FollowStatus.gameObject.SetActive(m_OtherPlayerID != 0);
                // The callback is assigned with =, so repeated redraws replace it instead of
                // stacking copies.
                m_FollowStatus.OnFollowStateChanged = UpdateRelationCount;
                m_FollowStatus.SetFollowInfo(m_OtherPlayerID, info.publicInfo.accountName);
            }
            if (m_FlowerButton != null)
            {
                // The flower button is set up for self too, and then receives ID 0.
                m_FlowerButton.OnFlowerSent = UpdateRelationCount;
                m_FlowerButton.SetFlowerInfo(m_OtherPlayerID, info.publicInfo.accountName);
            }
            if (m_Title != null)
            {
                m_Title.text = string.Format(Localization.PlayerSpaceFormat, info.publicInfo.accountName);
            }
            if (m_RedPointAccount != null)
            {
                m_RedPointAccount.gameObject.SetActive(false);
                // The red point shows only for tourist logins at or above the grade limit. The
                // local player's grade is checked even when another player is shown.
                if (LocalPlayerDatabase.LoginPlatformID == GameMessages.PlatformID.Tourist &&
                    LocalPlayerDatabase.PlayerInfo.publicInfo.grade >= LocalPlayerDatabase.Settings.redPointAccountGradeLimit)
                {
                    m_RedPointAccount.gameObject.SetActive(true);
                }
            }
            if (m_PhotoButton != null)
            {
                m_PhotoButton.SetActive(!LocalPlayerDatabase.Settings.disablePhoto);
            }
            if (m_AccountButton != null)
            {
                m_AccountButton.SetActive(!LocalPlayerDatabase.Settings.disableAccount);
            }
        }
    }

    private void UpdateRelationCount()
    {
        if (m_OtherPlayerID != 0)
        {
            var req = new GameMessages.HttpRequestRelationCount();
            req.requestRoleID = m_OtherPlayerID;
            // Counts from the response are written straight into the cached other-player info, and
            // the page redraws on the next Update.
            GameHttpManager.Inst.Send<GameMessages.HttpResponseRelationCount>(req, (resp) =>
            {
                m_OtherPlayerInfo.fansNum = resp.fansNum;
                m_OtherPlayerInfo.followNum = resp.followNum;
                m_OtherPlayerInfo.flowerTotalNum = resp.flowerTotalNum;
                m_OtherPlayerInfo.flowerSenderNum = resp.flowerSenderNum;
                MarkDirty();
            });
        }
        else
        {
            LocalPlayerDatabase.RefreshRelationCount();
        }
    }

    public void UseOtherPlayerInfo(uint playerID, GameMessages.HttpResponsePlayerInfo info)
    {
        m_OtherPlayerID = playerID;
        m_OtherPlayerInfo = info;
        // The header widget is updated at once with the new player's public info.
        m_PlayerInfoUI.UseOtherPlayerInfo(m_OtherPlayerInfo.publicInfo);
        MarkDirty();
    }

    public void OnClickWitness()
    {
        ReportEnterFromEvent(GameMessages.Event.WITNESS);
        // Passing false starts watching, and the join handler below passes true.
        EnterMainGame.Inst.StartGame(GameLobbyUI.Inst.m_NameField.text, m_OtherPlayerID, false);
    }

    public void OnClickJoinRoom()
    {
        ReportEnterFromEvent(GameMessages.Event.JOIN_ROOM);
        EnterMainGame.Inst.StartGame(GameLobbyUI.Inst.m_NameField.text, m_OtherPlayerID, true);
    }

    public void OnClickPhotoUI()
    {
        if (m_OtherPlayerID != 0)
        {
            var req = new GameMessages.HttpRequestPhotoList();
            req.requestRoleID = m_OtherPlayerID;
            // The page switch waits for the response, so the photo page receives the other
            // player's list as soon as it opens. CurrentPage is read right after GoToPage, so it
            // returns the photo page.
            GameHttpManager.Inst.Send<GameMessages.HttpResponsePhotoList>(req, (resp) =>
            {
                UILobby.Current.GoToPage(m_PhotoUI);
                UILobby.Current.CurrentPage().GetComponent<MyPhotoUI>().UseOtherPhotoList(m_OtherPlayerInfo.publicInfo, resp);
            });
        }
        else
        {
            UILobby.Current.GoToPage(m_PhotoUI);
        }
    }

    public void OnClickFlowerRank()
    {
        UILobby.Current.Popup(m_FlowerRankUI);
        // For the local player this passes ID 0 and whatever other-player info is cached.
        UILobby.Current.CurrentPopup().GetComponent<FlowerRankUI>().UseOtherPlayerInfo(m_OtherPlayerID, m_OtherPlayerInfo);
    }

    public void OnClickGradeInfo()
    {
        var level = m_OtherPlayerID != 0 ? m_OtherPlayerInfo.publicInfo.grade : LocalPlayerDatabase.PlayerInfo.publicInfo.grade;
        UILobby.Current.Popup(m_GradeInfoUI);
        UILobby.Current.CurrentPopup().GetComponent<GradeInfoUI>().SetGrade(level);
    }

    public void ShowNotInGameTips()
    {
        UILobby.Current.ShowTips(Localization.TipsNotInGame, 1);
    }

    private void ReportEnterFromEvent(GameMessages.Event eventID)
    {
        // An entry is reported only from a social or ranks page, with the enter-state value sent
        // as integer text. Nothing is reported from any other page or when there is no top page.
        var stateUI = UILobby.Current.GetTopStateCurrentPage();
        if (stateUI == null)
        {
            return;
        }
        if (stateUI.GetComponent<SocialUI>() != null)
        {
            LocalPlayerDatabase.ReportEvent(eventID, ((int)GameMessages.EnterState.ENTER_STATE_SOCIAL).ToString());
        }
        else if (stateUI.GetComponent<RanksUI>() != null)
        {
            LocalPlayerDatabase.ReportEvent(eventID, ((int)GameMessages.EnterState.ENTER_STATE_RANK).ToString());
        }
    }
}

/*
 * Runs the multiplayer match scene by mirroring server state. Server message handlers create, sync
 * and remove SlitherMP objects in m_SlitherList and pass bean messages to BeanManager. Name syncs
 * are cached so every slither can be labeled with its name, team and area. Awake reads
 * GameRuntimeMP.SceneInitialize for the map size and camera start, and Start tells the server the
 * scene has loaded. Collision queries test a body's head against other bodies and the circular
 * border. Game over stores results in GameRuntimeMP and fetches rewards unless in witness mode,
 * while disconnects, errors and long pauses lead back to the lobby.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using GameMessages;
using Delegates;
using Boomlagoon.JSON;
using System;
using System.Linq;

public class InGameSceneMP : InGameScene
{
    /// <summary>
    /// Awake sets both its position and its scale from the scene radius, so its position is the map
    /// center used by MapCenter and OverlapBorder.
    /// </summary>
    public Transform m_Border;
    public SlitherMP m_PlayerPrefab;
    public SlitherMP m_OtherPrefab;
    public Transform m_SlitherContainer;

    /// <summary>
    /// Seconds of real time the app may stay paused; resuming after longer forces a disconnect and
    /// a return to the lobby.
    /// </summary>
    public float m_MaxPauseTime = 20;

    public UITipsBox m_InGameWitnessTips;

    public GameObject m_UI;

    /// <summary>
    /// Every live slither, the local one included; handlers search this list by id.
    /// </summary>
    List<SlitherMP> m_SlitherList = new List<SlitherMP>();
    /// <summary>
    /// Latest NameInfo per slither id; a later sync for the same id overwrites the earlier entry.
    /// </summary>
    Dictionary<uint, NameInfo> m_NamesFromServer = new Dictionary<uint, NameInfo>();
    /// <summary>
    /// Team per team order id; only the first name sync seen for a team sets its name, and later
    /// ones leave it unchanged.
    /// </summary>
    Dictionary<int, TeamInfo> m_TeamInServer = new Dictionary<int, TeamInfo>();
    SlitherMP m_PlayerMP;
    /// <summary>
    /// Real time at Start or at the last pause, compared against the time of resume.
    /// </summary>
    float m_PauseTime;
    float m_Scale;
    /// <summary>
    /// Set once a lobby return is under way, so the disconnect handlers do not show a second
    /// room-closed box.
    /// </summary>
    bool m_BackToLobby;
    /// <summary>
    /// Server id of the local slither, set on respawn; head syncs never remove or create this id.
    /// </summary>
    uint m_PlayerId;

    public static InGameSceneMP Inst;

    #region Public Getter

    public float deltaTime
    {
        get
        {
            // Capped at 0.1 seconds, so a 0.5 second hitch still advances per-frame work by only
            // 0.1.
            return Mathf.Min(UnityEngine.Time.deltaTime, 0.1f);
        }
    }

    public float Time
    {
        get
        {
            return UnityEngine.Time.time;
        }
    }

    public override List<Slither> Slithers
    {
        get
        {
            return UpdateCacheSlithers(m_SlitherList);
        }
    }
    
    public override float GameTime
    {
        get
        {
            // Server time left minus wall-clock seconds since entering; e.g. 300 left and 120
            // elapsed gives 180, and the value goes negative once time runs out.
            float consume = (float)(DateTime.Now - GameRuntimeMP.EnterGameTime).TotalSeconds;
            return GameRuntimeMP.SceneInitialize.timeLeft - consume;
        }
    }

    public override float MapRadius
    {
        get
        {
            return m_Scale;
        }
    }


    public override uint LocalSlitherId
    {
        get
        {
            return m_PlayerId;
        }
    }

    public override Vector2 MapCenter
    {
        get
        {
            return m_Border.transform.position;
        }
    }

    public override Slither LocalSlither
    {
        get
        {
            return m_PlayerMP;
        }
    }

    public override bool m_ReConnecting
    {
        get
        {
            return GameNetManager.Inst.ReConnecting;
        }
    }
    #endregion

    #region Esential Functions

    void Awake()
    {
        Inst = this;
        // Without login info the scene returns to Loading and skips base Awake and the map setup.
        if (LocalPlayerDatabase.LoginInfo == null)
        {
            SceneManager.LoadScene("Loading");
            return;
        }

        base.Awake();
        RpcSceneInitialize initInfo = GameRuntimeMP.SceneInitialize;
        
        // The map center sits at (radius, radius) and the border is scaled by the radius.
        m_Border.transform.position = new Vector3(initInfo.sceneRadius, initInfo.sceneRadius, 0);
        m_Border.localScale = Vector3.one * initInfo.sceneRadius;
        m_Scale = initInfo.sceneRadius;
        m_Camera.transform.position = GameRuntimeMP.SceneInitialize.initialPos;
    }

    void Start()
    {
        // Seeds the pause timer so that a resume is measured from scene start if no pause came
        // first.
        m_PauseTime = UnityEngine.Time.realtimeSinceStartup;
        GameNetManager.Inst.Send<CmdSceneLoadComplete>(new CmdSceneLoadComplete());
        Debug.Log("CmdSceneLoadComplete");
    }
    
    void OnApplicationPause(bool pause)
    {

        //Send pause state
        CmdPause pauseCmd = new CmdPause();
        pauseCmd.pause = pause;
        // The pause send is guarded because the net manager may not exist.
        if (GameNetManager.Inst != null)
        {
            GameNetManager.Inst.Send<CmdPause>(pauseCmd);
        }
        
        //Check pause
        if (pause)
        {
            m_PauseTime = UnityEngine.Time.realtimeSinceStartup;
        }
        else
        {
            // E.g. paused at 100 s and resumed at 125 s gives 25, above the default 20, so the
            // match is left.
            float pausedTime = UnityEngine.Time.realtimeSinceStartup - m_PauseTime;
            if (pausedTime > m_MaxPauseTime)
            {
                m_BackToLobby = true;
                GameNetManager.Inst.Disconnect();
                UILobby.Current.ShowMessageBoxOK(Localization.MsgBoxLongLeaveGame, Localization.MsgBoxOK, 
                    Localization.MsgBoxTitle, BackToLobby);
            }
        }
    }
    void ShowRoomClosed()
    {
        // Runs one second after a disconnect and does nothing if the game ended or a lobby return
        // started in the meantime.
        if (m_GameOver || m_BackToLobby)
            return;
        UILobby.Current.ShowMessageBoxOK(Localization.MsgBoxRoomClosed, Localization.MsgBoxOK,
            Localization.MsgBoxTitle, BackToLobby);
    }
    public override void BackToLobby()
    {
        // Disconnects before the base class handles the lobby return.
        GameNetManager.Inst.Disconnect();
        base.BackToLobby();
    }
    #endregion

    #region Net Message Delegates
    public override void OnDisconnected()
    {
        Debug.Log("Disconnected");
        if(!m_GameOver && !m_BackToLobby)
        {
            // Delayed by one second through Unity Invoke; ShowRoomClosed checks the flags again
            // when it runs.
            Invoke("ShowRoomClosed", 1);
        }
    }
    public override void OnRemoteError(RpcError msg)
    {
        // Only a nonzero error state shows a box and marks the lobby return, but the connection is
        // dropped in either case.
        if (msg.errorState != 0)
        {
            m_BackToLobby = true;
            Debug.LogWarning("RpcError:" + msg.errorState);
            var errorInfo = LocalResources.ErrorTable.Get(msg.errorState);
            UILobby.Current.ShowMessageBoxOK(errorInfo.Error, Localization.MsgBoxOK,
                Localization.MsgBoxTitle, BackToLobby);
        }
        GameNetManager.Inst.Disconnect();
    }
    public override void OnSystemError(int error)
    {
        // Shows the error text as a brief tip without leaving the match.
        UILobby.Current.ShowTips(LocalResources.ErrorTable.Get(error).Error, 1);
    }

    public override void OnReSpawn(RpcReSpawn msg)
    {
        base.OnReSpawn(msg);
        // Set before CreatePlayer so that head syncs treat this id as the local one.
        m_PlayerId = msg.playerID;

        // A respawn clears all beans and slithers and rebuilds only the local player; other
        // slithers come back through later head syncs.
        DestroyAllBean();
        DestroyAllSlithers();
        CreatePlayer(msg);
        Debug.Log("OnReSpawn:" + msg.playerID);
    }

    public override void OnBeanSpawned(RpcBeanSpawned msg)
    {
        for (int i = 0; i < msg.beans.Length; i++)
            BeanManager.Inst.AddBean(msg.beans[i]);
    }

    public override void OnBeanDevoured(RpcBeanDevoured msg)
    {
        for (int i = 0; i < msg.beanIDs.Length; i++)
        {
            // The bean and slither id arrays are indexed together; a devourer not known locally
            // passes a null body.
            var slither = FindSlither(msg.slitherIDs[i]);
            BeanManager.Inst.DevoureBean(msg.beanIDs[i], slither != null ? slither.Body : null, msg.kill);
        }
    }

    public override void OnBeanFromSlitherSpawned(RpcBeanFromSlitherSpawned msg)
    {
        for (int i = 0; i < msg.beans.Length; i++)
            BeanManager.Inst.UpdateBean(msg.beans[i]);
    }

    public override void OnBeanRefresh(RpcBeanRefresh msg)
    {
        BeanManager.Inst.Refresh(msg.beans);
    }

    public override void OnBeanFromSlitherRefresh(RpcBeanFromSlitherRefresh msg)
    {
        for (int i = 0; i < msg.beans.Length; i++)
        {
            BeanManager.Inst.UpdateBean(msg.beans[i]);
        }
    }

    public override void OnSlitherHeadSync(RpcSlitherHeadSync msg)
    {
        // Remove outdated slithers
        for (int index = 0; index < m_SlitherList.Count; )
        {
            var id = m_SlitherList[index].Id;
            if (id != m_PlayerId && !ContainesSlitherID(msg.slithers, id))
            {
                var slither = m_SlitherList[index];
                // Destruction waits for the body's die delay so the death can play first.
                Destroy(slither.gameObject, slither.Body.m_DieDestroyDelay);
                slither.Body.Die();
                m_SlitherList.RemoveAt(index);
            }
            else
                index++;
        }

        // Update or add slithers info
        for (int i = 0; i < msg.slithers.Length; i++)
        {
            var info = msg.slithers[i];
            var slither = FindSlitherMP(info.id);
            // An unknown id other than the local one gets a new slither from the other-player
            // prefab; the local id is only synced, never created here.
            if (info.id != m_PlayerId && slither == null)
            {
                slither = Instantiate<SlitherMP>(m_OtherPrefab);
                slither.transform.SetParent(m_SlitherContainer, false);
                SetSlitherNameAndArea(slither, info.id);
                m_SlitherList.Add(slither);
            }
            // Null only for the local id while no local player exists, e.g. after OnRpcKiller
            // removed it.
            if (slither != null)
                slither.Sync(info, msg.playerInfo);
        }
    }

    public override void OnSlitherBodySync(RpcSlitherBodySync msg)
    {
        for (int i = 0; i < msg.slithers.Length; i++)
        {
            var info = msg.slithers[i];
            // Body data for ids that no head sync has created yet is dropped.
            var slither = FindSlitherMP(info.id);
            if (slither != null)
                slither.Sync(info);
        }
    }

    public override void OnRpcKiller(RpcKiller msg)
    {
        if (m_PlayerMP != null)
        {
            // Removes the local slither after its death delay.
            Destroy(m_PlayerMP.gameObject, m_PlayerMP.Body.m_DieDestroyDelay);
			m_PlayerMP.Body.Die();
            m_SlitherList.Remove(m_PlayerMP);
        }
        if (GameRuntimeMP.WitnessMode)
        {
            PlayerController.InvokeDead();
        }
        Debug.Log("OnRpcKiller");
    }

    void CreatePlayer(RpcReSpawn msg)
    {
        InGameUI.Inst.SetBlack();
        InGameUI.Inst.FadeScreen();
        
        // In witness mode the local slither uses the other-player prefab.
        m_PlayerMP = Instantiate<SlitherMP>(GameRuntimeMP.WitnessMode ? m_OtherPrefab : m_PlayerPrefab);
        m_PlayerMP.transform.SetParent(m_SlitherContainer, false);
        // The head sync comes first because SlitherMP reads its id and skin from the head info.
        m_PlayerMP.Sync(msg.head, msg.playerInfo);
        m_PlayerMP.Sync(msg.body);
        SetSlitherNameAndArea(m_PlayerMP, msg.playerID);
        m_SlitherList.Add(m_PlayerMP);
    }

    public override void OnNameSync(RpcNameSync msg)
    {
        for (int i = 0; i < msg.names.Length; i++)
        {
            var info = msg.names[i];
            if (!m_NamesFromServer.ContainsKey(info.id))
                m_NamesFromServer.Add(info.id, info);
            else
                m_NamesFromServer[info.id] = info;

            if (!m_TeamInServer.ContainsKey(info.teamOrderID))
            {
                var team = new TeamInfo();
                team.teamOrderID = info.teamOrderID;
                team.name = info.teamName;

                m_TeamInServer.Add(team.teamOrderID, team);
            }
        }

        // Every existing slither is relabeled, since names can arrive after a slither was created.
        for (int index = 0; index < m_SlitherList.Count; index++)
        {
            SetSlitherNameAndArea(m_SlitherList[index], m_SlitherList[index].Id);
        }
    }

    void SetSlitherNameAndArea(SlitherMP slither, uint id)
    {
        // Ids with no name entry keep their current name and area.
        if (m_NamesFromServer.ContainsKey(id))
        {
            if (!GameRuntimeMP.TeamMode)
            {
                slither.Name = m_NamesFromServer[id].name;
            }
            else
            {
                // Team mode puts the team name in brackets before the name, e.g. team Red and name
                // Snake give [Red]Snake.
                slither.Name = string.Format("[{0}]{1}", m_NamesFromServer[id].teamName, m_NamesFromServer[id].name);
            }
            
            slither.playerArea = m_NamesFromServer[id].publicInfo.area;
        }
    }

    #endregion

    #region Public Functions 

    //overlapp anyother's body
    public override uint OverlapAnyOtherSlitherBody(SlitherBody bodyToCheck, float distanceFromBodyHead = 0f)
    {
        // The probe point lies distanceFromBodyHead ahead of the head, along the direction it
        // faces.
        Vector2 headWorldPos = bodyToCheck.m_Head.position + bodyToCheck.m_Head.up * distanceFromBodyHead;

        for (int i = 0; i < m_SlitherList.Count; i++)
        {
            var other = m_SlitherList[i].Body;
            // Skips the body being checked and any dead body.
            if (other == bodyToCheck || other.IsDead)
                continue;
            // A cheap bounds test comes first; points are scanned only when the probe is inside
            // the other body's bounds.
            var bounds = other.Bounds;
            if (bounds.Contains(headWorldPos))
            {
                // Squared to compare with sqrMagnitude; e.g. widths 1 and 1 with threshold 0.8
                // give 0.8, squared 0.64.
                float collisionDis = (other.Width + bodyToCheck.Width) * 0.5f * m_CollisionThreshold;
                collisionDis *= collisionDis;
                List<Vector2> bodyPoints = other.Points;
                // The server's head and tail distances become point counts through the checked
                // body's spacing; e.g. 2 / 0.5 skips the first 4 points, and the tail count skips
                // points at the end.
                int headIndex = (int)(GameRuntimeMP.SceneInitialize.collisionDistanceHead / bodyToCheck.m_DensityInterval);
                int tailIndex = (int)(GameRuntimeMP.SceneInitialize.collisionDistanceTail / bodyToCheck.m_DensityInterval);
                for (int index = headIndex; index < bodyPoints.Count - tailIndex; index++)
                {
                    float sqrDis = (bodyPoints[index] - headWorldPos).sqrMagnitude;
                    if (sqrDis < collisionDis)
                    {
                        // Returns the id of the first body hit; 0 means no hit.
                        return m_SlitherList[i].Id;
                    }
                }
            }
        }
        return 0;
    }

    //overlapp border
    public override bool OverlapBorder(SlitherBody bodyToCheck, float distanceFromBodyHead = 0f)
    {
        Vector2 centerWorldPos = bodyToCheck.m_Head.position + bodyToCheck.m_Head.up * distanceFromBodyHead;
        // Adds the width times (threshold minus one half); e.g. width 2 and threshold 0.8 add 0.6,
        // so a probe 99.5 from the center of a radius 100 map counts as touching.
        float distance = Vector3.Distance(centerWorldPos, m_Border.transform.position) + bodyToCheck.Width * (m_CollisionThreshold - 0.5f);

        if (distance >= GameRuntimeMP.SceneInitialize.sceneRadius)
            return true;

        return false;
    }

    public NameInfo GetNameInfo(uint id)
    {
        if (m_NamesFromServer.ContainsKey(id))
        {
            return m_NamesFromServer[id];
        }
        return null;
    }

    public int GetSkinID(uint sid)
    {
        var nameInfo = Inst.GetNameInfo(sid);
        // Falls back to the first skin in the table when the id has no name info or its skinID is
        // not in the table.
        int playerSkin = LocalResources.SkinTable[0].Id;
        if (nameInfo != null && LocalResources.SkinTable.Find(nameInfo.skinID) != null)
        {
            playerSkin = nameInfo.skinID;
        }
        return playerSkin;
    }

    public TeamInfo GetTeamInfo(int teamId)
    {
        if (m_TeamInServer.ContainsKey(teamId))
        {
            return m_TeamInServer[teamId];
        }

        return null;
    }

    public bool IsNpc(uint id)
    {
        // Unknown ids count as non-NPC.
        if (m_NamesFromServer.ContainsKey(id))
        {
            return m_NamesFromServer[id].npc;
        }

        return false;
    }
    #endregion

    #region Destroy Functions

    public override void DestroyAllBean()
    {
        BeanManager.Inst.Clear();
    }

    public override void DestroyAllSlithers()
    {
        // Iterates backward so RemoveAt does not shift unvisited items; objects are destroyed at
        // once, with no death delay.
        for (int index = m_SlitherList.Count - 1; index >= 0; index--)
        {
            Destroy(m_SlitherList[index].gameObject);
            m_SlitherList.RemoveAt(index);
        }
    }

    #endregion

    SlitherMP FindSlitherMP(uint id)
    {
        for (int i = 0; i < m_SlitherList.Count; i++)
        {
            if (m_SlitherList[i].Id == id)
                return m_SlitherList[i];
        }
        return null;
    }

    bool ContainesSlitherID(SlitherHeadInfo[] infos, uint id)
    {
        for (int i = 0; i < infos.Length; i++)
            if (infos[i].id == id)
                return true;
        return false;
    }

    public override Slither FindSlither(string name)
    {
        for (int i = 0; i < m_SlitherList.Count; i++)
        {
            // Matches the GameObject name, not the displayed Name that SetSlitherNameAndArea sets.
            if (m_SlitherList[i].name == name)
            {
                return m_SlitherList[i];
            }
        }

        return null;
    }

    public override Slither FindSlither(uint id)
    {
        return FindSlitherMP(id);
    }

    public override void OnGameOverRanks(RpcGameOverRanks msg)
    {
        GameRuntimeMP.GameOverRanks = msg;
        Debug.Log("OnGameOverRanks");
    }

    public override void OnGameOverSelfRank(RpcGameOverSelfRank msg)
    {
        GameRuntimeMP.GameOverSelfRank = msg;
    }

    public override void OnGameOver(RpcGameOver msg)
    {
        // Set first so a disconnect during the rewards request shows no room-closed box.
        m_GameOver = true;
        GameRuntimeMP.GameOver = msg;
        // Players request rewards over HTTP, with a callback that returns to the lobby, and end
        // once the response arrives; witnesses end at once.
        if (!GameRuntimeMP.WitnessMode)
            GameHttpManager.Inst.Send<HttpResponseGameRewards>(new HttpRequestGameRewards(), OnGameRewards, null, () =>
            {
                BackToLobby();
            });
        else
            OnGameEnd.Invoke();
        Debug.Log("OnGameOver");
    }

    void OnGameRewards(HttpResponseGameRewards msg)
    {
        // Rewards are stored before OnGameEnd runs, so its handlers can read them.
        GameRuntimeMP.GameRewards = msg;
        OnGameEnd.Invoke();
        Debug.Log("OnGameRewards");
    }

    public override void OnWitnessNewAdd(RpcWitnessNewAdd msg)
    {
        // Shows the new watcher's name in a one-second tip.
        string message = string.Format(Localization.WitnessWatchingFormat, msg.name);
        m_InGameWitnessTips.Show(message, 1);
    }

}

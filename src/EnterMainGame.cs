/*
 * Drives the handoff from lobby to game: an HTTP start-game request, a socket connection, a login
 * message and a repeated UDP login, then a fade and a scene load. StartGame sends the request and,
 * on its response, connects to the chosen or overridden host; OnConnected then builds and sends
 * CmdLogin. The scene loads only after both RpcSceneInitialize and the UDP confirmation have
 * arrived, in either order. LoadScene copies the collected state into GameRuntimeMP statics for
 * the game scene, and StartGuide skips the network and goes straight to the fade.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class EnterMainGame : GameNetBehaviour
{
    public UIWait m_Wait;
    public UIPopup m_Black;
    public string m_GameScene;
    GameMessages.HttpResponseStartGame _gameStart;
    GameMessages.RpcSceneInitialize _sceneInit;
    GameMessages.CmdLogin _login;
    GameMessages.AreaIP _areaIP;
    string _playerName;
    bool _join;
    bool _teamMode;
    bool _witnessMode;
    bool _sceneLoaded;
    bool _connecting;
    int _guideID;
    static string _gameScene;

    public static EnterMainGame Inst;

    void Awake()
    {
        Inst = this;
        base.Awake();
    }

    public void StartGame(string playerName, uint followID = 0, bool join = false, string overrideHost = null, int overridePort = 0, int overridePortUdp = 0, int playMode = 0)
    {
        // _connecting blocks a second request until the HTTP call returns; both failure callbacks
        // clear it as well.
        if (GameSettings.Inst.ValidateName(playerName) && !_connecting)
        {
            // Drops pending invokes such as an earlier fade or UDP login retries.
            CancelInvoke();
            _gameScene = m_GameScene;

            _join = join;
            _playerName = playerName;
            
            var request = new GameMessages.HttpRequestStartGame();
            request.followID = followID;
            request.join = join;
            request.playMode = playMode;
            // Only playMode 1 is team mode.
            _teamMode = playMode == 1;
            _guideID = 0;
            _connecting = true;
            GameHttpManager.Inst.Send<GameMessages.HttpResponseStartGame>(request, (response) =>
            {
                UIWait.Show(m_Wait, true);
                
                _gameStart = response;
                _areaIP = AreaPings.FindBestAreaIP(response.areaIPs);
                _connecting = false;

                if (overrideHost != null)
                    GameNetManager.Inst.Connect(overrideHost, overridePort, overridePortUdp);
                else
                    GameNetManager.Inst.Connect(_areaIP.ip, _areaIP.port, _areaIP.portUdp);

            }, () => _connecting = false, () => _connecting = false);
        }
    }

    public void StartGuide(string playerName, int guideID)
    {
        if (GameSettings.Inst.ValidateName(playerName))
        {
            CancelInvoke();
            var info = LocalResources.GuideTable.Get(guideID);
            _gameScene = info.SceneName;
            _playerName = playerName;
            _teamMode = false;
            _witnessMode = false;
            _guideID = guideID;
            if (!string.IsNullOrEmpty(info.Name))
                UILobby.Current.ShowTips(string.Format(Localization.TipsEnterGuide, info.Name));
            Invoke("FadeInToGame", 0.5f);
        }
    }

    void StartLogin(GameMessages.CmdLogin login)
    {
        // Both readiness flags are reset so a new login waits for fresh replies.
        _sceneLoaded = false;
        _sceneInit = null;
        GameNetManager.Inst.Send(login);
        CancelInvoke("SendLoginUdp");
        // Sends CmdLoginUdp at once and every 0.5 s until OnLoginUdpConfirmed cancels it.
        InvokeRepeating("SendLoginUdp", 0, 0.5f);
    }

    #region Override functions
    public override void OnConnected()
    {
        var login = new GameMessages.CmdLogin();
        login.name = _playerName;
        login.reconnect = false;
        login.skinID = LocalPlayerDatabase.PlayerInfo.currentSkin.skinID;
        login.publicInfo = LocalPlayerDatabase.PlayerInfo.publicInfo;
        login.roleID = LocalPlayerDatabase.LoginInfo.roleID;
        login.time = _gameStart.time;
        login.gameAuthKey = _gameStart.gameAuthKey;
        login.room = _areaIP.room;
        // Joining sends followID 0; otherwise the server's followID is used, and any nonzero value
        // puts the client in witness mode.
        login.followID = _join ? 0 : _gameStart.followID;
        login.teamID = 0;
        login.useVoiceChat = GameSettings.Inst.VoiceChatStatus;
        _witnessMode = login.followID != 0;
        _login = login;
        StartLogin(_login);
        Debug.Log(string.Format("CmdLogin FollowID={0}, Room={1}", login.followID, login.room));
        Debug.Log("Network Connected");
    }

    public override void OnReConnected()
    {
        // Reuses this object's last login, or the one stored by LoadScene, flagged as a reconnect.
        var login = _login != null ? _login : GameRuntimeMP.GameLogin;
        login.reconnect = true;
        StartLogin(login);
    }

    public override void OnSceneInitialize(GameMessages.RpcSceneInitialize message)
    {
        // Only the first scene message is kept until StartLogin clears it.
        if (_sceneInit == null)
        {
            _sceneInit = message;
            TryFadeInToGame();
            Debug.Log("RpcSceneInitialize");
        }
    }

    public override void OnLoginUdpConfirmed(GameMessages.RpcLoginUdpConfirmed message)
    {
        if (!_sceneLoaded)
        {
            _sceneLoaded = true;
            CancelInvoke("SendLoginUdp");
            TryFadeInToGame();
            Debug.Log("RpcLoginUdpConfirmed");
        }
    }
    #endregion

    void TryFadeInToGame()
    {
        if (_sceneInit != null && _sceneLoaded)
        {
            UILobby.Current.ShowTips(Localization.TipsGameLogined);
            Invoke("FadeInToGame", 0.5f);
        }
    }

    void FadeInToGame()
    {
        // Loads the scene once the black overlay's fade-in tween has finished.
        Invoke("LoadScene", m_Black.GetComponent<UITweenAlpha>().Duration(true));
        UILobby.Current.Popup(m_Black);
    }

    void SendLoginUdp()
    {
        GameNetManager.Inst.Send(new GameMessages.CmdLoginUdp());
    }

    void LoadScene()
    {
        GameRuntimeMP.PlayerName = _playerName;
        GameRuntimeMP.TeamMode = _teamMode;
        GameRuntimeMP.SceneInitialize = _sceneInit;
        GameRuntimeMP.EnterGameTime = DateTime.Now;
        GameRuntimeMP.GameLogin = _login;
        GameRuntimeMP.GuideID = _guideID;
        GameRuntimeMP.WitnessMode = _witnessMode;
        GameRuntimeMP.GuideRewards = null;
        GameRuntimeMP.GameOverRanks = null;
        GameRuntimeMP.GameOverSelfRank = null;
        GameRuntimeMP.GameRewards = null;
        GameRuntimeMP.GameOver = null;

        SceneManager.LoadScene(_gameScene);
    }

    #region Override functions
    public override void OnDisconnected()
    {
        UIWait.Hide();

        // The disconnect tip is shown only while no multiplayer game scene exists.
        if (InGameSceneMP.Inst == null)
        {
            UILobby.Current.ShowTips(Localization.TipsDisconnected, 1);
        }
    }

    public override void OnSystemError(int error)
    {
        ShowError(error);
    }
    #endregion

    public override void OnRemoteError(GameMessages.RpcError msg)
    {
        if (InGameSceneMP.Inst == null)
        {
            ShowError(msg.errorState);
            GameNetManager.Inst.Disconnect();
        }
    }

    void ShowError(int error)
    {
        UILobby.Current.ShowTips(LocalResources.ErrorTable.Get(error).Error, 1);
    }
}

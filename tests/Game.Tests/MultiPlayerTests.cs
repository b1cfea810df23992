// Issue 7: the multiplayer match from the lobby through the host's scenes against a lobby and match server stand-in of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameMessages;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestScenes;

public class MultiPlayerTests : IDisposable
{
    /// <summary>
    /// A fresh match server per test. Its ports go to the lobby server, so the lobby's start-game
    /// answer points at this match.
    /// </summary>
    readonly GameServer.MatchServer m_Match = new GameServer.MatchServer(0, 0, 60f) { Log = TextWriter.Null };
    readonly GameServer.LobbyServer m_Lobby;
    readonly GameConsole m_Console = new GameConsole(TextWriter.Null);

    public MultiPlayerTests()
    {
        Reset();
        m_Lobby = new GameServer.LobbyServer(0, m_Match.Port, m_Match.UdpPort) { Log = TextWriter.Null };
        // The match accepts a key only if the lobby issued it as a game auth key. One test
        // replaces this check so every key is rejected.
        m_Match.CheckAuthKey = key => m_Lobby.FindByGameAuthKey(key) != null;
    }

    public void Dispose()
    {
        Reset();
        m_Match.Stop();
        m_Lobby.Stop();
    }

    /// <summary>Starts both servers and the game up to the lobby.</summary>
    void StartLobby()
    {
        m_Match.Start();
        m_Lobby.Start();
        StartGame(m_Lobby);
    }

    /// <summary>The lobby, then a match from its Start button.</summary>
    void EnterMatch()
    {
        StartLobby();
        m_Console.Execute("click Lobby/Main/Start");
        WaitForSnake();
    }

    /// <summary>
    /// Checks that the scene instance exists before its local snake, since a new match has neither
    /// at first.
    /// </summary>
    static void WaitForSnake() { RunUntil(() => InGameSceneMP.Inst != null && InGameSceneMP.Inst.LocalSlither != null); }

    [Fact]
    public void Job1_StartsAMatchFromTheLobby()
    {
        StartLobby();
        // A one-letter name blocks the start with the too-short tip.
        m_Console.Execute("type Lobby/Main/Name x");
        m_Console.Execute("click Lobby/Main/Start");
        Assert.True(Find("Lobby/Tips").activeSelf);
        Assert.Equal(Localization.TipsNameTooShort, TextOf("Lobby/Tips"));
        m_Console.Execute("type Lobby/Main/Name Racer");
        m_Console.Execute("click Lobby/Main/Start");
        // Start is clicked twice, yet only one start-game request may reach the lobby.
        m_Console.Execute("click Lobby/Main/Start");
        RunUntil(() => SceneManager.GetActiveScene().name == "MultiPlayer");
        Assert.Single(m_Lobby.Received<HttpRequestStartGame>());
        Assert.NotNull(GameRuntimeMP.SceneInitialize);
        Assert.Equal("Racer", GameRuntimeMP.PlayerName);
        Assert.True(GameNetManager.Inst.Connected);
    }

    [Fact]
    public void Job1_ABadAuthKeyClosesTheConnectionAndStaysInTheLobby()
    {
        // Rejecting every key makes the match close the connection. The client shows the
        // disconnected tip and stays in the lobby.
        m_Match.CheckAuthKey = key => false;
        StartLobby();
        m_Console.Execute("click Lobby/Main/Start");
        RunUntil(() => TextOf("Lobby/Tips") == Localization.TipsDisconnected);
        Assert.False(GameNetManager.Inst.Connected);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job1_AMatchAfterUsingASkinShowsThatSkinsHeadSprite()
    {
        StartLobby();
        var me = m_Lobby.FindAccount(LocalPlayerDatabase.LoginInfo.accountName);
        // The skin is given on the server side, then refreshed into the player info. The match
        // starts only after the local skin reads 2.
        me.skins.Add(new GameMessages.SkinInfo { skinID = 2, expiredTimeStamp = -1 });
        me.currentSkin = 2;
        LocalPlayerDatabase.RefreshPlayerInfo();
        RunUntil(() => LocalPlayerDatabase.PlayerInfo.currentSkin.skinID == 2);
        m_Console.Execute("click Lobby/Main/Start");
        WaitForSnake();
        var head = InGameSceneMP.Inst.LocalSlither.Body.m_Head.GetComponentInChildren<SpriteRenderer>(true);
        RunUntil(() => head.sprite != null);
        Assert.Equal(LocalResources.SkinTable.Get(2).HeadSpritePath, head.sprite.name);
    }

    [Fact]
    public void Job2_PlaysWithOthersBeansNamesAndRanks()
    {
        EnterMatch();
        // Waits for at least one other snake and some beans, then for the local head to move.
        RunUntil(() => InGameSceneMP.Inst.Slithers.Count > 1 && BeanManager.Inst.Count > 0);
        var player = InGameSceneMP.Inst.LocalSlither;
        Vector3 start = player.Body.m_Head.position;
        RunUntil(() => !start.Equals(player.Body.m_Head.position));
        // A rank row with three children whose third text is the local name shows the player
        // appears in the ranking.
        RunUntil(() => Children("UI/Rank").Any(r => r.transform.childCount == 3 && r.transform.GetChild(2).GetComponent<Text>().text == player.Name));
        Assert.Contains(InGameSceneMP.Inst.Slithers, s => s.Name.StartsWith("Wanderer"));
        // A bean refresh that lists the beans shown keeps them as they are.
        var shown = BeanManager.Inst.FindOverlapBeans(Vector2.zero, Vector2.zero, 1e6f, -1f);
        // The huge radius gathers every bean. A refresh listing those same beans must keep each of
        // them.
        GameNetManager.Inst.LocalRpc(new RpcBeanRefresh { beans = shown.Select(b => b.info).ToArray() });
        m_Console.Execute("frames 1");
        Assert.Contains(BeanManager.Inst.FindOverlapBeans(Vector2.zero, Vector2.zero, 1e6f, -1f), shown.Contains);
        // One-second info text shows on the next frame and clears again by itself.
        GameNetManager.Inst.LocalRpc(new RpcInfoSync { info = "Hello arena", durationSec = 1 });
        m_Console.Execute("frames 1");
        Assert.Equal("Hello arena", TextOf("UI/Info"));
        RunUntil(() => TextOf("UI/Info") == "");
    }

    [Fact]
    public void Job3_ReportsItsBorderDeathOnceAndRespawns()
    {
        m_Match.Radius = 6f;
        m_Match.BotCount = 0; // only the border kills in the small arena
        var log = new StringWriter();
        // Synchronized because match server threads write the log while the test reads it.
        m_Match.Log = TextWriter.Synchronized(log);
        EnterMatch();
        var first = InGameSceneMP.Inst.LocalSlither;
        // The server stand-in sees the head in wall-clock time, as with the host; the paced test thread holds a pool
        // thread, so more are kept ready for the network callbacks.
        System.Threading.ThreadPool.SetMinThreads(8, 8);
        PlayerLoop.Paced = true;
        RunUntil(() => TextOf("UI/ReSpawn/Panel/KillerTips") == Localization.HitBoundTip, 6000);
        // The border death is reported exactly once, with killer 0.
        Assert.Single(log.ToString().Split('\n'), l => l == "[match] CmdDie from " + GameRuntimeMP.PlayerName + ", killer 0");
        m_Console.Execute("click UI/ReSpawn/Panel/ReSpawnButton");
        // Respawn creates a new local snake object, not the one from before the death.
        RunUntil(() => InGameSceneMP.Inst.LocalSlither != null && InGameSceneMP.Inst.LocalSlither != first);
    }

    [Fact]
    public void Job4_ReconnectsAfterADropAndClosedRoomGoesBack()
    {
        EnterMatch();
        var log = new StringWriter();
        m_Match.Log = TextWriter.Synchronized(log);
        // After the drop the client reconnects within the same scene. Stopping the match
        // afterwards shows the room-closed box, and Yes leads back to the lobby.
        m_Match.Drop();
        RunUntil(() => log.ToString().Contains("reconnected: ") && !GameNetManager.Inst.ReConnecting && GameNetManager.Inst.Connected);
        Assert.Equal("MultiPlayer", SceneManager.GetActiveScene().name);
        m_Match.Stop();
        RunUntil(() => Find("UI/MessageBox").activeSelf, 30000);
        Assert.Equal(Localization.MsgBoxRoomClosed, TextOf("UI/MessageBox/Content"));
        m_Console.Execute("click UI/MessageBox/Yes");
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby");
    }

    [Fact]
    public void Job4_RemoteErrorsAndLongPausesLeaveWithABox()
    {
        EnterMatch();
        // The 50 ms pause exceeds the 0.01 limit, so resuming shows the long-leave box.
        InGameSceneMP.Inst.m_MaxPauseTime = 0.01f;
        m_Console.Execute("pause");
        System.Threading.Thread.Sleep(50);
        m_Console.Execute("frames 2");
        m_Console.Execute("resume");
        Assert.Equal(Localization.MsgBoxLongLeaveGame, TextOf("UI/MessageBox/Content"));
        m_Console.Execute("click UI/MessageBox/Yes");
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby");
        m_Console.Execute("click Lobby/Main/Start");
        WaitForSnake();
        // Error state 2 shows the same text as HTTP error code 2, and Yes returns to the lobby.
        GameNetManager.Inst.LocalRpc(new RpcError { errorState = 2 });
        Assert.Equal("The account does not exist", TextOf("UI/MessageBox/Content"));
        m_Console.Execute("click UI/MessageBox/Yes");
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby");
    }

    [Fact]
    public void Job5_EndsInTheSummaryAndGoesBackToTheLobby()
    {
        m_Match.MatchSeconds = 3f;
        EnterMatch();
        RunUntil(() => Find("UI/GameOver").activeSelf, 20000);
        Assert.NotNull(GameRuntimeMP.GameRewards);
        // Clicks Continue up to four times, each time waiting for that page to close, until the
        // summary shows.
        for (int i = 0; i < 4 && !Find("UI/Summary").activeSelf; i++)
        {
            RunUntil(() => Find("UI/GameOver/Continue").activeSelf || Find("UI/Summary").activeSelf);
            if (Find("UI/GameOver/Continue").activeInHierarchy) m_Console.Execute("click UI/GameOver/Continue");
            RunUntil(() => !Find("UI/GameOver/Continue").activeInHierarchy || Find("UI/Summary").activeSelf, 600);
        }
        RunUntil(() => Find("UI/Summary").activeSelf && TextOf("UI/Summary/Name") == GameRuntimeMP.PlayerName);
        Assert.True(Find("UI/Summary/Content").transform.childCount > 1);
        m_Console.Execute("click UI/Summary/Back");
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby");
    }

    [Fact]
    public void Job6_WatchesOrJoinsFromAnotherPlayersSpaceAndLeavesOnASecondBackClick()
    {
        StartLobby();
        uint alice = m_Lobby.FindAccount("Alice").roleID;
        OpenSpace(alice);
        RunUntil(() => Find("Lobby/OtherSpace/Container/WatchAndJoin/InGame").activeInHierarchy);
        m_Console.Execute("click Lobby/OtherSpace/Container/WatchAndJoin/InGame/Watch");
        WaitForSnake();
        // Watching makes the local snake a bot instead of a player snake. It uses the witness
        // panel, not the bullet panel.
        Assert.True(GameRuntimeMP.WitnessMode);
        Assert.IsNotType<SlitherPlayerMP>(InGameSceneMP.Inst.LocalSlither);
        Assert.StartsWith("Wanderer", InGameSceneMP.Inst.LocalSlither.Name);
        Assert.True(Find("UI/WitnessPanel").activeSelf);
        Assert.False(Find("UI/BulletPanel").activeSelf);
        var exceptions = new List<string>();
        // Collects exceptions so the flower rows can be checked for disappearing without errors.
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
        // Five flowers each from two senders give two rows, and Rose's counter shows 5.
        for (int i = 0; i < 5; i++)
        {
            GameNetManager.Inst.LocalRpc(new RpcWitnessWords { id = 3, name = "Rose", wordID = 0 });
            GameNetManager.Inst.LocalRpc(new RpcWitnessWords { id = 4, name = "Lily", wordID = 0 });
        }
        m_Console.Execute("frames 2");
        var flowers = Find("UI/Flowers").transform;
        Assert.Equal(2, flowers.childCount);
        Assert.True(flowers.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Rose", flowers.GetChild(0).GetChild(0).GetComponent<Text>().text);
        var rose = flowers.GetChild(0).GetChild(1).GetComponent<Text>();
        Assert.Equal("5", rose.text);
        // A sixth flower from Rose counts up to 6; Lily's counter, which never pulsed, goes first, then Rose's.
        GameNetManager.Inst.LocalRpc(new RpcWitnessWords { id = 3, name = "Rose", wordID = 0 });
        RunUntil(() => rose == null || rose.text != "5");
        Assert.Equal("6", rose.text);
        RunUntil(() => flowers.childCount == 0);
        Assert.Empty(exceptions);
        // The first Back stays in the match and the second returns to the lobby.
        m_Console.Execute("click UI/Back");
        Assert.Equal("MultiPlayer", SceneManager.GetActiveScene().name);
        m_Console.Execute("click UI/Back");
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby");
        OpenSpace(alice);
        RunUntil(() => Find("Lobby/OtherSpace/Container/WatchAndJoin/InGame").activeInHierarchy);
        // Joining the same player gives a player snake, and the start-game request carries join.
        m_Console.Execute("click Lobby/OtherSpace/Container/WatchAndJoin/InGame/Join");
        WaitForSnake();
        Assert.IsType<SlitherPlayerMP>(InGameSceneMP.Inst.LocalSlither);
        Assert.True(m_Lobby.Received<HttpRequestStartGame>().Last().join);
    }

    [Fact]
    public void Job7_WitnessWordsScrollAcrossTheBulletScreen()
    {
        EnterMatch();
        // Word 1 shows as "Fan: Hello!" in the newest bullet, which keeps moving left.
        GameNetManager.Inst.LocalRpc(new RpcWitnessWords { id = 7, name = "Fan", wordID = 1 });
        var area = Find("UI/BulletPanel/BulletScreen").transform;
        RunUntil(() => area.childCount > 1);
        var item = (RectTransform)area.GetChild(area.childCount - 1);
        Assert.Equal("Fan: Hello!", item.GetComponentInChildren<Text>().text);
        float x = item.anchoredPosition.x;
        m_Console.Execute("frames 5");
        Assert.True(item.anchoredPosition.x < x);
    }

    [Fact]
    public void Collision_SkipsTheOtherSnakesHeadPointsHitsItsBodyAndTheTipNamesTheKiller()
    {
        EnterMatch();
        RunUntil(() => InGameSceneMP.Inst.Slithers.Any(s => s.Name.StartsWith("Wanderer")));
        var scene = InGameSceneMP.Inst;
        var body = scene.LocalSlither.Body;
        var other = scene.Slithers.First(s => s.Name.StartsWith("Wanderer"));
        // Set so the other snake's body is collidable, then waited on until it has enough points
        // to test its middle and head.
        other.Body.InArea = true;
        RunUntil(() => other.Body.Points.Count > 8);
        var points = other.Body.Points;
        // A head on a middle body point hits the other snake. A head 0.3 widths ahead of its head
        // hits nothing, so the head end is skipped.
        body.m_Head.position = points[points.Count / 2];
        Assert.Equal(other.Id, scene.OverlapAnyOtherSlitherBody(body));
        body.m_Head.position = points[0] + (points[0] - points[1]).normalized * 0.3f * other.Body.Width;
        Assert.Equal(0u, scene.OverlapAnyOtherSlitherBody(body));
        GameNetManager.Inst.LocalRpc(new RpcKiller { killer = other.Id });
        Assert.Equal(string.Format(Localization.HitSomeOneTip, other.Name), TextOf("UI/ReSpawn/Panel/KillerTips"));
    }

    [Fact]
    public void DebugPanel_ActiveWithTheSettingPTogglesItAndTheStatFlow()
    {
        EnterMatch();
        // The debug setting shows the panel's parent with the panel closed. P opens the panel and
        // turns on the stat flow, and P again reverses both.
        Assert.True(Find("UI/DebugInfo").activeSelf);
        Assert.False(Find("UI/DebugInfo/Panel").activeSelf);
        m_Console.Execute("key P");
        Assert.True(GameNetManager.Inst.EnableStatFlow);
        RunUntil(() => TextOf("UI/DebugInfo/Panel/Text").Contains("=====UDP=====\n9002:"));
        Assert.StartsWith("RoleID:" + LocalPlayerDatabase.LoginInfo.roleID + "\nServerIP/Port:127.0.0.1/" + m_Match.Port + "\nScreen:1280,720\nRT:1280,720,160\nFPS:",
            TextOf("UI/DebugInfo/Panel/Text"));
        m_Console.Execute("key P");
        Assert.False(Find("UI/DebugInfo/Panel").activeSelf);
        Assert.False(GameNetManager.Inst.EnableStatFlow);
        m_Console.Execute("click UI/Back");
        m_Console.Execute("click UI/Back");
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby");
        // With the setting off, the next match hides the debug info.
        LocalPlayerDatabase.Settings.showDebugInfo = false;
        m_Console.Execute("click Lobby/Main/Start");
        WaitForSnake();
        Assert.False(Find("UI/DebugInfo").activeSelf);
    }

    [Fact]
    public void SyncState_FollowsTheServerWhenHeadSyncsStop()
    {
        EnterMatch();
        var player = (SlitherPlayerMP)InGameSceneMP.Inst.LocalSlither;
        // The local snake syncs from local while the match runs. Once the server stops it must
        // switch to the server state without being destroyed.
        RunUntil(() => player.m_SyncStatePublic == SlitherPlayerMP.SyncStateType.FromLocal);
        m_Match.Stop();
        RunUntil(() => player == null || player.m_SyncStatePublic == SlitherPlayerMP.SyncStateType.FromServer);
        Assert.NotNull(player);
    }

    [Fact]
    public void AreaChoice_TakesTheLowestKnownPingElseTheFirst()
    {
        var areas = new[] { new AreaIP { areaID = 1 }, new AreaIP { areaID = 2 }, new AreaIP { areaID = 3 } };
        GameRuntimeMP.AreaPings.Clear();
        // With no pings known, the first area wins. Area 1's -1 is lower than 40 but not chosen,
        // so negative pings are ignored.
        Assert.Same(areas[0], AreaPings.FindBestAreaIP(areas));
        GameRuntimeMP.AreaPings[2] = 80;
        GameRuntimeMP.AreaPings[3] = 40;
        GameRuntimeMP.AreaPings[1] = -1;
        Assert.Same(areas[2], AreaPings.FindBestAreaIP(areas));
        GameRuntimeMP.AreaPings.Clear();
    }

    [Fact]
    public void PingReport_TruncatesToTensOrHundredsAndCapsAt1000()
    {
        new GameObject("GameNetManager").AddComponent<GameNetManager>();
        var go = new GameObject("InGameReport");
        go.SetActive(false);
        var report = go.AddComponent<InGameReport>();
        // The private sample list is read through reflection, so samples can be added and checked
        // for emptying after the report.
        var samples = (List<int>)typeof(InGameReport).GetField("NetworkStatus_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report);
        samples.AddRange(new[] { 0, 47, 347, 1234 });
        DCAgent.Records.Clear();
        typeof(InGameReport).GetMethod("ReportNetworkStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, null);
        // Pings below 100 round down to tens, 100 and above to hundreds, and anything over 1000
        // caps: 47 gives 40, 347 gives 300, 1234 gives 1000.
        Assert.Equal(new[] { "0", "40", "300", "1000" }, DCAgent.Records.Where(r => r.StartsWith("onEvent: NetDelay(PingGame),")).Select(r => r.Split(", ")[1]));
        Assert.Empty(samples);
    }
}

// Issue 3: the Loading start, login and lobby data over HTTP against the server stand-in, then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using cn.sharesdk.unity3d;
using GameActions;
using GameMessages;
using Host;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;
using static TestScenes;
using PlatformID = GameMessages.PlatformID;

/// <summary>
/// xUnit builds a new instance for every test, so the constructor's Reset and Dispose bracket each
/// test. Servers a test starts through StartServer are stopped in Dispose, even when the test
/// already replaced them.
/// </summary>
public class LobbyTests : IDisposable
{
    /// <summary>
    /// Holds every lobby server started through StartServer, including the first instance of a test
    /// that restarts on the same port, so Dispose can stop each one.
    /// </summary>
    readonly List<GameServer.LobbyServer> m_Servers = new List<GameServer.LobbyServer>();
    /// <summary>
    /// Output goes to TextWriter.Null because this console only drives clicks. Tests that read
    /// printed output create their own console over a StringWriter.
    /// </summary>
    readonly GameConsole m_Console = new GameConsole(TextWriter.Null);

    public LobbyTests() { Reset(); }

    public void Dispose()
    {
        Reset();
        foreach (var s in m_Servers) s.Stop();
    }

    /// <summary>
    /// Tests that restart pass the old server's Port and the same state file. The second server
    /// then answers at the address the client used, with the accounts the first one saved.
    /// </summary>
    GameServer.LobbyServer StartServer(int port = 0, string stateFile = null)
    {
        var s = Server(port, stateFile);
        m_Servers.Add(s);
        return s;
    }

    /// <summary>
    /// Turns a database call that takes success and failure callbacks into a blocking result: 1 if
    /// success ran, -1 if failure ran. Frames are pumped until one of them fires. Calls that accept
    /// only a success callback ignore fail, so they can only yield 1.
    /// </summary>
    static int Call(Func<Delegates.VoidCallback, Delegates.VoidCallback, HttpAsyncCallback> call)
    {
        // Zero means neither callback has run yet, and RunUntil keeps pumping while it stays zero.
        int result = 0;
        call(() => result = 1, () => result = -1);
        RunUntil(() => result != 0);
        return result;
    }

    /// <summary>
    /// Builds the expected tip text by putting the server's error text into the localized HTTP
    /// error format. For example, "Wrong password" gives the same string the client shows.
    /// </summary>
    static string HttpError(string text) { return string.Format(Localization.MsgBoxHttpError, text); }

    [Fact]
    public void Job1_FirstRunLogsInAsTouristAndTheNextRunThroughTheSavedHistoryAccount()
    {
        // Both server instances in this test share this state file, so the restarted server still
        // knows the account created on the first run.
        string data = Application.dataFolder, state = Path.Combine(data, "server.json");
        var server = StartServer(0, state);
        StartGame(server);
        var out1 = new StringWriter();
        // "show Lobby/Main" prints the lobby panel. The assertions look for the quoted account
        // name and the gold line in that dump.
        new GameConsole(out1).Execute("show Lobby/Main");
        var name = LocalPlayerDatabase.LoginInfo.accountName;
        Assert.Contains("\"" + name + "\"", out1.ToString());
        Assert.Contains("Gold \"" + LocalPlayerDatabase.PlayerInfo.gold + "\"", out1.ToString());
        // A first run leaves exactly one history entry, and it is a tourist.
        Assert.Equal(PlatformID.Tourist, LocalPlayerDatabase.HistoryAccounts.Single().pfID);
        Assert.Single(server.Received<HttpRequestLogin>());
        Assert.Single(server.Received<HttpRequestUploadClientAndDeviceInfo>());
        Assert.Single(server.Received<HttpRequestFollowList>());
        Assert.Single(server.Received<HttpRequestSettings>());
        // The IP-and-area request arrives later than the others, so the test waits for it instead
        // of asserting right after StartGame.
        RunUntil(() => server.Received<HttpRequestSaveIpAndArea>().Count == 1);
        Assert.Equal("Shenzhen", server.FindAccount(name).area);
        // Kept so the second run can prove it logged into the same account, not a new tourist.
        uint role = LocalPlayerDatabase.LoginInfo.roleID;

        // The client is reset with the same data folder and the server comes back on the same
        // port. The next StartGame then has to rely on the saved history.
        server.Stop();
        Reset(data);
        server = StartServer(server.Port, state);
        StartGame(server);
        // The second start sends an auto-login carrying the first run's account name instead of a
        // tourist login. The matching roleID ties it to the same account, and the login platform
        // now reads as Official.
        Assert.Equal(name, server.Received<PlatformRequestAutoLogin>().Single().accountName);
        Assert.Equal(role, LocalPlayerDatabase.LoginInfo.roleID);
        Assert.Equal(PlatformID.Official, LocalPlayerDatabase.LoginPlatformID);
        Assert.Equal(name, LocalPlayerDatabase.HistoryAccounts.Single().accountName);
    }

    [Fact]
    public void Job2_AccountCallsReachTheServerAndUpdateTheLocalStateAndHistory()
    {
        var server = StartServer();
        StartGame(server);
        // The server-side record of the tourist. Later asserts read its fields to prove each call
        // reached the server, not only the local state.
        var tourist = server.FindAccount(LocalPlayerDatabase.LoginInfo.accountName);
        // Sex is checked on the local player info and age on the server record, so both sides of
        // the update are covered.
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.ChangeSexAndAge(1, 20, ok, fail)));
        Assert.Equal(1, LocalPlayerDatabase.PlayerInfo.publicInfo.sex);
        Assert.Equal(20, tourist.age);
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.SubmitAdvice("More maps", ok)));
        Assert.Equal("More maps", server.Received<HttpRequestSubmitAdvice>().Single().advice);

        // Each phone step first asks the server for a code for one reason. It then reads that code
        // back with GetPhoneCode, so the code it submits is the one issued for that reason.
        const string phone = "13900000009";
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.PlatformPhoneAuthCode(phone, PhoneAuthCodeReason.Bind, ok)));
        // Binding a phone turns the tourist's history entry into Official. The entry keeps the
        // loginKey the server holds for the account.
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.PlatformBind(VirtualUniqueDeviceID.current, phone, server.GetPhoneCode(phone), "secret1", PlatformID.Official, ok)));
        Assert.Equal(phone, tourist.phone);
        var history = LocalPlayerDatabase.HistoryAccounts.Single();
        Assert.Equal(PlatformID.Official, history.pfID);
        Assert.Equal(tourist.loginKey, history.loginKey);
        // The code request's result is not checked, only the rename that uses the code.
        Call((ok, fail) => LocalPlayerDatabase.PlatformPhoneAuthCode(phone, PhoneAuthCodeReason.ResetAccountName, ok));
        // One rename has to update three places: the login info, the single history entry and the
        // server record.
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.ChangeAccountName("Newbie", phone, server.GetPhoneCode(phone), ok, fail)));
        Assert.Equal("Newbie", LocalPlayerDatabase.LoginInfo.accountName);
        Assert.Equal("Newbie", LocalPlayerDatabase.HistoryAccounts.Single().accountName);
        Assert.Equal("Newbie", tourist.accountName);
        Call((ok, fail) => LocalPlayerDatabase.PlatformPhoneAuthCode(phone, PhoneAuthCodeReason.ResetPassword, ok));
        // After a password change, the history entry's loginKey still equals the server's key, so
        // a later auto-login would still match.
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.ChangePassword("secret2", phone, server.GetPhoneCode(phone), ok, fail)));
        Assert.Equal(tourist.loginKey, LocalPlayerDatabase.HistoryAccounts.Single().loginKey);

        // Sent without callbacks, so the test waits for the tip instead. The failed login empties
        // the history but leaves the logged-in name as it was.
        LocalPlayerDatabase.PlatformPasswordLogin("Newbie", "wrong");
        RunUntil(() => Find("Lobby/Tips").activeSelf);
        Assert.Equal(HttpError("Wrong password"), TextOf("Lobby/Tips"));
        Assert.Equal("Newbie", LocalPlayerDatabase.LoginInfo.accountName);
        Assert.Empty(LocalPlayerDatabase.HistoryAccounts);
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.PlatformPasswordLogin("Newbie", "secret2", ok)));
        // Logs into a second account that already exists on the server. The player info then shows
        // that account's name.
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.PlatformPasswordLogin("Alice", "alice123", ok)));
        Assert.Equal("Alice", LocalPlayerDatabase.PlayerInfo.publicInfo.accountName);

        const string phone2 = "13900000010";
        // A login code for a number never bound before. The phone login after it leaves that
        // number in the platform login info.
        Call((ok, fail) => LocalPlayerDatabase.PlatformPhoneAuthCode(phone2, PhoneAuthCodeReason.Login, ok));
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.PlatformPhoneLogin(phone2, server.GetPhoneCode(phone2), "pw1234", ok)));
        Assert.Equal(phone2, LocalPlayerDatabase.PlatformLoginInfo.phone);
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.TouristLogin(ok, fail)));
        // The history was emptied by the wrong password, then four logins followed: Newbie, the
        // existing account, the phone login and the tourist. The last one, the tourist, comes
        // first.
        Assert.Equal(new[] { PlatformID.Tourist, PlatformID.Official, PlatformID.Official, PlatformID.Official },
            LocalPlayerDatabase.HistoryAccounts.Select(h => h.pfID));
    }

    [Fact]
    public void TouristRename_OnAFirstRunKeepsOneTouristEntryWithTheNewNameForTheNextStart()
    {
        string data = Application.dataFolder, state = Path.Combine(data, "server.json");
        var server = StartServer(0, state);
        StartGame(server);
        // Null phone and code: a tourist renames without phone verification and still succeeds.
        Assert.Equal(1, Call((ok, fail) => LocalPlayerDatabase.ChangeAccountName("Rover", null, null, ok, fail)));
        var shown = new StringWriter();
        new GameConsole(shown).Execute("show Lobby/Main");
        Assert.Contains("\"Rover\"", shown.ToString());
        var history = LocalPlayerDatabase.HistoryAccounts.Single();
        // The single entry takes the new name but keeps the device ID as its loginKey and stays a
        // tourist.
        Assert.Equal(("Rover", VirtualUniqueDeviceID.current, PlatformID.Tourist), (history.accountName, history.loginKey, history.pfID));

        server.Stop();
        Reset(data);
        server = StartServer(server.Port, state);
        StartGame(server);
        // The restart auto-logs in with the renamed tourist, so the new name was what got saved.
        Assert.Equal("Rover", server.Received<PlatformRequestAutoLogin>().Single().accountName);
        Assert.Equal("Rover", LocalPlayerDatabase.LoginInfo.accountName);
    }

    [Fact]
    public void Job3_ErrorCodesShowTheTableTextInTheBoxShowErrorPicks()
    {
        string state = Path.Combine(Application.dataFolder, "server.json");
        var server = StartServer(0, state);
        StartGame(server);
        // A taken name ends in the fail callback. Its error appears in the Tips, and the message
        // box stays hidden.
        Assert.Equal(-1, Call((ok, fail) => LocalPlayerDatabase.ChangeAccountName("Alice", null, null, ok, fail)));
        Assert.Equal(HttpError("The account name is already taken"), TextOf("Lobby/Tips"));
        Assert.False(Find("Lobby/MessageBox").activeSelf);

        // With a stale auth key, both refresh requests are rejected as expired. A single box
        // appears, offering re-login on Yes.
        LocalPlayerDatabase.LoginInfo.authKey = "stale";
        LocalPlayerDatabase.RefreshPlayerInfo();
        LocalPlayerDatabase.RefreshTopOne();
        RunUntil(() => Find("Lobby/MessageBox").activeSelf);
        Assert.Equal(HttpError("Your login has expired"), TextOf("Lobby/MessageBox/Content"));
        Assert.Equal(Localization.MsgBoxReLogin, TextOf("Lobby/MessageBox/Yes/Text"));
        // Frames run first so pending requests settle before the ranks count is taken.
        PlayerLoop.RunFrames(20);
        int ranks = server.Received<HttpRequestRanks>().Count;
        // Clicking No must send exactly one more ranks request. Since the key is still stale, the
        // box shows again.
        m_Console.Execute("click Lobby/MessageBox/No");
        RunUntil(() => server.Received<HttpRequestRanks>().Count == ranks + 1 && Find("Lobby/MessageBox").activeSelf);
        // Clicking Yes as StartGame's start step has to lead to exactly one new auto-login.
        StartGame(server, () => m_Console.Execute("click Lobby/MessageBox/Yes"));
        Assert.Single(server.Received<PlatformRequestAutoLogin>());

        // With the server down, the notice request gets no answer. The box then offers Retry on
        // Yes and ReLogin on No.
        server.Stop();
        bool noticed = false;
        LocalPlayerDatabase.RefreshNotice(() => noticed = true);
        RunUntil(() => Find("Lobby/MessageBox").activeSelf);
        Assert.Equal(Localization.MsgBoxRetry, TextOf("Lobby/MessageBox/Yes/Text"));
        Assert.Equal(Localization.MsgBoxReLogin, TextOf("Lobby/MessageBox/No/Text"));
        // The server restarts before Retry is clicked, so the repeated request succeeds and the
        // original callback runs. The new server sees one notice request.
        server = StartServer(server.Port, state);
        m_Console.Execute("click Lobby/MessageBox/Yes");
        RunUntil(() => noticed);
        Assert.Single(server.Received<HttpRequestNotice>());
    }

    [Fact]
    public void Job4_LobbyDataOverDayRefreshQuitTipErrorLogAndStatistics()
    {
        var server = StartServer();
        StartGame(server);
        // After start, the lobby already shows the server's notice and holds the top player, the
        // grade summary, the share info and the settings.
        Assert.True(Find("Lobby/Notice").activeSelf);
        Assert.Equal(server.Notice.notice, TextOf("Lobby/Notice/Content"));
        Assert.NotNull(LocalPlayerDatabase.TopOne);
        Assert.NotNull(LocalPlayerDatabase.GradeSummaryInfo);
        Assert.NotNull(LocalPlayerDatabase.ShareInfo);
        Assert.Equal(server.Settings.flowerCostCoin, LocalPlayerDatabase.Settings.flowerCostCoin);

        // Moving the server's over-day stamp back one day (86400 seconds) triggers one refresh: a
        // third player-info request and a second share-info request. The 400 quiet frames after it
        // show it does not repeat.
        LocalPlayerDatabase.PlayerInfo.serverOverDayTimeStamp = UtcTimeStamp.m_TodayStamp - 86400;
        RunUntil(() => server.Received<HttpRequestPlayerInfo>().Count == 3);
        Assert.Equal(2, server.Received<HttpRequestShareInfo>().Count);
        PlayerLoop.RunFrames(400);
        Assert.Equal(3, server.Received<HttpRequestPlayerInfo>().Count);

        // The first Escape only shows the quit tip. The second one requests quit and reports
        // QUIT_GAME with param1 "0".
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.Equal(Localization.TipsQuit, TextOf("Lobby/Tips"));
        Assert.False(Application.quitRequested);
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.True(Application.quitRequested);
        RunUntil(() => server.Received<HttpRequestReportEvent>().Any(e => e.eventID == (int)GameMessages.Event.QUIT_GAME && e.param1 == "0"));

        // Two identical errors are reported to DCAgent once and raise one ERROR_QUIT event. Thirty
        // more frames still show just one.
        for (int i = 0; i < 2; i++) Debug.LogError("boom");
        Assert.Single(DCAgent.Records, r => r.StartsWith("reportError: boom"));
        RunUntil(() => server.Received<HttpRequestReportEvent>().Any(e => e.eventID == (int)GameMessages.Event.ERROR_QUIT));
        PlayerLoop.RunFrames(30);
        Assert.Single(server.Received<HttpRequestReportEvent>(), e => e.eventID == (int)GameMessages.Event.ERROR_QUIT);

        StatisticsReport.Inst.LossStat("Begin");
        StatisticsReport.Inst.ActiveStat("Lobby");
        // Only onEvent records are compared. The network-type event comes from startup, followed
        // by the two statistics calls in call order.
        Assert.Equal(new[] { "onEvent: NetworkType, Wifi", "onEvent: LossStat_Begin", "onEvent: ActiveStat, Lobby" }, DCAgent.Records.Where(r => r.StartsWith("onEvent")));
    }

    [Fact]
    public void Job5_SettingsLoadFromPlayerPrefsAndASwiperStateSavesOnlyTheChange()
    {
        // Set before StartGame, so the settings load them. Music off shows up as a silent click
        // sound.
        PlayerPrefs.SetInt("MusicEnable", 0);
        PlayerPrefs.SetInt("SwiperType", 1);
        var server = StartServer();
        StartGame(server);
        var settings = GameSettings.Inst;
        Assert.False(settings.MusicEnable);
        Assert.Equal((SwiperInputType)1, settings.SwiperType);
        Assert.Equal(0f, Find("Lobby/ClickFX").GetComponent<AudioSource>().volume);

        // One counter for the swiper callback and one shared by all the others. Setting the swiper
        // type must fire only its own callback and store 2 in the prefs.
        int swiper = 0, others = 0;
        settings.OnSwiperChanged = () => swiper++;
        settings.OnMusicChanged = settings.OnGraphicsQualityChanged = settings.OnHandStatusChanged = () => others++;
        var go = new GameObject("Flow");
        // The object stays inactive while the FSM gets its state, then is activated so the FSM
        // starts with that state in place.
        go.SetActive(false);
        go.AddComponent<PlayMakerFSM>().Fsm.AddState("Set", new SetSwiperType { swiperType = new FsmInt { Value = 2 } });
        go.SetActive(true);
        PlayerLoop.RunFrame();
        Assert.Equal(1, swiper);
        Assert.Equal(0, others);
        Assert.Equal(2, PlayerPrefs.GetInt("SwiperType"));
    }

    [Fact]
    public void Job6_AShareReachesShareSDKAndEndsInTheCallbackOfItsResult()
    {
        var server = StartServer();
        StartGame(server);
        var sdk = ShareManager.Inst.GetComponent<ShareSDK>();
        // The share settings from the server fill ShareSDK's dev info: the app ID for moments and
        // the key as the chat app secret.
        Assert.Equal(server.Settings.shareInfo.wechatAppID, sdk.devInfo.wechatMoments.AppId);
        Assert.Equal(server.Settings.shareInfo.wechatAppKey, sdk.devInfo.wechat.AppSecret);
        foreach (var result in new[] { ResponseState.Success, ResponseState.Fail, ResponseState.Cancel })
        {
            // ShareSDK.Result picks the outcome of the next share. After two frames, exactly the
            // matching callback must have set got.
            ShareSDK.Result = result;
            string got = null;
            ShareManager.Inst.ShareTest("http://127.0.0.1/invite", () => got = "success", () => got = "fail", () => got = "cancel");
            Assert.Equal("http://127.0.0.1/invite", ShareSDK.LastContent.Values["url"]);
            PlayerLoop.RunFrames(2);
            Assert.Equal(result == ResponseState.Success ? "success" : result == ResponseState.Fail ? "fail" : "cancel", got);
        }
    }

    [Fact]
    public void Job7_MessageBoxAndTipDialogActionsShowInTheLobbyAndSendTheirEvents()
    {
        var server = StartServer();
        StartGame(server);
        var go = new GameObject("Flow");
        go.SetActive(false);
        var fsm = go.AddComponent<PlayMakerFSM>().Fsm;
        // Builds a yes/no box action that raises OK on Yes and NO on No.
        Func<string, ShowMessageBox> ask = text => new ShowMessageBox
        {
            content = new FsmString { Value = text }, title = new FsmString { Value = "Guide" }, ok = new FsmString { Value = "Go" },
            cancel = new FsmString { Value = "Later" }, showYesNo = true, onOK = new FsmEvent("OK"), onCancel = new FsmEvent("NO")
        };
        // Ask goes to Tip on OK. The tip has zero duration, so it finishes into Again, and NO from
        // Again goes to Hide.
        fsm.AddState("Ask", ask("Play the guide?"))
            .AddState("Tip", new ShowUITipsDialog { show = true, message = new FsmString { Value = "Tap to turn" }, duration = 0f })
            .AddState("Again", ask("Sure?"))
            .AddState("Hide", new ShowUITipsDialog { show = false })
            .AddTransition("Ask", "OK", "Tip").AddTransition("Tip", Fsm.FinishedEvent, "Again").AddTransition("Again", "NO", "Hide");
        go.SetActive(true);
        PlayerLoop.RunFrame();
        Assert.Equal("Play the guide?", TextOf("Lobby/MessageBox/Content"));
        Assert.Equal("Later", TextOf("Lobby/MessageBox/No/Text"));
        // One click carries the flow through Tip into Again, because the zero-length tip finishes
        // without waiting. The tip text is left showing.
        m_Console.Execute("click Lobby/MessageBox/Yes");
        Assert.Equal("Again", fsm.ActiveStateName);
        Assert.True(Find("Lobby/TipDialog").activeSelf);
        Assert.Equal("Tap to turn", TextOf("Lobby/TipDialog/Text"));
        Assert.Equal("Sure?", TextOf("Lobby/MessageBox/Content"));
        // No reaches Hide, whose action hides the tip dialog. The box closes too.
        m_Console.Execute("click Lobby/MessageBox/No");
        Assert.Equal("Hide", fsm.ActiveStateName);
        Assert.False(Find("Lobby/TipDialog").activeSelf);
        Assert.False(Find("Lobby/MessageBox").activeSelf);
    }

    [Fact]
    public void Sequence_RunsEachStepAfterThePreviousSucceedsAndStopsAtTheFirstFailure()
    {
        var steps = new List<HttpAsyncCallback>();
        var sequence = new GameHttpSequence();
        // Each step factory records the callback it returns, so steps.Count shows how many steps
        // have started.
        for (int i = 0; i < 3; i++)
            sequence.Add(() => { var cb = new HttpAsyncCallback(); steps.Add(cb); return cb; });
        int succeeded = 0, failed = 0;
        sequence.Run(() => succeeded++, () => failed++);
        // Only the first step has started. Each later step starts when the previous one's
        // onSuccess runs.
        Assert.Single(steps);
        steps[0].onSuccess();
        steps[1].onSuccess();
        Assert.Equal(3, steps.Count);
        steps[2].onSuccess();
        Assert.Equal(1, succeeded);

        // The same sequence runs again from step one. A failure at step two never creates step
        // three, counts one failure and leaves successes at one.
        steps.Clear();
        sequence.Run(() => succeeded++, () => failed++);
        steps[0].onSuccess();
        steps[1].onFailure();
        Assert.Equal(2, steps.Count);
        Assert.Equal(1, failed);
        Assert.Equal(1, succeeded);
    }

    [Fact]
    public void History_IsSavedNewestFirstWithOneTouristAndReadBack()
    {
        // One Official entry and two tourists, in that order.
        LocalPlayerDatabase.HistoryAccounts.AddRange(new[]
        {
            new LocalPlayerDatabase.HistoryAccount { accountName = "Bob", loginKey = "k1", pfID = PlatformID.Official },
            new LocalPlayerDatabase.HistoryAccount { accountName = "T1", loginKey = "d1", pfID = PlatformID.Tourist },
            new LocalPlayerDatabase.HistoryAccount { accountName = "T2", loginKey = "d2", pfID = PlatformID.Tourist },
        });
        LocalPlayerDatabase.SaveHistoryAccounts();
        // One line per entry, as name, key and platform split by tabs. Only the first tourist is
        // written; T2 is dropped.
        Assert.Equal("Bob\tk1\tOfficial\nT1\td1\tTourist\n", PlayerPrefs.GetString("HistoryAccounts"));
        // T2 and a malformed line are written straight into the stored text. Reading it back skips
        // both, keeping one tourist and ignoring the broken line.
        PlayerPrefs.SetString("HistoryAccounts", PlayerPrefs.GetString("HistoryAccounts") + "T2\td2\tTourist\nbroken line\n");
        Reset(Application.dataFolder);
        Assert.Equal(new[] { "Bob/k1/Official", "T1/d1/Tourist" },
            LocalPlayerDatabase.HistoryAccounts.Select(h => h.accountName + "/" + h.loginKey + "/" + h.pfID));
        // Deleting by name is saved too, so after another reset only the tourist remains.
        LocalPlayerDatabase.DeleteHistoryAccount("Bob");
        Reset(Application.dataFolder);
        Assert.Equal("T1", LocalPlayerDatabase.HistoryAccounts.Single().accountName);
    }

    [Fact]
    public void HttpErrors_BodiesAreReadAsReplyErrorCodeOrBareErrorObject()
    {
        // Each request to the listener dequeues the next body, so cases must send exactly one
        // request each.
        var bodies = new Queue<string>();
        var listener = new HttpListener();
        // The lobby server is started and stopped only to get a URL. The HttpListener then serves
        // that URL with hand-written bodies.
        var server = StartServer();
        server.Stop();
        listener.Prefixes.Add(server.URL);
        listener.Start();
        listener.BeginGetContext(Answer, null);
        void Answer(IAsyncResult ar)
        {
            // After listener.Stop the pending callback still runs. Returning here stops it from
            // calling EndGetContext and re-arming.
            if (!listener.IsListening) return;
            var ctx = listener.EndGetContext(ar);
            byte[] body = Encoding.UTF8.GetBytes(bodies.Dequeue());
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
            listener.BeginGetContext(Answer, null);
        }
        try
        {
            Program.ServerUrl = server.URL;
            LobbyScenes.BuildLoading();
            // Removing GameStarter keeps the sends below as the only requests, so each one
            // dequeues its own body.
            UnityEngine.Object.DestroyImmediate(Find("GameStarter"));
            PlayerLoop.RunFrame();
            GameHttpManager.Inst.URL = server.URL;
            // A null expectation means success. Code 3 maps to its table text, unknown code 77
            // shows the bare number, and code 2 is still read although roleID is not a number. A
            // non-JSON body goes to the message box as raw text.
            var cases = new[]
            {
                ("{\"roleID\":7}", (string)null),
                ("{\"errorCode\":3,\"errorMsg\":\"x\"}", "Tips:" + HttpError("Wrong password")),
                ("{\"errorCode\":77,\"errorMsg\":\"x\"}", "Tips:" + HttpError("77")),
                ("{\"errorCode\":2,\"errorMsg\":\"x\",\"roleID\":\"lots\"}", "Tips:" + HttpError("The account does not exist")),
                ("<html>busy</html>", "MessageBox:" + HttpError("<html>busy</html>")),
            };
            foreach (var (body, shown) in cases)
            {
                bodies.Enqueue(body);
                int result = 0;
                GameHttpManager.Inst.Send<HttpResponseLogin>(new HttpRequestLogin(), null, () => result = 1, () => result = -1);
                // The message-box case may not call back, so the wait also ends once the box
                // shows.
                RunUntil(() => result != 0 || Find("UI/MessageBox").activeSelf);
                // Tips cases must end in the fail callback. For the message-box case both sides
                // are -1, so its callback result is not checked.
                Assert.Equal(shown == null ? 1 : -1, shown == null || shown.StartsWith("Tips") ? result : -1);
                if (shown != null)
                    Assert.Equal(shown, shown.StartsWith("Tips") ? "Tips:" + TextOf("UI/Tips") : "MessageBox:" + TextOf("UI/MessageBox/Content"));
            }
            // The box left by the last case offers re-login on Yes.
            Assert.Equal(Localization.MsgBoxReLogin, TextOf("UI/MessageBox/Yes/Text"));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void ValidateName_RejectsEmptyShortLongAndSensitiveNamesWithTheirTips()
    {
        LobbyScenes.BuildLoading();
        UnityEngine.Object.DestroyImmediate(Find("GameStarter"));
        // Validation runs against the local resources, so they are loaded before the cases.
        GameSettings.Inst.ReLoadLocalResources();
        // Thirteen letters fail while seven pass. Seven Chinese characters also fail while six
        // pass, so a Chinese character counts for more than a letter.
        var cases = new[]
        {
            ("", Localization.TipsInvalidName), ("a", Localization.TipsNameTooShort), ("abcdefghijklm", Localization.TipsNameTooLong),
            ("七个汉字七个字", Localization.TipsNameTooLong), ("xadminx", Localization.TipsContainsSensitiveWord), ("六个汉字六个", null), ("Snake12", null),
        };
        foreach (var (name, tip) in cases)
        {
            // The tip is hidden before each case, so a visible tip can only come from that case.
            Find("UI/Tips").SetActive(false);
            Assert.Equal(tip == null, GameSettings.Inst.ValidateName(name));
            Assert.Equal(tip, Find("UI/Tips").activeSelf ? TextOf("UI/Tips") : null);
        }
    }
}

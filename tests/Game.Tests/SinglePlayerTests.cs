// Issue 4: the single-player guide match through the host's guide scene and console, then the rules it rests on.
using System;
using System.Collections.Generic;
using System.Linq;
using GameMessages;
using Host;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestScenes;

public class SinglePlayerTests : IDisposable
{
    /// <summary>
    /// Output goes to TextWriter.Null, so nothing the console prints is kept. The tests use it only
    /// to drive the UI by object path with its click, press, release and pointer commands.
    /// </summary>
    readonly GameConsole m_Console = new GameConsole(System.IO.TextWriter.Null);

    /// <summary>A fresh engine state with the settings the Loading scene leaves, a login, and empty Loading and Lobby scenes.</summary>
    public SinglePlayerTests()
    {
        // Reset comes from the static TestScenes import. It runs here and again in Dispose, so no
        // scene or static value from one test leaks into the next. The settings are built before
        // the scene builders are activated, and local resources are reloaded only after both.
        Reset();
        var settings = LobbyScenes.BuildSettings();
        SceneBuilders.Activate();
        settings.ReLoadLocalResources();
        // Loading and Lobby get empty builders. Tests that leave the guide for the lobby then land
        // in a scene with that name without building any lobby content.
        SceneManager.RegisterBuilder("Loading", () => { });
        SceneManager.RegisterBuilder("Lobby", () => { });
        LocalPlayerDatabase.LoginInfo = new HttpResponseLogin { roleID = 1, accountName = "Tester" };
        // Job1 sets this back to 0 and checks that the lobby's guide button sets it to 1 again.
        GameRuntimeMP.GuideID = 1;
        GameRuntimeMP.PlayerName = "Tester";
        // Rewards and both mouse buttons are cleared explicitly, so no earlier reward counts and
        // no button reads as held when a test starts.
        GameRuntimeMP.GuideRewards = null;
        Input.SetMouseButton(0, false);
        Input.SetMouseButton(1, false);
    }

    public void Dispose() { Reset(); }

    /// <summary>
    /// One frame runs after the load so the guide scene's objects are set up before the static Inst
    /// is read.
    /// </summary>
    static InGameSceneSP LoadGuide()
    {
        SceneManager.LoadScene("Guide1");
        PlayerLoop.RunFrame();
        return InGameSceneSP.Inst;
    }

    /// <summary>
    /// The property reads Inst afresh on each access, so after a respawn it returns the new snake.
    /// Job4 relies on this when it compares Player with the saved one.
    /// </summary>
    static SlitherSP Player { get { return (SlitherSP)InGameSceneSP.Inst.LocalSlither; } }

    /// <summary>
    /// The list is rebuilt on every access and excludes the local snake by reference.
    /// </summary>
    static List<SlitherSP> AIs { get { return InGameSceneSP.Inst.Slithers.Cast<SlitherSP>().Where(s => s != Player).ToList(); } }

    /// <summary>Leaves the player and the first keepAIs AI snakes, and no beans.</summary>
    static InGameSceneSP LoadQuietGuide(int keepAIs = 0)
    {
        var scene = LoadGuide();
        // Skip keeps the first keepAIs snakes in Slithers order and destroys the rest. The player
        // is then put back at the centre heading +y, and one frame applies the move.
        foreach (var ai in AIs.Skip(keepAIs)) UnityEngine.Object.Destroy(ai.gameObject);
        scene.DestroyAllBean();
        Player.Initialize(GuideScene.Center, new Vector2(0f, 1f));
        PlayerLoop.RunFrame();
        return scene;
    }

    static Vector2 Head(Slither s) { return s.Body.m_Head.position; }

    [Fact]
    public void Job1_GuideButtonInLobbyShowsTipFadesToBlackAndLoadsTheGuideScene()
    {
        GameRuntimeMP.GuideID = 0;
        var root = new GameObject("Lobby", typeof(RectTransform));
        // The root stays inactive while the UI is assembled, so its components don't wake before
        // the hierarchy is complete. Activating it and running a frame starts them together.
        root.SetActive(false);
        var ui = GuideScene.AddUILobby(root);
        var main = new GameObject("Main", typeof(RectTransform));
        main.transform.SetParent(root.transform, false);
        var name = new GameObject("Name", typeof(RectTransform)).AddComponent<InputField>();
        name.transform.SetParent(main.transform, false);
        // This name is what the guide snake must carry once the scene loads, as checked at the end
        // of the test.
        name.text = "Tester";
        GuideScene.AddToLobby(ui, name);
        root.SetActive(true);
        PlayerLoop.RunFrame();

        m_Console.Execute("click Lobby/Main/Guide");
        Assert.Equal("Starting guide: First steps", TextOf("Lobby/Tips"));
        // Each wait gets at most 20 frames, first for the fade to black and then for the scene
        // switch.
        RunUntil(() => Find("Lobby/GameBlack").activeSelf, 20);
        RunUntil(() => SceneManager.GetActiveScene().name == "Guide1", 20);
        Assert.Equal(1, GameRuntimeMP.GuideID);
        PlayerLoop.RunFrame();
        Assert.Equal("Tester", Player.Name);
    }

    [Fact]
    public void Job2_SwipeTurnsTheSnakeAndBoostSpeedsItUpDroppingBeansDownToTheBaseScore()
    {
        var scene = LoadQuietGuide();
        var controller = Player.GetComponent<SlitherController>();
        // The swipe runs from (640,360) to (900,380), 260 right and 20 up. That is almost pure +x,
        // so the snake's heading must end with an x component above 0.9.
        m_Console.Execute("pointer 640 360");
        m_Console.Execute("press UI/Swipe");
        PlayerLoop.RunFrame();
        m_Console.Execute("pointer 900 380");
        PlayerLoop.RunFrames(30);
        m_Console.Execute("release UI/Swipe");
        Assert.True(Player.Body.TargetSpeed.normalized.x > 0.9f);

        m_Console.Execute("press UI/Skill/Boost");
        PlayerLoop.RunFrames(10);
        // Just after boost is pressed, the speed is still the normal linear speed to three digits,
        // because the player has only its starting score.
        Assert.Equal(controller.m_LinearSpeedNormal, Player.Body.TargetSpeed.magnitude, 3);
        // A bean worth 2 is placed one unit ahead along the heading so it is eaten within the next
        // ten frames.
        scene.GenerateBean(Head(Player) + Player.Body.TargetSpeed.normalized, 2f);
        PlayerLoop.RunFrames(10);
        float fed = Player.IntScore;
        Assert.True(fed > 100f);
        PlayerLoop.RunFrames(10);
        Assert.True(Player.Body.TargetSpeed.magnitude > controller.m_LinearSpeedNormal + 1f);
        Assert.True(Player.IntScore < fed);
        var heading = Player.Body.TargetSpeed.normalized;
        // A cosine limit of -1 makes the cone a full circle of radius 100, so every bean near the
        // head is returned. Each one must then lie behind the head, with a negative dot product
        // against the heading.
        var dropped = BeanManager.Inst.FindOverlapBeans(Head(Player), heading, 100f, -1f);
        Assert.NotEmpty(dropped);
        Assert.All(dropped, b => Assert.True(Vector2.Dot(b.pos - Head(Player), heading) < 0f));
        PlayerLoop.RunFrames(90);
        // After 90 more frames boosting has burnt the score down to the base score times the
        // scene's scale. From there the speed is back to normal even though boost is still held.
        Assert.Equal(Player.m_BaseScore * scene.m_ScoreScale, Player.IntScore, 3);
        Assert.Equal(controller.m_LinearSpeedNormal, Player.Body.TargetSpeed.magnitude, 3);
        m_Console.Execute("release UI/Skill/Boost");
    }

    [Fact]
    public void Job3_BeansAheadAreEatenAndTheSnakeGrowsWhileRankMinimapAndNameTagsShowIt()
    {
        var scene = LoadQuietGuide(2);
        float width = Player.Width, length = Player.Length;
        // Three beans lie on the heading at 0.6, 1.2 and 1.8 units ahead, and one lies 1 unit
        // behind. After 45 frames the three ahead are eaten, giving a score of 170, and the one
        // behind is the single bean left.
        for (int i = 1; i <= 3; i++) scene.GenerateBean(Head(Player) + new Vector2(0f, 0.6f * i), 0.5f);
        scene.GenerateBean(Head(Player) - new Vector2(0f, 1f), 0.5f);
        PlayerLoop.RunFrames(45);
        Assert.Equal(170f, Player.IntScore, 2);
        Assert.True(Player.Width > width && Player.Length > length);
        Assert.Equal(2, Player.GetLevel);
        Assert.Equal(1, BeanManager.Inst.Count);

        var top = new[] { "Rank", "Score", "Name" }.Select(n => TextOf("UI/Rank/Item(Clone)/" + n));
        // The first rank row must read rank 1, the floored score and the player name, in that
        // order.
        Assert.Equal(new[] { "1", Mathf.FloorToInt(Player.IntScore).ToString(), "Tester" }, top);
        // Two of the three snakes are the kept AIs, so exactly two "Other" markers must be active
        // on the minimap.
        Assert.Equal(2, Children("UI/MiniMap").Count(c => c.name == "Other(Clone)" && c.activeSelf));
        var tag = Children("UI/Names").Where(c => c.activeSelf).Select(c => c.GetComponent<InGameNameItem>()).Single(t => t.GetName() == "Tester");
        Assert.Equal("Level2", tag.m_currentImage.GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void Job4_HitsKillCountTheKillTurnBodiesIntoBeansAndTheRespawnPanelRespawns()
    {
        var scene = LoadQuietGuide(1);
        var ai = AIs[0];
        // The AI starts 2 units below the player's head and heads +x. The player heads +y, so its
        // body trails below the head and the AI runs into it within two frames.
        ai.Initialize(Head(Player) + new Vector2(0f, -2f), new Vector2(1f, 0f));
        PlayerLoop.RunFrames(2);
        Assert.True(ai.Body.IsDead);
        Assert.Equal(1, Player.KillCount);
        // The expected bean count is width times head points times the die ratio, truncated to
        // int. It uses the same formula as the dead-snake test further down.
        Assert.Equal((int)(ai.Width * ai.HeadPoints.Count * scene.m_DieScoreCountRatio), BeanManager.Inst.Count);
        Assert.Equal("1 kills", TextOf("UI/Kill/Total"));
        Assert.Equal("1 kills in a row", TextOf("UI/Kill/Streak"));

        var player = Player;
        // The player is put 1 unit inside the border heading outward, so it dies on the border.
        // Forty more frames let the respawn panel show the border tip and its countdown.
        player.Initialize(GuideScene.Center + new Vector2(0f, GuideScene.Radius - 1f), new Vector2(0f, 1f));
        RunUntil(() => player.Body.IsDead, 30);
        PlayerLoop.RunFrames(40);
        Assert.Equal(Localization.HitBoundTip, TextOf("UI/ReSpawn/Panel/KillerTips"));
        Assert.Equal("Dead", scene.GetComponent<PlayMakerFSM>().ActiveStateName);
        Assert.Matches("Respawn in [1-3]", TextOf("UI/ReSpawn/Panel/ReSpawnButton/Text"));
        // The wait ends only when Player returns a different instance, which means a new snake
        // replaced the dead one.
        RunUntil(() => Player != null && Player != player, 120);
        Assert.False(Player.Body.IsDead);
        Assert.Equal("Play", scene.GetComponent<PlayMakerFSM>().ActiveStateName);
        Assert.False(Find("UI/ReSpawn/Panel").activeSelf);
    }

    [Fact]
    public void Job4_AISnakesWanderWeaveFollowAndTurnAwayFromTheBorder()
    {
        LoadQuietGuide(1);
        var ai = AIs[0];
        var fsm = ai.GetComponent<PlayMakerFSM>();
        // With the player gone, the border is the only thing the AI can react to.
        UnityEngine.Object.Destroy(Player.gameObject);
        var outward = new Vector2(1f, 0f);
        // The AI starts 2.5 units inside the radius and is aimed straight out. It must enter Turn
        // within 3 frames, and within 30 more frames its heading must be more than 60 degrees off
        // outward, since the dot product is below 0.5.
        ai.Initialize(GuideScene.Center + outward * (GuideScene.Radius - 2.5f), outward);
        ai.GetComponent<SlitherController>().SetTargetDirection(outward);
        RunUntil(() => fsm.ActiveStateName == "Turn", 3);
        PlayerLoop.RunFrames(30);
        Assert.True(Vector2.Dot(ai.Body.TargetSpeed.normalized, outward) < 0.5f);
        Assert.False(ai.Body.IsDead);
        Assert.Equal("Wander", fsm.ActiveStateName);
        ai.Initialize(GuideScene.Center, new Vector2(0f, 1f));
        var seen = new HashSet<string>();
        // Up to 900 frames are allowed for the AI to pass through both Weave and Follow. The set
        // records every state seen along the way.
        RunUntil(() => { seen.Add(fsm.ActiveStateName); return seen.IsSupersetOf(new[] { "Weave", "Follow" }); }, 900);
        // Each entry of the weave swings around the heading it enters with.
        foreach (var heading in new[] { new Vector2(0f, 1f), new Vector2(0f, -1f) })
        {
            ai.Initialize(GuideScene.Center, heading);
            // NEXT is fired until the machine reaches Weave, whatever state the AI is in at that
            // moment.
            do fsm.Fsm.Event("NEXT"); while (fsm.ActiveStateName != "Weave");
            PlayerLoop.RunFrames(5);
            // A dot product above 0.75 keeps the target direction within about 41 degrees of the
            // heading the weave was entered with, checked for both up and down.
            Assert.True(Vector2.Dot(heading, ai.GetComponent<SlitherController>().GetTargetDirection().normalized) > 0.75f);
        }
    }

    [Fact]
    public void Job5_TimeLimitAndBorderSetTheCountdownFlashingUnderThirtySecondsAndTheArena()
    {
        var scene = LoadGuide();
        Assert.Equal(GuideScene.Radius, scene.MapRadius);
        Assert.Equal(GuideScene.Center, scene.MapCenter);
        // The border's x scale must equal the map radius, which ties the drawn ring to the
        // collision radius.
        Assert.Equal(GuideScene.Radius, scene.m_Border.localScale.x);
        PlayerLoop.RunFrames(31);
        Assert.StartsWith("01:5", TextOf("UI/Countdown"));
        Assert.Equal(Color.white, Find("UI/Countdown").GetComponent<Text>().color);
        // With the limit reset to 20 seconds, the countdown is below the flashing threshold named
        // in the test title. The colour is therefore sampled on every frame, because one sample
        // could fall on a white phase of the flash.
        scene.ResetTimeLimit(20f);
        var colors = new List<Color>();
        for (int i = 0; i < 60; i++)
        {
            PlayerLoop.RunFrame();
            colors.Add(Find("UI/Countdown").GetComponent<Text>().color);
        }
        Assert.StartsWith("00:1", TextOf("UI/Countdown"));
        Assert.Contains(Color.red, colors);
    }

    [Fact]
    public void Job5_GuideEndExchangesItsCodeForTheRewardPageAndStoresTheFlagThatAFreshLoginReadsBack()
    {
        // Server comes from TestScenes. It is stopped in finally so a failed assertion doesn't
        // leave it running.
        var server = Server();
        try
        {
            new GameObject("GameHttpManager").AddComponent<GameHttpManager>().URL = server.URL;
            bool done = false;
            LocalPlayerDatabase.TouristLogin(() => done = true);
            RunUntil(() => done, 3000);
            // Gold is read before the guide so the reward can be checked as a change on the server
            // account.
            int gold = LocalPlayerDatabase.PlayerInfo.gold;
            var fsm = LoadGuide().GetComponent<PlayMakerFSM>();
            // On a first run the guide starts in Tips. After completion, the last assertion
            // expects it to start in Play instead.
            Assert.Equal("Tips", fsm.ActiveStateName);

            InGameSceneSP.Inst.ResetTimeLimit(1f);
            RunUntil(() => Find("UI/GuideOver/Continue").activeSelf, 300);
            Assert.Equal("First steps", TextOf("UI/GuideOver/Complete/GuideName"));
            m_Console.Execute("click UI/GuideOver/Continue");
            // The first Continue click swaps the guide's code for the reward page. The page must
            // show 100 coins and 10 diamonds, and the server must already hold the extra 100 gold.
            Assert.Equal(new[] { "x100", "x10" }, new[] { TextOf("UI/GuideOver/Reward/Coin/Num"), TextOf("UI/GuideOver/Reward/Diamond/Num") });
            Assert.Equal(gold + 100, server.FindAccount(LocalPlayerDatabase.LoginInfo.accountName).gold);
            RunUntil(() => Find("UI/GuideOver/Continue").activeSelf, 40);
            m_Console.Execute("click UI/GuideOver/Continue");
            RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 10);

            // The reset keeps the data folder, so the completion flag stored locally survives it.
            // StartGame then logs in again and reads that flag back.
            Reset(Application.dataFolder);
            StartGame(server);
            Assert.True(LocalPlayerDatabase.IsGuideComplete(1));
            Assert.Equal("Play", LoadGuide().GetComponent<PlayMakerFSM>().ActiveStateName);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void Job5_BackToLobbyNeedsTwoQuickClicksAndTheAnomalyCheckOffersTheWayBack()
    {
        LoadQuietGuide();
        m_Console.Execute("click UI/Back");
        Assert.Equal(Localization.TipsBackToLobby, TextOf("UI/Tips"));
        // Forty frames pass before the second click, so that click is too slow to pair with the
        // first and only shows the tip again. The third click comes one frame later and does leave
        // the guide.
        PlayerLoop.RunFrames(40);
        m_Console.Execute("click UI/Back");
        PlayerLoop.RunFrame();
        Assert.Equal("Guide1", SceneManager.GetActiveScene().name);
        m_Console.Execute("click UI/Back");
        PlayerLoop.RunFrame();
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);

        LoadQuietGuide();
        UnityEngine.Object.Destroy(Player.gameObject);
        // With no player snake, the scene's anomaly check must open the message box within 210
        // frames. Its Yes button must then return to the lobby.
        RunUntil(() => Find("UI/MessageBox").activeSelf, 7 * 30);
        Assert.Equal(Localization.MsgBoxPlayerNotCreated, TextOf("UI/MessageBox/Content"));
        m_Console.Execute("click UI/MessageBox/Yes");
        PlayerLoop.RunFrame();
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job6_UITriggerEventSendsItsEventOnEachPointerEvent()
    {
        var go = new GameObject("Pad", typeof(RectTransform));
        go.AddComponent<Image>();
        var fsm = go.AddComponent<PlayMakerFSM>().Fsm;
        var names = new[] { "DOWN", "UP", "ENTER", "EXIT", "CLICK" };
        fsm.AddState("Idle", new GameActions.UITriggerEvent
        {
            gameObject = new FsmGameObject { Value = go },
            onPointerDown = new FsmEvent("DOWN"), onPointerUp = new FsmEvent("UP"), onPointerEnter = new FsmEvent("ENTER"),
            onPointerExit = new FsmEvent("EXIT"), onPointerClick = new FsmEvent("CLICK"),
        });
        // Each named state is entered from Idle by the event of the same name. The global BACK
        // event returns to Idle from anywhere, so every step starts from the same state.
        foreach (var n in names) fsm.AddState(n).AddTransition("Idle", n, n).AddGlobalTransition("BACK", "Idle");
        // The frame lets Idle's action run, which is what attaches the EventTriggerListener read
        // on the next line.
        PlayerLoop.RunFrame();
        var listener = go.GetComponent<EventTriggerListener>();
        var seen = new List<string>();
        // Each step resets to Idle, sends one pointer event and records the state reached. The
        // recorded order must match the names array.
        Action<Action> step = send => { fsm.Event("BACK"); send(); seen.Add(fsm.ActiveStateName); };
        step(() => m_Console.Execute("press Pad"));
        step(() => m_Console.Execute("release Pad"));
        // Enter, exit and click are sent straight to the listener with fresh event data. Down and
        // up go through the console's press and release.
        step(() => listener.OnPointerEnter(new PointerEventData()));
        step(() => listener.OnPointerExit(new PointerEventData()));
        step(() => listener.OnPointerClick(new PointerEventData()));
        Assert.Equal(names, seen);
    }

    [Fact]
    public void BorderTestAddsTheWidthShareAndLooksAhead()
    {
        var scene = LoadQuietGuide();
        var head = Player.Body.m_Head;
        // The margin is the head width times the collision threshold minus a half-width. Placing
        // the head 0.01 past or short of radius minus margin checks the exact edge of the test.
        float margin = Player.Body.Width * (scene.m_CollisionThreshold - 0.5f);
        head.position = GuideScene.Center + new Vector2(GuideScene.Radius - margin + 0.01f, 0f);
        head.rotation = Quaternion.identity;
        Assert.True(scene.OverlapBorder(Player.Body));
        head.position = GuideScene.Center + new Vector2(GuideScene.Radius - margin - 0.01f, 0f);
        Assert.False(scene.OverlapBorder(Player.Body));
        // Rotated like this and still 0.01 short of the edge, the head passes the border only
        // through the 0.1 look-ahead along its facing.
        head.rotation = Quaternion.AngleAxis(-90f, Vector3.forward);
        Assert.True(scene.OverlapBorder(Player.Body, 0.1f));
    }

    [Fact]
    public void BodyTestHitsAlongTheBodyAndHeadOnOnlyTheNarrowerHead()
    {
        var scene = LoadQuietGuide(1);
        var wide = AIs[0];
        wide.m_InitialScore = 10f;
        // An initial score of 10 makes this AI wider than the player. It starts far from the
        // centre, heading +x, away from the player.
        wide.Initialize(GuideScene.Center + new Vector2(10f, -15f), new Vector2(1f, 0f));
        PlayerLoop.RunFrame();
        var narrowHead = Player.Body.m_Head;
        Assert.True(Player.Width < wide.Width);
        // Head point 5 lies along the wide body, so the narrow head hits it. The last head point
        // is the tail end and gives 0, meaning no hit.
        narrowHead.position = wide.HeadPoints[5];
        Assert.Equal(wide.Id, scene.OverlapAnyOtherSlitherBody(Player.Body));
        narrowHead.position = wide.HeadPoints[wide.HeadPoints.Count - 1];
        Assert.Equal(0u, scene.OverlapAnyOtherSlitherBody(Player.Body));
        // Head to head, the narrower head is hit. The reverse check at the next step, with the
        // wider head on the player's head point, returns 0.
        narrowHead.position = wide.HeadPoints[0];
        Assert.Equal(wide.Id, scene.OverlapAnyOtherSlitherBody(Player.Body));
        wide.Body.m_Head.position = Player.HeadPoints[0];
        Assert.Equal(0u, scene.OverlapAnyOtherSlitherBody(wide.Body));
    }

    [Fact]
    public void DevourConeTakesBeansAheadWithinTheRadiusOnly()
    {
        var scene = LoadQuietGuide();
        var c = GuideScene.Center + new Vector2(0f, -10f);
        // With the cone pointing +y, a radius of 1.2 and a 45 degree half-angle, the cosine limit
        // is about 0.707. The bean at (0.5,0.8) is 0.94 away with a cosine of 0.85, so it is
        // taken. The bean at (0,1.5) is too far. The bean at (0.9,0.3) has a cosine of 0.32,
        // outside the cone, and the bean behind has a cosine of -1.
        uint ahead = scene.GenerateBean(c + new Vector2(0.5f, 0.8f), 0.1f);
        scene.GenerateBean(c + new Vector2(0f, 1.5f), 0.1f);
        scene.GenerateBean(c + new Vector2(0.9f, 0.3f), 0.1f);
        scene.GenerateBean(c + new Vector2(0f, -0.5f), 0.1f);
        var found = BeanManager.Inst.FindOverlapBeans(c, new Vector2(0f, 1f), 1.2f, Mathf.Cos(45f * Mathf.Deg2Rad));
        Assert.Equal(new[] { ahead }, found.Select(b => b.info.id));
    }

    [Fact]
    public void LevelMovesOneStepPerScoreChangeByTheLevelTable()
    {
        var scene = LoadQuietGuide();
        Assert.Equal(1, Player.GetLevel);
        var levels = new List<int>();
        // The first bean would be enough for more than one level, yet each score change moves the
        // level by only one step. The tiny beans then step it to 3 and 4, and the fourth bean
        // leaves it at 4.
        foreach (var value in new[] { 8.8f, 0.01f, 0.01f, 0.01f })
        {
            scene.GenerateBean(Head(Player) + Player.Body.TargetSpeed.normalized, value);
            PlayerLoop.RunFrames(3);
            levels.Add(Player.GetLevel);
        }
        Assert.Equal(new[] { 2, 3, 4, 4 }, levels);
    }

    [Fact]
    public void DeadSnakeDropsWidthTimesPointsTimesRatioBeansCarryingItsScoreShare()
    {
        var scene = LoadQuietGuide();
        scene.GenerateBeansFromSlither(Player);
        int count = (int)(Player.Width * Player.HeadPoints.Count * scene.m_DieScoreCountRatio);
        Assert.Equal(count, BeanManager.Inst.Count);
        // Each bean's share is the die base plus the score times the die percent, divided by the
        // bean count times the score scale. Each drop must lie within the random min and max of
        // that share, with a 1e-5 tolerance.
        float each = (scene.m_DieScoreBase + Player.IntScore * scene.m_DieScorePercent) / (count * scene.m_ScoreScale);
        // Ids 1 to 999 are probed, and only the ids that return a value from the dead snake are
        // range-checked.
        for (uint id = 1; id < 1000; id++)
        {
            float value;
            if (scene.GetBeanFromeSlitherValue(id, out value))
                Assert.InRange(value, each * scene.m_DieScoreRandValueMin - 1e-5f, each * scene.m_DieScoreRandValueMax + 1e-5f);
        }
    }

    /// <summary>
    /// This is a minimal spatial item whose id and position can be set directly, for the grid test.
    /// </summary>
    class Item : SpatialBased
    {
        public uint id;
        public Vector2 pos;
        public override uint ID { get { return id; } }
        public override Vector2 Position { get { return pos; } }
    }

    [Fact]
    public void SpatialGridFindsItemsWithinTheRadiusAcrossCellsAndEdges()
    {
        var grid = new SpatialItemContainer<Item>();
        // An 80 by 80 area split 8 by 8 gives 10-unit cells.
        grid.Initialize(Vector2.zero, new Vector2(80f, 80f), 8, 8);
        // Points 1 and 2 sit on either side of the x=10 cell line. Point 3 is 2.9 from (10,10),
        // inside a radius of 3, and point 4 is 3.1 away, outside it. Point 5 lies at negative x,
        // and point 6 is far away.
        var points = new[] { new Vector2(9.5f, 10f), new Vector2(10.5f, 10f), new Vector2(10f, 12.9f), new Vector2(10f, 13.1f), new Vector2(-1f, 10f), new Vector2(50f, 50f) };
        for (int i = 0; i < points.Length; i++) grid.Add(new Item { id = (uint)i + 1, pos = points[i] });
        Assert.Equal(new uint[] { 1, 2, 3 }, grid.FindInRange(new Vector2(10f, 10f), 3f).Select(i => i.id).OrderBy(i => i));
        Assert.Equal(new uint[] { 5 }, grid.FindInRange(new Vector2(-2f, 10f), 1.5f).Select(i => i.id));
        grid.Remove(2);
        // After point 2 is removed, a radius of 1 finds only point 1, which is 0.5 away.
        Assert.Equal(new uint[] { 1 }, grid.FindInRange(new Vector2(10f, 10f), 1f).Select(i => i.id));
    }

    [Fact]
    public void SampleCurveStepsAlongThePolylineUpToTheLength()
    {
        var result = new List<Vector2>();
        // With a step of 1, samples fall at distances 0, 1 and 2 along the first segment, then at
        // 3, which is (2,1) after the corner. The next sample at 4 would pass the length limit of
        // 3.5, so sampling stops.
        MathUtility.SampleCurve(result, new[] { new Vector2(0f, 0f), new Vector2(2f, 0f), new Vector2(2f, 5f) }, 1f, 3.5f);
        Assert.Equal(new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(2f, 0f), new Vector2(2f, 1f) }, result);
        // Reusing the same list shows that the call replaces the earlier contents. The segment is
        // 2.5 long, shorter than the limit of 10, so the samples at 0, 1 and 2 are followed by the
        // end point itself.
        MathUtility.SampleCurve(result, new[] { new Vector2(0f, 0f), new Vector2(2.5f, 0f) }, 1f, 10f);
        Assert.Equal(new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(2f, 0f), new Vector2(2.5f, 0f) }, result);
    }
}

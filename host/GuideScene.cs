// The single-player guide scenes (one per guide table row): arena, state machines, snakes and in-game UI, built as their scene files would be.
using System;
using System.Collections.Generic;
using GameActions;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilders;

namespace Host
{
    /// <summary>
    /// Builds a guide scene from code: the UI root with its lobby parts and HUD, the arena, an
    /// anomaly check, and the PlayMaker machine that runs the round.
    /// </summary>
    public static class GuideScene
    {
        public const float Radius = 60f;
        /// <summary>
        /// The arena is a circle of radius 60 centred at (60, 60), which keeps every spawn position
        /// positive.
        /// </summary>
        public static readonly Vector2 Center = new Vector2(Radius, Radius);
        /// <summary>
        /// The round length passed to SetInGameTimeLimit. Play and Dead both leave for Over once
        /// GameTime reaches zero.
        /// </summary>
        public const float TimeLimit = 120f;
        const int AICount = 4;

        /// <summary>The guide scene of the guide table row guideID (the scene file's own constant).</summary>
        public static void Build(int guideID)
        {
            // The UI gets its UILobby before the HUD. The machine's Pages state later pops the
            // guide-over page through UILobby.Current.
            Root<GameNetManager>("GameNetManager");
            var ui = Root<InGameUI>("UI", true);
            AddUILobby(ui.gameObject);
            var hud = BuildHud(ui);
            // hud[1] is the guide-over page that BuildHud returns. It is told which guide row it
            // reports on.
            var over = hud[1].GetComponent<InGameOverGuideUI>();
            over.m_GradeGuideID = guideID;
            over.m_GradeShown = 2;
            var scene = Root<InGameSceneSP>("Scene");
            // The border is a sprite child of the scene, which SetInGameSceneBorder sizes to
            // Center and Radius.
            scene.m_Border = new GameObject("Border").transform;
            scene.m_Border.SetParent(scene.transform, false);
            scene.m_Border.gameObject.AddComponent<SpriteRenderer>();
            BuildArena(scene);
            var anomaly = Root<InGameAnomalyCheck>("AnomalyCheck");
            anomaly.m_MaxPlayerCreateDelayNormal = 6f;
            BuildSceneMachine(scene, guideID, hud);
            // Activate runs only after every root, the HUD and the machine are wired.
            Activate();
        }

        /// <summary>A game scene's size curves, its camera and the beans (roots).</summary>
        internal static void BuildArena(InGameScene scene)
        {
            // The Linear arguments alternate key and value. Width is 0.8 at score 0, 1.2 at 1, 2.5
            // at 10 and 5 at 100. Length goes from 5 up to 100 over the same scores.
            scene.m_ScoreToWidth = Linear(0f, 0.8f, 1f, 1.2f, 10f, 2.5f, 100f, 5f);
            scene.m_ScoreToLength = Linear(0f, 5f, 1f, 10f, 10f, 30f, 100f, 100f);
            scene.m_WidthToView = Linear(0.8f, 10f, 5f, 25f);
            var camera = Root<Camera>("Camera");
            camera.orthographic = true;
            camera.orthographicSize = 10f;
            // The MainCamera tag is what lets Camera.main find it.
            camera.gameObject.tag = "MainCamera";
            // The camera renders into a screen-sized texture with a 24-bit depth buffer.
            camera.targetTexture = new RenderTexture(Screen.width, Screen.height, 24);
            camera.gameObject.AddComponent<PlayerCamera>();
            scene.m_Camera = camera;
            var beans = Root<BeanManager>("Beans");
            beans.gameObject.AddComponent<MeshFilter>();
            beans.gameObject.AddComponent<MeshRenderer>();
            beans.m_ValueScale = Linear(0f, 0.8f, 1f, 2f);
            beans.m_RandomCircleRadius = Linear(0f, 0f, 1f, 0.15f);
            beans.m_RandomCirclePeriod = Linear(0f, 1.5f, 1f, 3f);
            // Kills and ordinary eating share the same devour speed and scale curves.
            beans.m_DevouredSpeed = beans.m_DevouredSpeedKill = Linear(0f, 4f, 1f, 12f);
            beans.m_DevouredScale = beans.m_DevouredScaleKill = Linear(0f, 0.2f, 1f, 1f);
        }

        /// <summary>
        /// The scene's machine: the limits, the snakes and beans, the guide's tip unless done before, play until the time is up,
        /// death and respawn, then the guide's end (CompleteGuide) and the guide-over pages.
        /// </summary>
        static void BuildSceneMachine(InGameSceneSP scene, int guideID, GameObject[] hud)
        {
            // This flag is shared within Setup: IsGuideComplete stores into it, and the next
            // action reads it to choose the event.
            var done = new FsmBool();
            // Setup places everything. If the guide was completed before, "GUIDE DONE" skips
            // straight to Play, otherwise FINISHED leads to Tips. Tips shows for 6 s before Play.
            // "PLAYER DIE" from any state goes to Dead. Dead goes to Respawn on "PLAYER RESPAWN",
            // which spawns a new player and returns to Play. Time running out in Play or Dead
            // leads to Over, which ends the game and completes the guide, and then Pages pops the
            // guide-over page.
            scene.gameObject.AddComponent<PlayMakerFSM>().Fsm
                .AddState("Setup",
                    new SetInGameTimeLimit { timeLimit = TimeLimit },
                    new SetInGameSceneBorder { center = new FsmVector2 { Value = Center }, radius = Radius },
                    new BuiltInAction { m_Work = () => SpawnAll(scene) },
                    new IsGuideComplete { guideID = guideID, store = done },
                    new BuiltInAction { m_Event = () => done.Value ? "GUIDE DONE" : null })
                .AddState("Tips",
                    new ShowUITipsDialog { show = true, duration = 6f, message = new FsmString { Value = "Swipe to steer. Hold this button to speed up." },
                        anchorTarget = new FsmGameObject { Value = hud[0] }, offset = new FsmVector2 { Value = new Vector2(-160f, 90f) }, flip = true },
                    Wait(6f, "NEXT"))
                .AddState("Play",
                    new ShowUITipsDialog { show = false },
                    new BuiltInAction { m_Until = () => scene.GameTime <= 0f, m_Event = () => "TIME UP" })
                .AddState("Dead", new BuiltInAction { m_Until = () => scene.GameTime <= 0f, m_Event = () => "TIME UP" })
                .AddState("Respawn", new BuiltInAction { m_Work = () => SpawnSnake(true, 1, Center, new Vector2(0f, 1f)) })
                .AddState("Over", new BuiltInAction { m_Work = () => scene.OnGameEnd.Invoke() }, new CompleteGuide { guideID = guideID })
                .AddState("Pages", new BuiltInAction { m_Work = () => UILobby.Current.Popup(hud[1].GetComponent<UIPopup>()) })
                .AddTransition("Setup", "FINISHED", "Tips").AddTransition("Setup", "GUIDE DONE", "Play")
                .AddTransition("Tips", "NEXT", "Play").AddTransition("Play", "TIME UP", "Over")
                .AddTransition("Dead", "PLAYER RESPAWN", "Respawn").AddTransition("Dead", "TIME UP", "Over")
                .AddTransition("Respawn", "FINISHED", "Play").AddTransition("Over", "FINISHED", "Pages")
                .AddGlobalTransition("PLAYER DIE", "Dead");
        }

        /// <summary>The player at the centre heading up, the AI snakes on a ring around it heading along it, and the beans.</summary>
        static void SpawnAll(InGameSceneSP scene)
        {
            // The player starts at the centre, heading up.
            SpawnSnake(true, 1, Center, new Vector2(0f, 1f));
            for (int i = 0; i < AICount; i++)
            {
                // AI i sits at 45° + 90°·i on a ring of radius 30. For i = 0, dir is about (0.707,
                // 0.707), the position about (81.2, 81.2), and the heading (-0.707, 0.707), which
                // is dir turned 90° counterclockwise and so runs along the ring. Skins go 2, 3, 4,
                // 2.
                var dir = (Vector2)(Quaternion.AngleAxis(90f * i + 45f, Vector3.forward) * Vector3.right);
                SpawnSnake(false, 2 + i % 3, Center + dir * Radius * 0.5f, new Vector2(-dir.y, dir.x));
            }
            scene.GenerateRandomBeans(300, 0.05f, 0.15f, 2.5f);
        }

        /// <summary>A snake as its prefab holds it (body with head, body and glow meshes, SlitherSP, a controller; an AI's machine), woken, then set going.</summary>
        static SlitherSP SpawnSnake(bool player, int skin, Vector2 position, Vector2 heading)
        {
            var go = new GameObject(player ? "Player" : "AI");
            // Components added to an inactive object do not Awake until it is activated. So
            // SlitherSP and the controllers wake with the body, SlitherSP and, for an AI, its
            // machine already in place.
            go.SetActive(false);
            var body = AddBody(go, skin);
            // Zero interpolation for both position and angle.
            body.m_LinearInterpolation = body.m_AngularInterpolation = 0f;
            var sp = go.AddComponent<SlitherSP>();
            sp.m_FrameStepCurve = Linear(0f, 0.5f, 100f, 0.3f);
            // Both controllers pass through SetSpeeds, so the player and the AI move at the same
            // speeds. Only an AI gets the machine.
            SetSpeeds(player ? go.AddComponent<PlayerControllerSP>() : go.AddComponent<SlitherController>());
            if (!player) AddAI(go);
            go.SetActive(true);
            // Initialize comes after activation, so it runs on an awake snake.
            sp.Initialize(position, heading);
            return sp;
        }

        /// <summary>A snake's body as its prefab holds it: a head with a sprite, body and glow meshes.</summary>
        internal static SlitherNodeBody AddBody(GameObject go, int skin)
        {
            // The head holds a "Sprite" child. Body and glow are mesh objects beside the head
            // under go, not under it.
            var body = go.AddComponent<SlitherNodeBody>();
            body.m_Head = new GameObject("Head").transform;
            body.m_Head.SetParent(go.transform, false);
            new GameObject("Sprite", typeof(SpriteRenderer)).transform.SetParent(body.m_Head, false);
            body.m_BodyObject = new GameObject("Body", typeof(MeshFilter), typeof(MeshRenderer));
            body.m_GlowObject = new GameObject("Glow", typeof(MeshFilter), typeof(MeshRenderer));
            body.m_BodyObject.transform.SetParent(go.transform, false);
            body.m_GlowObject.transform.SetParent(go.transform, false);
            body.m_SkinID = skin;
            body.m_GlowOpacity = 0.5f;
            return body;
        }

        /// <summary>
        /// Normal speed is 4 and fast is 9, with an acceleration of 10. The rotation factors fall
        /// as the key goes from 0 to 100: normal from 4 to 2, fast from 3 to 1.5.
        /// </summary>
        internal static void SetSpeeds(SlitherController controller)
        {
            controller.m_LinearSpeedNormal = 4f;
            controller.m_LinearSpeedFast = 9f;
            controller.m_LinearAccelartion = 10f;
            controller.m_RotationFactorNormal = Linear(0f, 4f, 100f, 2f);
            controller.m_RotationFactorFast = Linear(0f, 3f, 100f, 1.5f);
        }

        /// <summary>An AI snake's machine: wander, weave, follow the player in turn; turn away when a collision is ahead.</summary>
        static void AddAI(GameObject go)
        {
            // The cycle runs Wander (6 s), Weave (4 s), Follow (4 s), then back to Wander. Each of
            // these carries a detector that raises "AVOID". The global "AVOID" jumps to Turn for
            // 0.8 s and then resumes at Wander. Turn has no detector of its own.
            go.AddComponent<PlayMakerFSM>().Fsm
                .AddState("Wander", new SlitherAIWander { directionAngleRange = 45f, intervalMin = 1f, intervalMax = 3f }, Detect(), Wait(6f, "NEXT"))
                .AddState("Weave", new SlitherAISlithering { directionAngleLeft = 35f, directionAngleRight = -35f, duration = 0.6f }, Detect(), Wait(4f, "NEXT"))
                .AddState("Follow", new SlitherAIFollow { usePlayer = true, offset = new FsmVector2 { Value = new Vector2(0f, 6f) } }, Detect(), Wait(4f, "NEXT"))
                .AddState("Turn", new SlitherAITurn { directionAngleRange = 120f }, Wait(0.8f, "NEXT"))
                .AddTransition("Wander", "NEXT", "Weave").AddTransition("Weave", "NEXT", "Follow")
                .AddTransition("Follow", "NEXT", "Wander").AddTransition("Turn", "NEXT", "Wander")
                .AddGlobalTransition("AVOID", "Turn");
        }

        /// <summary>
        /// Each call returns a new action, so no two states share one. The detector looks 2.5 units
        /// ahead.
        /// </summary>
        static SlitherCollisionDetect Detect()
        {
            return new SlitherCollisionDetect { aheadDistance = 2.5f, onCollisionDetect = new FsmEvent("AVOID") };
        }

        static BuiltInAction Wait(float seconds, string eventName)
        {
            // Each Wait has its own start. m_Work records Time.time and m_Until measures the
            // seconds since then.
            float start = 0f;
            return new BuiltInAction { m_Work = () => start = Time.time, m_Until = () => Time.time - start >= seconds, m_Event = () => eventName };
        }

        /// <summary>The in-game UI under ui; returns the boost button and the guide-over pages.</summary>
        public static GameObject[] BuildHud(InGameUI ui)
        {
            var root = ui.gameObject;
            ((RectTransform)root.transform).sizeDelta = new Vector2(Screen.width, Screen.height);

            var swipe = Stretch(Child(root, "Swipe")).AddComponent<SwipeController>();
            swipe.m_Container = Child(swipe.gameObject, "Container");
            // Arrow and Swiper start hidden. The swipe controller holds references to them.
            swipe.m_Arrow = Rect(Child(swipe.m_Container, "Arrow", false), typeof(Image), typeof(Animator));
            swipe.m_Swiper = Rect(Child(swipe.m_Container, "Swiper", false), typeof(Image), typeof(CanvasGroup));
            swipe.m_SwiperHandle = Rect(Child(swipe.m_Swiper.gameObject, "Handle"), typeof(Image));
            // There are two swipe configurations. The first shows the arrow without the swiper.
            // The second fixes the swiper at an offset of (200, 200) and keeps it visible on
            // release.
            swipe.m_Configs = new List<SwipeController.Params>
            {
                new SwipeController.Params { m_ShowArrow = true, m_ShowSwiper = false },
                new SwipeController.Params { m_FixPosition = true, m_DefaultSwiperOffset = new Vector2(200f, 200f), m_HideSwiperOnUp = false },
            };

            var skill = Child(root, "Skill");
            skill.AddComponent<InGameSkillUI>();
            var boost = Child(skill, "Boost");
            boost.AddComponent<Image>();
            boost.AddComponent<InGameAccelarateButton>().m_XOffset = 120f;
            Stretch(skill);

            var rank = Child(root, "Rank").AddComponent<InGameRankUI>();
            var item = Child(rank.gameObject, "Item").AddComponent<InGameRankItem>();
            item.m_Rank = Rank(item.gameObject, "Rank");
            item.m_Score = Child(item.gameObject, "Score").AddComponent<Text>();
            item.m_SlitherName = Child(item.gameObject, "Name").AddComponent<Text>();
            // The in-scene "Item" itself serves as the rank row prefab.
            rank.m_RankItemPrefab = item;
            rank.m_MyRank = Child(rank.gameObject, "Mine");

            var map = Child(root, "MiniMap").AddComponent<InGameMiniMap>();
            ((RectTransform)map.transform).sizeDelta = new Vector2(160f, 160f);
            map.m_MiniPlayer = Rect(Child(map.gameObject, "Me"), typeof(Image)).gameObject;
            map.m_MiniDeadPlayer = Rect(Child(map.gameObject, "Dead"), typeof(Image), typeof(CanvasGroup)).gameObject;
            map.m_MiniOtherTemplate = Rect(Child(map.gameObject, "Other"), typeof(Image)).gameObject;
            map.m_RankFirstColor = Color.yellow;
            map.m_RankOtherColor = Color.cyan;

            var kill = Child(root, "Kill").AddComponent<InGameKillUI>();
            kill.m_TotalKill = Child(kill.gameObject, "Total").AddComponent<Text>();
            kill.m_ContinuousKill = Child(kill.gameObject, "Streak").AddComponent<Text>();

            Child(root, "Countdown").AddComponent<Text>().gameObject.AddComponent<InGameCountdown>();

            var names = Stretch(Child(root, "Names")).AddComponent<InGameNameUI>();
            var tag = Child(names.gameObject, "Tag").AddComponent<InGameNameItem>();
            tag.gameObject.AddComponent<CanvasGroup>();
            tag.m_NameText = Child(tag.gameObject, "Name").AddComponent<Text>();
            tag.m_currentImage = Rect(Child(tag.gameObject, "Level"), typeof(Image)).gameObject;
            tag.m_AreaText = Child(tag.gameObject, "Area", false).AddComponent<Text>();
            tag.m_levelSprite = new Sprite[5];
            // Five sprites with no texture, named Level1 to Level5.
            for (int i = 0; i < 5; i++) tag.m_levelSprite[i] = new Sprite { name = "Level" + (i + 1) };
            names.m_NameItemPrefab = tag;

            var respawn = Child(root, "ReSpawn").AddComponent<InGameReSpawnUI>();
            respawn.m_Container = Child(respawn.gameObject, "Panel", false);
            respawn.m_Container.AddComponent<CanvasGroup>();
            respawn.m_Length = Child(respawn.m_Container, "Length").AddComponent<Text>();
            respawn.m_Kill = Child(respawn.m_Container, "Kill").AddComponent<Text>();
            respawn.m_KillerTips = Child(respawn.m_Container, "KillerTips").AddComponent<Text>();
            respawn.m_WitnessMode = Child(respawn.m_Container, "Witness", false);
            respawn.m_ReSpawnButton = Child(respawn.m_Container, "ReSpawnButton").AddComponent<Button>();
            Child(respawn.m_ReSpawnButton.gameObject, "Text").AddComponent<Text>();
            // "{0:0}" rounds to a whole number, so 3.6 shows as "Respawn in 4".
            respawn.m_ReSpawnFormat = "Respawn in {0:0}";
            respawn.m_ShowDelayTime = 1f;

            var back = Child(root, "Back");
            back.AddComponent<Image>();
            var backUI = back.AddComponent<InGameBackToLobbyUI>();
            back.AddComponent<Button>().onClick.AddListener(backUI.OnButtonClicked);

            // The guide-over page starts hidden as a UIPopup. When it ends, BackToLobbyCallback
            // returns to the lobby.
            var over = Child(root, "GuideOver", false).AddComponent<InGameOverGuideUI>();
            over.gameObject.AddComponent<UIPopup>();
            over.OnEnd.AddListener(over.gameObject.AddComponent<BackToLobbyCallback>().BackToLobby);
            over.m_Complete = Child(over.gameObject, "Complete");
            over.m_GuideName = Child(over.m_Complete, "GuideName").AddComponent<Text>();
            over.m_SelfRankText = Child(over.m_Complete, "Rank").AddComponent<Text>();
            over.m_Reward = Child(over.gameObject, "Reward");
            over.m_RewardParams.m_Coin = Child(over.m_Reward, "Coin");
            over.m_RewardParams.m_CoinNum = Child(over.m_RewardParams.m_Coin, "Num").AddComponent<Text>();
            over.m_RewardParams.m_Diamond = Child(over.m_Reward, "Diamond");
            over.m_RewardParams.m_DiamondNum = Child(over.m_RewardParams.m_Diamond, "Num").AddComponent<Text>();
            over.m_GradeUp = Child(over.gameObject, "GradeUp");
            over.m_GradeUpParams.m_OldGrade = Grade(over.m_GradeUp, "Old");
            over.m_GradeUpParams.m_NewGrade = Grade(over.m_GradeUp, "New");
            over.m_ContinueButton = Child(over.gameObject, "Continue", false).AddComponent<Button>();
            over.m_ContinueButton.onClick.AddListener(over.OnContinueClicked);

            // Made last, so as the last sibling it draws over the rest of the HUD when its
            // CanvasGroup shows it.
            var black = Stretch(Child(root, "Black"));
            ui.m_BlackScreen = black.AddComponent<CanvasGroup>();
            black.AddComponent<Image>().color = Color.black;
            // Index 0, the boost button, anchors the Tips dialog. Index 1 is the guide-over page
            // that Pages pops.
            return new[] { boost, over.gameObject };
        }

        /// <summary>A UILobby on go with its dimmer, tip dialog, message box (Yes/No) and tips, all hidden.</summary>
        public static UILobby AddUILobby(GameObject go)
        {
            var ui = go.AddComponent<UILobby>();
            // The dimmer, tip dialog, message box and tips all start hidden.
            ui.m_Dimmer = Stretch(Child(go, "Dimmer", false));
            ui.m_Dimmer.AddComponent<Button>();
            var dialog = Child(go, "TipDialog", false);
            ui.m_TipDialog = (RectTransform)dialog.transform;
            ui.m_TipDialogText = Child(dialog, "Text").AddComponent<Text>();
            ui.m_MessageBox = Child(go, "MessageBox", false);
            ui.m_MessageBoxTitle = Child(ui.m_MessageBox, "Title").AddComponent<Text>();
            ui.m_MessageBoxContent = Child(ui.m_MessageBox, "Content").AddComponent<Text>();
            ui.m_MessageBoxYes = Child(ui.m_MessageBox, "Yes").AddComponent<Button>();
            Child(ui.m_MessageBoxYes.gameObject, "Text").AddComponent<Text>();
            ui.m_MessageBoxNo = Child(ui.m_MessageBox, "No").AddComponent<Button>();
            Child(ui.m_MessageBoxNo.gameObject, "Text").AddComponent<Text>();
            ui.m_Tips = Child(go, "Tips", false).AddComponent<Text>();
            return ui;
        }

        /// <summary>
        /// What the lobby needs to start a guide: EnterMainGame (shared with the match start) and, beside the name field, a Guide
        /// button whose machine runs StartGuide for the first guide with the name field's text when it is clicked.
        /// </summary>
        public static void AddToLobby(UILobby ui, InputField nameField)
        {
            // Enter reuses an EnterMainGame already under the lobby. Whichever of this and
            // MultiPlayerScene.AddToLobby runs second finds the one made by the first.
            MultiPlayerScene.Enter(ui.gameObject);
            var button = TextButton(nameField.transform.parent.gameObject, "Guide").gameObject;
            var playerName = new FsmString();
            // Idle waits for a click, Start copies the name field's text at that moment and runs
            // StartGuide for guide 1, and FINISHED returns to Idle so the button works again.
            button.AddComponent<PlayMakerFSM>().Fsm
                .AddState("Idle", new UITriggerEvent { gameObject = new FsmGameObject { Value = button }, onPointerClick = new FsmEvent("CLICK") })
                .AddState("Start", new BuiltInAction { m_Work = () => playerName.Value = nameField.text },
                    new StartGuide { guideID = new FsmInt { Value = 1 }, playerName = playerName })
                .AddTransition("Idle", "CLICK", "Start").AddTransition("Start", "FINISHED", "Idle");
        }

        static RectTransform Rect(GameObject go, params Type[] components)
        {
            foreach (var t in components) go.AddComponent(t);
            // The cast throws if go has a plain Transform rather than a RectTransform.
            return (RectTransform)go.transform;
        }
    }
}

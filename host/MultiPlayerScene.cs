// The MultiPlayer scene (EnterMainGame.m_GameScene) and the lobby's match start, built as their scene files would be.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilders;

namespace Host
{
    /// <summary>
    /// Builds the match scene and the lobby's match start from code. Enter makes one EnterMainGame
    /// per UI root, so the lobby button and the match scene each reuse their own.
    /// </summary>
    public static class MultiPlayerScene
    {
        /// <summary>
        /// The scene name that EnterMainGame loads to start a match.
        /// </summary>
        public const string Name = "MultiPlayer";

        /// <summary>The lobby's part: EnterMainGame (shared with the guide button), a Start button beside the name field, GameNetManager.</summary>
        public static void AddToLobby(UILobby ui, InputField nameField)
        {
            var enter = Enter(ui.gameObject);
            // The name is read from the field at click time, not when the button is built.
            Btn(nameField.transform.parent.gameObject, "Start", () => enter.StartGame(nameField.text));
            var net = new GameObject("GameNetManager");
            // Built inactive so GameNetManager wakes only on activation.
            net.SetActive(false);
            net.AddComponent<GameNetManager>();
            net.SetActive(true);
        }

        /// <summary>The EnterMainGame under ui, else a new one with its wait sign and black cover; the match scene has one too, to log in again after a reconnect.</summary>
        internal static EnterMainGame Enter(GameObject ui)
        {
            // Inactive children are searched too, so a hidden EnterMainGame is found rather than
            // duplicated.
            var enter = ui.GetComponentInChildren<EnterMainGame>(true);
            if (enter != null) return enter;
            enter = Child(ui, "EnterMainGame").AddComponent<EnterMainGame>();
            enter.m_GameScene = Name;
            enter.m_Wait = Child(ui, "GameWait", false).AddComponent<UIWait>();
            var black = Stretch(Child(ui, "GameBlack", false));
            black.AddComponent<UITweenAlpha>();
            black.AddComponent<Image>().color = Color.black;
            // The black cover is a fading popup that starts hidden, with its Image set to black.
            enter.m_Black = black.AddComponent<UIPopup>();
            return enter;
        }

        public static void Build()
        {
            var ui = Root<InGameUI>("UI", true);
            GuideScene.AddUILobby(ui.gameObject);
            // The single-player HUD (its guide-over page stays hidden here).
            GuideScene.BuildHud(ui);
            var root = ui.gameObject;
            var scene = Root<InGameSceneMP>("Scene");
            scene.m_Border = new GameObject("Border", typeof(SpriteRenderer)).transform;
            scene.m_Border.SetParent(scene.transform, false);
            // A container under the scene that holds the snakes.
            scene.m_SlitherContainer = new GameObject("Slithers").transform;
            scene.m_SlitherContainer.SetParent(scene.transform, false);
            scene.m_UI = root;
            GuideScene.BuildArena(scene);
            var prefabs = new GameObject("Prefabs");
            // The holder is inactive, so the prefab snakes and the flower item under it never wake
            // while they sit there.
            prefabs.SetActive(false);
            scene.m_PlayerPrefab = Snake(prefabs, true);
            scene.m_OtherPrefab = Snake(prefabs, false);
            Root<InGameReport>("InGameReport");
            Root<QuitChecker>("QuitChecker");
            // The match UI gets its own EnterMainGame for logging in again after a reconnect.
            Enter(root);

            var status = Child(root, "NetworkStatus").AddComponent<InGameNetworkStatus>();
            status.m_NetworkImg = status.gameObject.AddComponent<Image>();
            // Three thresholds, each paired with four sprites for wifi and four for GPS.
            status.m_Threshold = new[] { 100, 200, 400 };
            status.m_NetworkStatesWifi = Sprites("Wifi", 4);
            status.m_NetworkStatesGPS = Sprites("GPS", 4);
            status.m_Wait = Child(status.gameObject, "Wait", false);
            Child(root, "Info").AddComponent<Text>().gameObject.AddComponent<InGameInfoUI>();
            var debug = Child(root, "DebugInfo").AddComponent<DebugInfoUI>();
            debug.m_Text = Txt(Child(debug.gameObject, "Panel", false), "Text");
            var tips = Child(root, "WitnessTips").AddComponent<UITipsBox>();
            tips.m_Text = Child(tips.gameObject, "Text").AddComponent<Text>();
            scene.m_InGameWitnessTips = tips;

            // Active so they wake; InGameActiveStatus.Start then shows the one the mode and settings call for.
            foreach (bool witness in new[] { false, true })
            {
                var panel = Child(root, witness ? "WitnessPanel" : "BulletPanel");
                panel.AddComponent<InGameActiveStatus>().m_WitnessPanel = witness;
                var area = Child(panel, "BulletScreen").AddComponent<InGameBulletScreenArea>();
                ((RectTransform)area.transform).sizeDelta = new Vector2(Screen.width, 200f);
                area.m_InGameBulletSreenItem = Child(area.gameObject, "Item");
                area.m_InGameBulletSreenItem.AddComponent<InGameBulletSreenItem>();
                ((RectTransform)area.m_InGameBulletSreenItem.transform).sizeDelta = new Vector2(300f, 30f);
                Child(area.m_InGameBulletSreenItem, "Text").AddComponent<Text>();
            }
            // One flower panel (InGameFlowerPanel.Inst) beside them, for the watched player and its watchers alike.
            var flowers = Child(root, "Flowers").AddComponent<InGameFlowerPanel>();
            // The flower item template lives under the inactive prefab holder.
            var flower = Child(prefabs, "Flower").AddComponent<InGameFlowerItem>();
            flower.m_NameText = Child(flower.gameObject, "Name").AddComponent<Text>();
            flower.m_NumText = Child(flower.gameObject, "Num").AddComponent<Text>();
            flowers.m_FlowerItem = flower.gameObject;

            // The player detail popup is shared by every result row and the MVP row.
            var detail = SocialScene.Detail(root, null, null);

            var summaryGo = Child(root, "Summary", false);
            var summaryPopup = summaryGo.AddComponent<UIPopup>();
            var summary = summaryGo.AddComponent<InGameSummaryUI>();
            summary.m_MyName = Txt(summaryGo, "Name");
            summary.m_MyRank = Rank(summaryGo, "Rank");
            summary.m_MyLength = Txt(summaryGo, "Length");
            summary.m_MyMaxLength = Txt(summaryGo, "MaxLength");
            summary.m_MyKill = Txt(summaryGo, "Kill");
            summary.m_Reward = Child(summaryGo, "Reward");
            summary.m_RewardCount = Txt(summary.m_Reward, "Count");
            summary.m_PlayerInfoUI = Info(summaryGo);
            summary.m_Content = Child(summaryGo, "Content").transform;
            // The "Row" template sits inside Content, while the MVP row sits on the summary
            // itself.
            summary.m_ResultItemTemplate = Result(summary.m_Content.gameObject, "Row", detail);
            summary.m_MVPItem = Result(summaryGo, "MVP", detail);
            summary.m_Waiting = "...";
            Btn(summaryGo, "Back", summary.BackToLobdy);

            var over = Child(root, "GameOver", false).AddComponent<InGameOverUI>();
            var overPopup = over.gameObject.AddComponent<UIPopup>();
            over.m_SelfRank = Child(over.gameObject, "SelfRank");
            over.m_SelfRankText = Txt(over.m_SelfRank, "Text");
            over.m_BreakRecord = Child(over.gameObject, "BreakRecord");
            var record = over.m_BreakRecordParams;
            record.m_Score = Child(over.m_BreakRecord, "Score");
            record.m_OldScore = Txt(record.m_Score, "Old");
            record.m_NewScore = Txt(record.m_Score, "New");
            record.m_Kill = Child(over.m_BreakRecord, "Kill");
            record.m_OldContinueKill = Txt(record.m_Kill, "Old");
            record.m_NewContinueKill = Txt(record.m_Kill, "New");
            over.m_GradeUp = Child(over.gameObject, "GradeUp");
            over.m_GradeUpParams.m_OldGrade = Grade(over.m_GradeUp, "Old");
            over.m_GradeUpParams.m_NewGrade = Grade(over.m_GradeUp, "New");
            over.m_ContinueButton = Btn(over.gameObject, "Continue", over.OnContinueClicked);
            // The end chain runs from the scene's OnGameEnd, which pops GameOver. When GameOver
            // ends, it closes itself and pops the summary.
            over.OnEnd.AddListener(() => { overPopup.GoBack(); UILobby.Current.Popup(summaryPopup); });
            scene.OnGameEnd.AddListener(() => UILobby.Current.Popup(overPopup));

            Activate();
        }

        /// <summary>A snake prefab under the inactive holder: body, SlitherPlayerMP with PlayerControllerMP for the player, else SlitherMP.</summary>
        static SlitherMP Snake(GameObject holder, bool player)
        {
            // Parented to the inactive holder, so the prefab stays asleep.
            var go = new GameObject(player ? "Player" : "Other");
            go.transform.SetParent(holder.transform, false);
            var body = GuideScene.AddBody(go, 1);
            // Other snakes get only the skin-1 body and SlitherMP. The player also gets zero
            // linear interpolation, a frame-step curve and the guide's speeds.
            if (!player) return go.AddComponent<SlitherMP>();
            body.m_LinearInterpolation = 0f;
            var mp = go.AddComponent<SlitherPlayerMP>();
            mp.m_FrameStepCurve = Linear(0f, 0.5f, 100f, 0.3f);
            GuideScene.SetSpeeds(go.AddComponent<PlayerControllerMP>());
            return mp;
        }

        static InGameOtherResultItem Result(GameObject parent, string name, GameObject detail)
        {
            var item = Child(parent, name).AddComponent<InGameOtherResultItem>();
            var go = item.gameObject;
            item.m_Rank = Rank(go, "Rank");
            item.m_ItemName = Txt(go, "Name");
            item.m_FinalLength = Txt(go, "Length");
            item.m_MaxLength = Txt(go, "MaxLength");
            item.m_Kill = Txt(go, "Kill");
            item.m_AccountName = Txt(go, "Account");
            item.m_FollowStatus = Follow(go);
            item.m_HeadIcon = Remote(go, "Icon");
            var sex = Child(go, "Sex");
            sex.AddComponent<Image>();
            item.m_Sex = sex.AddComponent<UIStateImage>();
            item.m_Sex.m_States = new Sprite[2];
            // Clicking a row pops the shared detail popup.
            item.m_PlayerDetailUI = detail.GetComponent<UIPopup>();
            go.AddComponent<Button>().onClick.AddListener(item.ShowPlayerDetail);
            return item;
        }

        static Sprite[] Sprites(string name, int count)
        {
            var sprites = new Sprite[count];
            // Names are the prefix plus an index, so Sprites("Wifi", 4) gives Wifi0 to Wifi3.
            for (int i = 0; i < count; i++) sprites[i] = new Sprite { name = name + i };
            return sprites;
        }
    }
}

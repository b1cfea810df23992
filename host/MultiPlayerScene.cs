// The MultiPlayer scene (EnterMainGame.m_GameScene) and the lobby's match start, built as their scene files would be.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class MultiPlayerScene
    {
        public const string Name = "MultiPlayer";
        static readonly List<GameObject> s_Roots = new List<GameObject>();

        /// <summary>The lobby's part: EnterMainGame (shared with the guide button when that made it), a Start button beside the name field, GameNetManager.</summary>
        public static void AddToLobby(UILobby ui, InputField nameField)
        {
            var enter = ui.GetComponentInChildren<EnterMainGame>(true) ?? Enter(ui.gameObject);
            enter.m_GameScene = Name;
            Btn(nameField.transform.parent.gameObject, "Start", () => enter.StartGame(nameField.text));
            var net = new GameObject("GameNetManager");
            net.SetActive(false);
            net.AddComponent<GameNetManager>();
            net.SetActive(true);
        }

        /// <summary>EnterMainGame with its wait sign and black cover; the match scene has one too, to log in again after a reconnect.</summary>
        static EnterMainGame Enter(GameObject ui)
        {
            var enter = Child(ui, "EnterMainGame").AddComponent<EnterMainGame>();
            enter.m_GameScene = Name;
            enter.m_Wait = Child(ui, "GameWait", false).AddComponent<UIWait>();
            var black = Stretch(Child(ui, "GameBlack", false));
            black.AddComponent<UITweenAlpha>();
            black.AddComponent<Image>().color = Color.black;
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
            scene.m_SlitherContainer = new GameObject("Slithers").transform;
            scene.m_SlitherContainer.SetParent(scene.transform, false);
            scene.m_ScoreToWidth = Linear(0f, 0.8f, 1f, 1.2f, 10f, 2.5f, 100f, 5f);
            scene.m_ScoreToLength = Linear(0f, 5f, 1f, 10f, 10f, 30f, 100f, 100f);
            scene.m_WidthToView = Linear(0.8f, 10f, 5f, 25f);
            scene.m_UI = root;
            var camera = Root<Camera>("Camera");
            camera.orthographic = true;
            camera.orthographicSize = 10f;
            camera.gameObject.AddComponent<PlayerCamera>();
            scene.m_Camera = camera;
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            scene.m_PlayerPrefab = Snake(prefabs, true);
            scene.m_OtherPrefab = Snake(prefabs, false);
            var beans = Root<BeanManager>("Beans");
            beans.gameObject.AddComponent<MeshFilter>();
            beans.gameObject.AddComponent<MeshRenderer>();
            beans.m_ValueScale = Linear(0f, 0.8f, 1f, 2f);
            beans.m_RandomCircleRadius = Linear(0f, 0f, 1f, 0.15f);
            beans.m_RandomCirclePeriod = Linear(0f, 1.5f, 1f, 3f);
            beans.m_DevouredSpeed = beans.m_DevouredSpeedKill = Linear(0f, 4f, 1f, 12f);
            beans.m_DevouredScale = beans.m_DevouredScaleKill = Linear(0f, 0.2f, 1f, 1f);
            Root<InGameReport>("InGameReport");
            Enter(root);

            var status = Child(root, "NetworkStatus").AddComponent<InGameNetworkStatus>();
            status.m_NetworkImg = status.gameObject.AddComponent<Image>();
            status.m_Threshold = new[] { 100, 200, 400 };
            status.m_NetworkStatesWifi = Sprites("Wifi", 4);
            status.m_NetworkStatesGPS = Sprites("GPS", 4);
            status.m_Wait = Child(status.gameObject, "Wait", false);
            Child(root, "Info").AddComponent<Text>().gameObject.AddComponent<InGameInfoUI>();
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
                if (!witness) continue;
                var flowers = Child(panel, "Flowers").AddComponent<InGameFlowerPanel>();
                var flower = Child(prefabs, "Flower").AddComponent<InGameFlowerItem>();
                flower.m_NameText = Child(flower.gameObject, "Name").AddComponent<Text>();
                flower.m_NumText = Child(flower.gameObject, "Num").AddComponent<Text>();
                flowers.m_FlowerItem = flower.gameObject;
            }

            var detail = Child(root, "PlayerDetail", false);
            var detailUI = detail.AddComponent<PlayerDetailUI>();
            detailUI.m_PlayerInfo = Info(detail);
            detailUI.m_FollowStateItem = Follow(detail);
            Btn(detail, "Close", detail.AddComponent<UIPopup>().GoBack);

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
            over.OnEnd.AddListener(() => { overPopup.GoBack(); UILobby.Current.Popup(summaryPopup); });
            scene.OnGameEnd.AddListener(() => UILobby.Current.Popup(overPopup));

            foreach (var go in s_Roots) go.SetActive(true);
            s_Roots.Clear();
        }

        /// <summary>A snake prefab under the inactive holder: body, SlitherPlayerMP with PlayerControllerMP for the player, else SlitherMP.</summary>
        static SlitherMP Snake(GameObject holder, bool player)
        {
            var go = new GameObject(player ? "Player" : "Other");
            go.transform.SetParent(holder.transform, false);
            var body = go.AddComponent<SlitherNodeBody>();
            body.m_Head = new GameObject("Head").transform;
            body.m_Head.SetParent(go.transform, false);
            new GameObject("Sprite", typeof(SpriteRenderer)).transform.SetParent(body.m_Head, false);
            body.m_BodyObject = new GameObject("Body", typeof(MeshFilter), typeof(MeshRenderer));
            body.m_GlowObject = new GameObject("Glow", typeof(MeshFilter), typeof(MeshRenderer));
            body.m_BodyObject.transform.SetParent(go.transform, false);
            body.m_GlowObject.transform.SetParent(go.transform, false);
            body.m_SkinID = 1;
            body.m_GlowOpacity = 0.5f;
            if (!player) return go.AddComponent<SlitherMP>();
            var mp = go.AddComponent<SlitherPlayerMP>();
            mp.m_FrameStepCurve = Linear(0f, 0.5f, 100f, 0.3f);
            var controller = go.AddComponent<PlayerControllerMP>();
            controller.m_LinearSpeedNormal = 4f;
            controller.m_LinearSpeedFast = 9f;
            controller.m_LinearAccelartion = 10f;
            controller.m_RotationFactorNormal = Linear(0f, 4f, 100f, 2f);
            controller.m_RotationFactorFast = Linear(0f, 3f, 100f, 1.5f);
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
            item.m_HeadIcon = Icon(go);
            var sex = Child(go, "Sex");
            sex.AddComponent<Image>();
            item.m_Sex = sex.AddComponent<UIStateImage>();
            item.m_Sex.m_States = new Sprite[2];
            item.m_PlayerDetailUI = detail.GetComponent<UIPopup>();
            go.AddComponent<Button>().onClick.AddListener(item.ShowPlayerDetail);
            return item;
        }

        static PlayerInfoUI Info(GameObject parent)
        {
            var go = Child(parent, "PlayerInfo");
            var info = go.AddComponent<PlayerInfoUI>();
            info.m_AccountName = Txt(go, "AccountName");
            info.m_AccountIcon = Icon(go);
            info.m_Grade = Grade(go, "Grade");
            info.m_SexText = Txt(go, "Sex");
            var sex = Child(go, "SexImage");
            sex.AddComponent<Image>();
            info.m_SexImage = sex.AddComponent<UIStateImage>();
            info.m_SexImage.m_States = new Sprite[2];
            info.m_AgeText = Txt(go, "Age");
            info.m_RegionText = Txt(go, "Region");
            return info;
        }

        static FollowStateItem Follow(GameObject parent)
        {
            var follow = Child(parent, "FollowState").AddComponent<FollowStateItem>();
            follow.m_Follow = Btn(follow.gameObject, "Follow", follow.OnClickFollow).gameObject;
            follow.m_CancelFollow = Btn(follow.gameObject, "CancelFollow", follow.OnClickCancelFollow).gameObject;
            return follow;
        }

        static RemoteTexture Icon(GameObject parent)
        {
            var icon = Child(parent, "Icon").AddComponent<RemoteTexture>();
            icon.m_Image = icon.gameObject.AddComponent<RawImage>();
            return icon;
        }

        static GradeItem Grade(GameObject parent, string name)
        {
            var grade = Child(parent, name).AddComponent<GradeItem>();
            grade.m_Icon = Child(grade.gameObject, "Icon").AddComponent<Image>();
            grade.m_Name = Txt(grade.gameObject, "Name");
            return grade;
        }

        static UIRankText Rank(GameObject parent, string name)
        {
            var rank = Child(parent, name).AddComponent<UIRankText>();
            rank.m_Text = rank.gameObject.AddComponent<Text>();
            return rank;
        }

        static Sprite[] Sprites(string name, int count)
        {
            var sprites = new Sprite[count];
            for (int i = 0; i < count; i++) sprites[i] = new Sprite { name = name + i };
            return sprites;
        }

        static Text Txt(GameObject parent, string name) { return Child(parent, name).AddComponent<Text>(); }

        static Button Btn(GameObject parent, string name, UnityAction onClick)
        {
            var button = Child(parent, name).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        static AnimationCurve Linear(params float[] pairs)
        {
            var keys = new Keyframe[pairs.Length / 2];
            for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(pairs[2 * i], pairs[2 * i + 1]);
            for (int i = 0; i + 1 < keys.Length; i++)
                keys[i].outTangent = keys[i + 1].inTangent = (keys[i + 1].value - keys[i].value) / (keys[i + 1].time - keys[i].time);
            return new AnimationCurve(keys);
        }

        static T Root<T>(string name, bool ui = false) where T : Component
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            s_Roots.Add(go);
            return go.AddComponent<T>();
        }

        static GameObject Child(GameObject parent, string name, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        static GameObject Stretch(GameObject go)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return go;
        }
    }
}

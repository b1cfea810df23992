// The Loading and Lobby scenes: the managers and the start, and the lobby UI, built as their scene files would be.
using System.Collections.Generic;
using System.Reflection;
using cn.sharesdk.unity3d;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class LobbyScenes
    {
        /// <summary>Managers that outlive the scene, the start component, and a UI root for login errors.</summary>
        public static void BuildLoading()
        {
            var settings = Root<GameSettings>("GameSettings");
            foreach (FieldInfo f in typeof(GameSettings).GetFields())
                if (f.FieldType == typeof(DynamicTextAsset))
                    ((DynamicTextAsset)f.GetValue(settings)).m_Initial = Resources.Load<TextAsset>("Tables/" + f.Name.Substring(2));
            settings.m_SkinTexSize = settings.m_GlowTexSize = 1024;
            var http = Root<GameHttpManager>("GameHttpManager");
            http.m_ReloginScene = "Loading";
            http.m_Waiting = Child(http.gameObject, "Wait", false).AddComponent<UIWait>();
            Root<GameUploadManager>("GameUploadManager").m_Waiting = http.m_Waiting;
            Root<ErrorLogger>("ErrorLogger");
            Root<StatisticsReport>("StatisticsReport").DC_APPID = "snake-arena";
            BuildUI("UI");
            Root<GameStarter>("GameStarter").m_ServerURL = Program.ServerUrl;
            Activate();
        }

        /// <summary>The lobby UI: the main page (name and gold), the notice popup, the checkers and the share manager.</summary>
        public static void BuildLobby()
        {
            var ui = BuildUI("Lobby");
            var main = Child(ui.gameObject, "Main", false);
            ui.m_StartPage = main.AddComponent<UIPage>();
            var lobby = main.AddComponent<GameLobbyUI>();
            lobby.m_NameField = Child(main, "Name").AddComponent<InputField>();
            lobby.m_Gold = Child(main, "Gold").AddComponent<Text>();
            StoreScene.AddToLobby(ui);
            var notice = Child(ui.gameObject, "Notice", false);
            lobby.m_Notice = notice.AddComponent<UIPopup>();
            notice.AddComponent<UITweenAlpha>();
            notice.AddComponent<NoticeUI>().m_Content = Child(notice, "Content").AddComponent<Text>().gameObject;
            Child(notice, "Close").AddComponent<Button>().onClick.AddListener(lobby.m_Notice.GoBack);
            Child(ui.gameObject, "ClickFX").AddComponent<AudioSource>().gameObject.AddComponent<FXMuxicControl>();
            Root<QuitChecker>("QuitChecker");
            Root<OverDayChecker>("OverDayChecker");
            var share = Root<ShareSDK>("ShareManager").gameObject.AddComponent<ShareManager>();
            share.m_DefaultTitle = "Snake arena";
            share.m_DefaultMsgText = "Come and play with me!";
            SocialScene.AddToLobby(ui, main);
            MultiPlayerScene.AddToLobby(ui, lobby.m_NameField);
            GuideScene.AddToLobby(ui, lobby.m_NameField);
            Activate();
        }

        /// <summary>A UILobby with its dimmer, tip dialog, message box and tips, all hidden.</summary>
        static UILobby BuildUI(string name)
        {
            var ui = Root<UILobby>(name);
            ui.m_Dimmer = Child(ui.gameObject, "Dimmer", false);
            ui.m_Dimmer.AddComponent<Button>();
            var dialog = Child(ui.gameObject, "TipDialog", false);
            ui.m_TipDialog = (RectTransform)dialog.transform;
            ui.m_TipDialogText = Child(dialog, "Text").AddComponent<Text>();
            ui.m_MessageBox = Child(ui.gameObject, "MessageBox", false);
            ui.m_MessageBoxTitle = Child(ui.m_MessageBox, "Title").AddComponent<Text>();
            ui.m_MessageBoxContent = Child(ui.m_MessageBox, "Content").AddComponent<Text>();
            ui.m_MessageBoxYes = Child(ui.m_MessageBox, "Yes").AddComponent<Button>();
            Child(ui.m_MessageBoxYes.gameObject, "Text").AddComponent<Text>();
            ui.m_MessageBoxNo = Child(ui.m_MessageBox, "No").AddComponent<Button>();
            Child(ui.m_MessageBoxNo.gameObject, "Text").AddComponent<Text>();
            ui.m_Tips = Child(ui.gameObject, "Tips", false).AddComponent<Text>();
            return ui;
        }

        static readonly List<GameObject> s_Roots = new List<GameObject>();

        /// <summary>A new inactive root object with the component; Activate wakes it.</summary>
        static T Root<T>(string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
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

        /// <summary>Activates the roots in the order they were made, as the scene loads.</summary>
        static void Activate()
        {
            foreach (var go in s_Roots)
                go.SetActive(true);
            s_Roots.Clear();
        }
    }
}

// The Loading and Lobby scenes: the managers and the start, and the lobby UI, built as their scene files would be.
using System.Reflection;
using cn.sharesdk.unity3d;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilders;

namespace Host
{
    public static class LobbyScenes
    {
        /// <summary>GameSettings with its ten tables from Resources/Tables, inactive until Activate.</summary>
        public static GameSettings BuildSettings()
        {
            var settings = Root<GameSettings>("GameSettings");
            foreach (FieldInfo f in typeof(GameSettings).GetFields())
                if (f.FieldType == typeof(DynamicTextAsset))
                    ((DynamicTextAsset)f.GetValue(settings)).m_Initial = Resources.Load<TextAsset>("Tables/" + f.Name.Substring(2));
            settings.m_SkinTexSize = settings.m_GlowTexSize = 1024;
            return settings;
        }

        /// <summary>Managers that outlive the scene, the start component, and a UI root for login errors.</summary>
        public static void BuildLoading()
        {
            BuildSettings();
            var http = Root<GameHttpManager>("GameHttpManager");
            http.m_ReloginScene = "Loading";
            http.m_Waiting = Child(http.gameObject, "Wait", false).AddComponent<UIWait>();
            Root<GameUploadManager>("GameUploadManager").m_Waiting = http.m_Waiting;
            Root<ErrorLogger>("ErrorLogger");
            Root<StatisticsReport>("StatisticsReport").DC_APPID = "snake-arena";
            GuideScene.AddUILobby(Root("UI", true));
            Root<GameStarter>("GameStarter").m_ServerURL = Program.ServerUrl;
            Activate();
        }

        /// <summary>The lobby UI: the main page (name and gold), the notice popup, the checkers and the share manager.</summary>
        public static void BuildLobby()
        {
            var ui = GuideScene.AddUILobby(Root("Lobby", true));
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
    }
}

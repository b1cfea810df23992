// Stand-in for ShareSDK for Unity (cn.sharesdk.unity3d): keeps the dev info and the content shown, and answers ShowPlatformList on the next frame through shareHandler with a result that tests set.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum ContentType { Webpage = 3 }
    public enum PlatformType { WeChatMoments }
    public enum ResponseState { Success, Fail, Cancel }

    [Serializable]
    public class DevInfo
    {
        public bool Enable = true;
        public string AppId;
        public string AppSecret;
    }

    [Serializable] public class WeChat : DevInfo { }
    [Serializable] public class WeChatMoments : DevInfo { }

    [Serializable]
    public class DevInfoSet
    {
        public WeChat wechat = new WeChat();
        public WeChatMoments wechatMoments = new WeChatMoments();
    }

    public class ShareContent
    {
        /// <summary>What the setters stored: "text", "imageUrl", "imagePath", "title", "titleUrl", "site", "siteUrl", "url", "shareType", and a platform's own content under its PlatformType.</summary>
        public readonly Hashtable Values = new Hashtable();

        public void SetText(string text) { Values["text"] = text; }
        public void SetImageUrl(string imageUrl) { Values["imageUrl"] = imageUrl; }
        public void SetImagePath(string imagePath) { Values["imagePath"] = imagePath; }
        public void SetTitle(string title) { Values["title"] = title; }
        public void SetTitleUrl(string titleUrl) { Values["titleUrl"] = titleUrl; }
        public void SetSite(string site) { Values["site"] = site; }
        public void SetSiteUrl(string siteUrl) { Values["siteUrl"] = siteUrl; }
        public void SetUrl(string url) { Values["url"] = url; }
        public void SetShareType(int shareType) { Values["shareType"] = shareType; }
        public void SetShareContentCustomize(PlatformType platform, ShareContent content) { Values[platform] = content; }
    }

    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable result);

        /// <summary>Test setting: how the share to WeChatMoments ends (Fail also when it is disabled or has no AppId).</summary>
        public static ResponseState Result = ResponseState.Success;
        /// <summary>The content of the last list shown.</summary>
        public static ShareContent LastContent;

        public DevInfoSet devInfo = new DevInfoSet();
        public EventHandler shareHandler;
        int m_ReqID;
        readonly List<Action> m_Pending = new List<Action>();

        public void Initialize() { Debug.Log("ShareSDK: initialised (WeChat app id '" + devInfo.wechat.AppId + "')"); }

        public int ShowPlatformList(PlatformType[] platforms, ShareContent content, int x, int y)
        {
            int id = ++m_ReqID;
            DevInfo info = devInfo.wechatMoments;
            bool ready = info.Enable && !string.IsNullOrEmpty(info.AppId);
            var state = ready ? Result : ResponseState.Fail;
            var result = new Hashtable();
            if (state == ResponseState.Fail) { result["msg"] = ready ? "share failed" : "WeChatMoments is not set up"; result["stack"] = ""; }
            LastContent = content;
            Debug.Log("ShareSDK: share '" + content.Values["title"] + "' to WeChatMoments: " + state);
            m_Pending.Add(() => { if (shareHandler != null) shareHandler(id, state, PlatformType.WeChatMoments, result); });
            return id;
        }

        void Update()
        {
            var due = m_Pending.ToArray();
            m_Pending.Clear();
            foreach (var a in due) a();
        }
    }
}

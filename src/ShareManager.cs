/*
 * A single instance that persists across scenes sets up sharing in Awake and routes requests by
 * mShareMethod, which starts as ByShareSDK and is not reassigned in this file. Share stores the
 * success, fail and cancel callbacks and, for ShareSDK, builds a webpage share and shows the SDK's
 * platform chooser. The SDK's result handler turns the response state into "1", "-1" or "0", which
 * OnShareResultCallback parses to choose the callback. The callbacks are held in fields, so a new
 * Share call replaces those of a share still pending.
 */
using UnityEngine;
using System.Collections;
using cn.sharesdk.unity3d;

public class ShareManager : MonoBehaviour
{
  public enum ShareMethod
  {
    ByShareSDK,
    BySystem,
    ByCustom,
    ByNone,
  }

  public string m_DefaultTitle;
  public string m_DefaultMsgText;
  public string m_DefaultImageUrl;

  private Delegates.VoidCallback mOnSuccessCallback;
  private Delegates.VoidCallback mOnFailCallback;
  private Delegates.VoidCallback mOnCancelCallback;

  private ShareMethod mShareMethod = ShareMethod.ByShareSDK;
  private ShareSDK mShareSDKAgent;

  public static ShareManager Inst;

  private void Awake()
  {
    // A second instance destroys itself, and the first stays alive across scene loads.
    if (Inst != null)
    {
      Destroy(gameObject);
      return;
    }

    Inst = this;
    DontDestroyOnLoad(gameObject);

    Initialize();
  }

  private void Initialize()
  {
    switch (mShareMethod)
    {
      case ShareMethod.ByShareSDK:
        {
          mShareSDKAgent = gameObject.GetComponent<ShareSDK>();

          var devSetInfo = mShareSDKAgent.devInfo;

          // Without loaded settings the SDK is neither initialized nor given a result handler.
          if (LocalPlayerDatabase.Settings != null)
          {
            var shareInfo = LocalPlayerDatabase.Settings.shareInfo;

            // A missing app ID or key disables both the WeChat and the WeChat Moments targets.
            if (string.IsNullOrEmpty(shareInfo.wechatAppID) || string.IsNullOrEmpty(shareInfo.wechatAppKey))
            {
              devSetInfo.wechat.Enable = false;
              devSetInfo.wechatMoments.Enable = false;
            }
            else
            {
              devSetInfo.wechat.AppId = shareInfo.wechatAppID;
              devSetInfo.wechat.AppSecret = shareInfo.wechatAppKey;
              devSetInfo.wechatMoments.AppId = shareInfo.wechatAppID;
              devSetInfo.wechatMoments.AppSecret = shareInfo.wechatAppKey;
            }
            mShareSDKAgent.Initialize();
            mShareSDKAgent.shareHandler = OnShareResultHandler;
          }
          break;
        }
      case ShareMethod.ByCustom:
        {
          break;
        }
    }
  }

  public void ShareTest(string aTextToShare, Delegates.VoidCallback aOnSuccess, Delegates.VoidCallback aOnFail, Delegates.VoidCallback aOnCancel)
  {
    var title = m_DefaultTitle;
    var text = m_DefaultMsgText;
    var imageUrl = m_DefaultImageUrl;
    var imagePath = Application.persistentDataPath + "/Screenshot.png";
    // The text passed in is used as the link, not as message text.
    var titleUrl = aTextToShare;

    Share(title, text, imageUrl, imagePath, titleUrl, aOnSuccess, aOnFail, aOnCancel);
  }

  public void Share(string aTitle, string aMsgText, string aImageUrl, string aImagePath, string aLink, Delegates.VoidCallback aOnSuccess = null, Delegates.VoidCallback aOnFail = null, Delegates.VoidCallback aOnCancel = null)
  {
    mOnSuccessCallback = aOnSuccess;
    mOnFailCallback = aOnFail;
    mOnCancelCallback = aOnCancel;

    switch (mShareMethod)
    {
      case ShareMethod.ByShareSDK:
        ShareByShareSDK(aTitle, aMsgText, aImageUrl, aImagePath, aLink);
        break;
      case ShareMethod.BySystem:
        // System sharing passes the title twice plus the message; no image or link is sent.
        ShareAdapter.ShareBySystemAndroid(true, aTitle, aTitle, aMsgText);
        break;
      case ShareMethod.ByCustom:
        {
          break;
        }
      default:
        break;
    }
  }

  private void ShareByShareSDK(string aTitle, string aMsgText, string aImageUrl, string aImagePath, string aLink)
  {
    var content = new ShareContent();
    content.SetText(aMsgText);
    // An image URL takes precedence over a local path. An empty but non-null URL still wins, so
    // the screenshot path from ShareTest is used only when the default URL is null. If both are
    // null, no image is set.
    if (aImageUrl != null)
    {
      content.SetImageUrl(aImageUrl);
    }
    else if (aImagePath != null)
    {
      content.SetImagePath(aImagePath);
    }
    content.SetTitle(aTitle);
    content.SetTitleUrl(aLink);
    content.SetSite(aTitle);
    content.SetSiteUrl(aLink);
    content.SetUrl(aLink);
    content.SetShareType((int)cn.sharesdk.unity3d.ContentType.Webpage);

    // A second content object for WeChat Moments leaves out the site fields and is attached as
    // that platform's override.
    var contentWeChat = new ShareContent();
    contentWeChat.SetText(aMsgText);
    if (aImageUrl != null)
    {
      contentWeChat.SetImageUrl(aImageUrl);
    }
    else if (aImagePath != null)
    {
      contentWeChat.SetImagePath(aImagePath);
    }
    contentWeChat.SetTitle(aTitle);
    contentWeChat.SetTitleUrl(aLink);
    contentWeChat.SetUrl(aLink);
    contentWeChat.SetShareType((int)cn.sharesdk.unity3d.ContentType.Webpage);

    content.SetShareContentCustomize(PlatformType.WeChatMoments, contentWeChat);

    mShareSDKAgent.ShowPlatformList(null, content, 100, 100);
  }

  private void OnShareResultCallback(string aResult)
  {
    // The strings parsed here come from OnShareResultHandler.
    var retCode = int.Parse(aResult);

    if (retCode == 1)
    {
      if (mOnSuccessCallback != null)
      {
        mOnSuccessCallback();
      }
    }
    else if (retCode == -1)
    {
      if (mOnFailCallback != null)
      {
        mOnFailCallback();
      }
    }
    else if (retCode == 0)
    {
      if (mOnCancelCallback != null)
      {
        mOnCancelCallback();
      }
    }
  }

  private void OnShareResultHandler(int reqID, ResponseState state, PlatformType type, System.Collections.Hashtable result)
  {
    // Starts at "0", so any state other than Success or Fail leads to the cancel callback.
    string retStr = "0";
    if (state == ResponseState.Success)
    {
      retStr = "1";
    }
    else if (state == ResponseState.Fail)
    {
      UnityEngine.Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
      retStr = "-1";
    }
    else if (state == ResponseState.Cancel)
    {
      retStr = "0";
    }
    OnShareResultCallback(retStr);
  }
}

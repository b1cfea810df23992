/*
 * Keeps the client's cached copy of the logged-in player's server state in static fields, and
 * offers request methods that send messages through GameHttpManager; each response handler writes
 * the reply into those fields and then fires the matching change callback. Login flows chain steps
 * with GameHttpSequence: a platform request whose handler stores PlatformLoginInfo, then Login,
 * which logs into the game server and loads device info, player info, follow list and settings in
 * that order. Accounts used to log in are kept most-recent-first in HistoryAccounts and persisted
 * to PlayerPrefs as tab-separated lines, with at most one tourist entry. Most handlers and helpers
 * dereference PlayerInfo, PhotoList, Follows, SkinStoreInfo or Settings, so those must be loaded
 * before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


public static class LocalPlayerDatabase
{
	/// <summary>
	/// One remembered login: loginKey is the device ID for tourist accounts and the platform login
	/// key otherwise, as set by OnHttpLogin, OnHttpChangeAccountName and OnHttpChangePassword.
	/// </summary>
	public class HistoryAccount
	{
		public string accountName;
		public string loginKey;
		public GameMessages.PlatformID pfID;
	}

	/// <summary>
	/// Captures the login-related static fields when it is constructed. Build it before the request
	/// sequence starts, so the snapshot predates OnPlatformLogin and OnHttpLogin overwriting them.
	/// If the sequence fails, OnFailure puts the snapshot back.
	/// </summary>
	private class LoginFailureWrapper
	{
		public string accountName;
		public GameMessages.PlatformID LoginPlatformIDPre;
		public GameMessages.PlatformResponseLogin PlatformLoginInfoPre;
		public GameMessages.HttpResponseLogin LoginInfoPre;
		public GameMessages.HttpResponsePlayerInfo PlayerInfoPre;
		public Delegates.VoidCallback onFailure;

		public LoginFailureWrapper(string accountName = null, Delegates.VoidCallback onFailure = null)
		{
			// 记录下当前的玩家数据库
			this.accountName = accountName;
			this.LoginPlatformIDPre = LocalPlayerDatabase.LoginPlatformID;
			this.PlatformLoginInfoPre = LocalPlayerDatabase.PlatformLoginInfo;
			this.LoginInfoPre = LocalPlayerDatabase.LoginInfo;
			this.PlayerInfoPre = LocalPlayerDatabase.PlayerInfo;
			this.onFailure = onFailure;
		}

		public void OnFailure()
		{
			// 恢复玩家数据库
			LocalPlayerDatabase.DeleteHistoryAccount(accountName);
			LocalPlayerDatabase.LoginPlatformID = LoginPlatformIDPre;
			LocalPlayerDatabase.PlatformLoginInfo = PlatformLoginInfoPre;
			LocalPlayerDatabase.LoginInfo = LoginInfoPre;
			LocalPlayerDatabase.PlayerInfo = PlayerInfoPre;
			// Both callbacks fire after all four fields are restored, so listeners never see a
			// half-restored mix of old and new login data.
			LocalPlayerDatabase.Invoke (LocalPlayerDatabase.OnLoginInfoChanged);
			LocalPlayerDatabase.Invoke (LocalPlayerDatabase.OnPlayerInfoChanged);

			if (onFailure != null) {
				onFailure ();
			}
		}

		// 调用无参数的登录失败回调。C#之语法糖……
		public static implicit operator Delegates.VoidCallback (LoginFailureWrapper wrapper)
		{   
			// This conversion lets a wrapper be passed wherever a VoidCallback is expected, as in
			// sequence.Run(onSuccess, wrapper). Each conversion creates a delegate bound to this
			// wrapper's OnFailure.
			return new Delegates.VoidCallback (wrapper.OnFailure);   
		}
	}



    /// <summary>
    /// 公告变化
    /// </summary>
    public static Delegates.VoidCallback OnNoticeChanged;

    /// <summary>
    /// 第一名的信息变化
    /// </summary>
    public static Delegates.VoidCallback OnTopOneChanged;

    /// <summary>
    /// 玩家登陆过的帐号变化
    /// </summary>
    public static Delegates.VoidCallback OnHistoryAccountsChanged;

    /// <summary>
    /// 玩家登陆信息的变化，比如登陆的时候，或者玩家修改了帐号名字和密码
    /// </summary>
    public static Delegates.VoidCallback OnLoginInfoChanged;

    /// <summary>
    /// 玩家信息变化，比如金币、钻石的变化，换肤的变化
    /// </summary>
    public static Delegates.VoidCallback OnPlayerInfoChanged;

    /// <summary>
    /// 皮肤商城的信息变化
    /// </summary>
    public static Delegates.VoidCallback OnStoreInfoChanged;

    /// <summary>
    /// 玩家照片变化
    /// </summary>
    public static Delegates.VoidCallback OnPhotoListChanged;

    /// <summary>
    /// 关注列表变化
    /// </summary>
    public static Delegates.VoidCallback OnFollowListChanged;

    /// <summary>
    /// 分享有礼信息变化
    /// </summary>
    public static Delegates.VoidCallback OnShareInfoChanged;
    
    /// <summary>
    /// 玩家照片列表
    /// </summary>
	public static GameMessages.HttpResponsePhotoList PhotoList = null;

    /// <summary>
    /// 玩家分享有礼信息
    /// </summary>
    public static GameMessages.HttpResponseShareInfo ShareInfo = null;

    /// <summary>
    /// 玩家信息
    /// </summary>
    public static GameMessages.HttpResponsePlayerInfo PlayerInfo = null;

    /// <summary>
    /// 第一名信息
    /// </summary>
    public static GameMessages.HttpResponseRanks TopOne = null;

    /// <summary>
    /// 商店信息
    /// </summary>
    public static GameMessages.HttpResponseSkinStore SkinStoreInfo = null;

    /// <summary>
    /// 公告
    /// </summary>
    public static GameMessages.HttpResponseNotice NoticeInfo = null;

    /// <summary>
    /// 登陆信息
    /// </summary>
    public static GameMessages.HttpResponseLogin LoginInfo = null;

    /// <summary>
    /// 历史登陆帐号
    /// </summary>
    public static List<HistoryAccount> HistoryAccounts;

    /// <summary>
    /// 平台登陆信息
    /// </summary>
    public static GameMessages.PlatformResponseLogin PlatformLoginInfo;

    /// <summary>
    /// 玩家所使用登陆的平台
    /// </summary>
    public static GameMessages.PlatformID LoginPlatformID = GameMessages.PlatformID.Official;

    /// <summary>
    /// 关注列表
    /// </summary>
    public static GameMessages.HttpResponseFollowList Follows = null;

    /// <summary>
    /// 服务器动态配置
    /// </summary>
    public static GameMessages.HttpResponseSettings Settings = null;

    /// <summary>
    /// Holds the reply to the first UploadPhoto step. The later steps read the upload URLs, sign
    /// and id from here, so it must be set before they run.
    /// </summary>
    public static GameMessages.HttpResponseStartUploadPhoto UploadPhotoInfo = null;

    /// <summary>
    /// Set only by OnHttpGradeSummary. No change callback fires when it is replaced.
    /// </summary>
    public static GameMessages.HttpResponseGradeSummaryRank GradeSummaryInfo = null;

    /// <summary>
    /// 已经完成的新手教程
    /// </summary>
    private static Dictionary<int, bool> GuideCompleteFlags
    {
        // Every read first ensures the dictionary exists, building it on the first read with each
        // GuideTable id mapped to false.
        get
        {
            InitializeGuideValues();
            return mIsGuideComplete;
        }
    }

    /// <summary>
    /// 静态构造函数，用来初始化帐号列表
    /// </summary>
    static LocalPlayerDatabase()
    {
        // The static constructor runs before the first use of any member of the class, so
        // HistoryAccounts is already loaded from PlayerPrefs by the time any login code touches
        // it.
        HistoryAccounts = GetHistoryAccounts();
    }

    /// <summary>
    /// 自动登陆，用于登陆的第一级流程，SDK会尝试此方法看看能不能自动登陆
    /// </summary>
	public static GameMessages.HttpAsyncCallback PlatformAutoLogin(string accountName, string pwd, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
		// The snapshot is taken here, before either step has changed LoginInfo or
		// PlatformLoginInfo. On failure the account name is also dropped from the history list.
		var wrapper = new LoginFailureWrapper (accountName, onFailure);

		var platformLogin = new GameMessages.PlatformRequestAutoLogin();
		platformLogin.accountName = accountName;
        platformLogin.loginKey = pwd;
		var sequence = new GameHttpSequence();
		sequence.Add(() =>
			{
				// OnPlatformLogin stores the reply in PlatformLoginInfo. The next step reads that
				// field only when its lambda runs, which is after this reply has arrived.
				return GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(platformLogin, OnPlatformLogin);
			});
		sequence.Add(() =>
			{
				// The game-server login always uses PlatformID.Official here, whatever platform
				// account produced the openID.
				return Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official);
			});
        // The wrapper is converted implicitly into the failure callback. A failure in either step
        // restores the snapshot and then calls the caller's onFailure.
        return sequence.Run(onSuccess, wrapper);
    }

	/// <summary>
	/// The password is SHA1-encoded through MathUtility before sending. pfID names the platform
	/// being bound, while the game login that follows still uses Official.
	/// </summary>
	public static GameMessages.HttpAsyncCallback PlatformBind(string openID, string phone, string phoneAuthCode, string password, GameMessages.PlatformID pfID, Delegates.VoidCallback onSuccess = null)
	{
		// No account name is known here, so a failure restores the snapshot but removes no history
		// entry.
		var wrapper = new LoginFailureWrapper ();

		var req = new GameMessages.PlatformRequestBind();
		req.openID = openID;
		req.phone = phone;
		req.phoneAuthCode = phoneAuthCode;
		req.password = MathUtility.SHA1Encode(password);
		req.pfID = (int)pfID;
		var sequence = new GameHttpSequence();
		sequence.Add(() =>
			{
				return GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(req, OnPlatformLogin);
			});
		sequence.Add(() => 
			{
				return Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official);
			});
		return sequence.Run(onSuccess, wrapper);
	}

	/// <summary>
	/// 密码登陆
	/// </summary>
	/// <returns>The password login.</returns>
	public static GameMessages.HttpAsyncCallback PlatformPasswordLogin(string accountName, string password, Delegates.VoidCallback onSuccess = null)
	{
		// The wrapper carries only the account name and no onFailure, so a failure restores state
		// and forgets this account without notifying the caller.
		var wrapper = new LoginFailureWrapper (accountName);

        var login = new GameMessages.PlatformRequestPasswordLogin();
        login.accountName = accountName;
		login.password = password;  // 直接使用明文的玩家密码
		var sequence = new GameHttpSequence();
        sequence.Add(() =>
            {
                return GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(login, OnPlatformLogin);
            });
        sequence.Add(() =>
            {
                return Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official);
            });
        return sequence.Run(onSuccess, wrapper);
	}

	/// <summary>
	/// 手机号登陆
	/// </summary>
	/// <returns>The phone login.</returns>
    public static GameMessages.HttpAsyncCallback PlatformPhoneLogin(string phone, string phoneAuthCode, string newPassword, Delegates.VoidCallback onSuccess = null)
    {
		// A phone login has no account name up front, so a failure leaves the history list as it
		// was.
		var wrapper = new LoginFailureWrapper ();

		var login = new GameMessages.PlatformRequestPhoneLogin();
        login.newPassword = newPassword;
        login.phone = phone;
		login.phoneAuthCode = phoneAuthCode;
		var sequence = new GameHttpSequence();
        sequence.Add(() =>
            {
                return GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(login, OnPlatformLogin);
            });
        sequence.Add(() =>
            {
                return Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official);
            });
        return sequence.Run(onSuccess, wrapper);
	}

    /// <summary>
    /// 获得手机验证码
    /// </summary>
    public static GameMessages.HttpAsyncCallback PlatformPhoneAuthCode(string phone, GameMessages.PhoneAuthCodeReason reason, Delegates.VoidCallback onSuccess = null)
    {
        var request = new GameMessages.PlatformRequestPhoneAuthCode();
        request.phone = phone;
        request.reason = (int)reason;
        // The handler is null: the reply only signals success or failure, and nothing is cached.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase> (request, null, onSuccess);
    }

	public static GameMessages.HttpAsyncCallback TouristLogin(
		Delegates.VoidCallback onSuccess = null, 
		Delegates.VoidCallback onFailure = null)
	{
		// The device ID is the openID and the key is empty. No LoginFailureWrapper is used, so a
		// failure does not restore the previous login state and onFailure is passed straight
		// through.
		return Login(VirtualUniqueDeviceID.current, string.Empty, GameMessages.PlatformID.Tourist, onSuccess, onFailure);
	}

    /// <summary>
    /// 刷新玩家信息
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshPlayerInfo(Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
        // OnHttpPlayerInfo replaces PlayerInfo wholesale, which discards any local adjustments
        // such as ChangeLocalCurrency offsets, relation counts or an area set by
        // OnAcquireLocalAreaComplete.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponsePlayerInfo>(new GameMessages.HttpRequestPlayerInfo(), OnHttpPlayerInfo, onSuccess, onFailure);
    }

    /// <summary>
    /// 刷新排行榜第一名信息
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshTopOne(Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
		// Requests the Level ranking with both startID and endID set to 0. The reply is stored
		// whole in TopOne.
		var request = new GameMessages.HttpRequestRanks ();
		request.rankType = (int)GameMessages.RankType.Level;
		request.startID = 0;
		request.endID = 0;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseRanks>(request, OnHttpTopOneInfo, onSuccess, onFailure);
    }

    /// <summary>
    /// 刷新皮肤商店
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshStore(Delegates.VoidCallback onSuccess = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseSkinStore>(new GameMessages.HttpRequestSkinStore(), OnHttpSkinStore, onSuccess);
    }

    /// <summary>
    /// 刷新公告
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshNotice(Delegates.VoidCallback onSuccess = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseNotice>(new GameMessages.HttpRequestNotice(), OnHttpNotice, onSuccess);
    }

	public static GameMessages.HttpAsyncCallback RefreshGradeSummary(Delegates.VoidCallback onSuccess = null)
	{
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseGradeSummaryRank>(new GameMessages.HttpRequestGradeSummaryRank(), OnHttpGradeSummary, onSuccess);
	}

    /// <summary>
    /// 刷新已完成的新手教程
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshGuide(Delegates.VoidCallback onSuccess = null)
    {
		var request = new GameMessages.HttpRequestGetStorage ();
		// The ids and the storage field names are both taken from GuideTable in the same order.
		// This means index i of guideIds, request.fields and the reply's values all refer to the
		// same guide.
		var guideIds = LocalResources.GuideTable.Select(g => g.Id).ToArray();
		request.fields = LocalResources.GuideTable.Select (i => i.FlagName).ToArray ();
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseGetStorage>(request, (rsp) => {
				OnHttpGuide(rsp, guideIds);
			}, onSuccess);
    }

    /// <summary>
    /// 刷新玩家照片
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshPhotoList(Delegates.VoidCallback onSuccess = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponsePhotoList>(new GameMessages.HttpRequestPhotoList(), OnHttpPhotoList, onSuccess);
    }

    /// <summary>
    /// 购买皮肤
    /// </summary>
	public static GameMessages.HttpAsyncCallback BuySkin(int skinID, Delegates.VoidCallback onSuccess = null)
    {
		var request = new GameMessages.HttpRequestBuySkin ();
		request.skinID = skinID;
        // On success, OnHttpBuySkin adds the skin locally and deducts the store price. That lookup
        // needs SkinStoreInfo to be loaded and to contain skinID.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBuySkin>(request, OnHttpBuySkin, onSuccess);
    }

    /// <summary>
    /// 更换皮肤
    /// </summary>
	public static GameMessages.HttpAsyncCallback ChangeSkin(int skinID, Delegates.VoidCallback onSuccess = null)
    {
		var request = new GameMessages.HttpRequestChangeSkin ();
		request.skinID = skinID;
		// Only the local currentSkin changes on success, and only if skinID is among the owned
		// skins.
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseChangeSkin>(request, OnHttpChangeSkin, onSuccess);
    }

    /// <summary>
    /// 发送意见反馈
    /// </summary>
	public static GameMessages.HttpAsyncCallback SubmitAdvice(string advice, Delegates.VoidCallback onSuccess = null)
    {
		var request = new GameMessages.HttpRequestSubmitAdvice ();
		request.advice = advice;
		// Reads LoginInfo, so it can only be called after a successful login.
		request.accountName = LoginInfo.accountName;
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, null, onSuccess);
    }

    /// <summary>
    /// 修改玩家的性别和年龄
    /// </summary>
    public static GameMessages.HttpAsyncCallback ChangeSexAndAge(int sex, int age, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
		var request = new GameMessages.HttpRequestResetSexAge ();
		request.age = age;
		request.sex = sex;
        // The handler copies the sex and age from the reply, not from the arguments sent.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseResetSexAge>(request, OnHttpChangeSexAndAge, onSuccess, onFailure);
    }

	public static GameMessages.HttpAsyncCallback ChangeAccountName(string newAccountName, string phone, string phoneAuthCode, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
	{
		var request = new GameMessages.HttpRequestResetAccountName ();
		request.newAccountName = newAccountName;
		request.phone = phone;
		request.phoneAuthCode = phoneAuthCode;
		// On success, OnHttpChangeAccountName renames the account in LoginInfo, PlayerInfo,
		// PlatformLoginInfo and the history list.
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseResetAccountName>(request, OnHttpChangeAccountName, onSuccess, onFailure);
	}

	public static GameMessages.HttpAsyncCallback ChangePassword(string newPassword, string phone, string phoneAuthCode, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
	{
		var request = new GameMessages.PlatformRequestResetPassword ();
		request.newPassword = newPassword;
		request.phone = phone;
		request.phoneAuthCode = phoneAuthCode;
		// On success, the history entry for the reply's account name is replaced with the reply's
		// new loginKey.
		return GameHttpManager.Inst.Send<GameMessages.PlatformResponseResetPassword>(request, OnHttpChangePassword, onSuccess, onFailure);
	}

    /// <summary>
    /// 更换玩家头像
    /// </summary>
    public static GameMessages.HttpAsyncCallback ChangeIcon(int id, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
	{
		// 会非常危险，如果lambda表达式不当心捕获到了id，必须先创建一个局部的常量来明确的传入。c#的蛋疼之处。
		int capture = id;
		var request = new GameMessages.HttpRequestChangePlayerIcon ();
		request.id = capture;
		// The handler looks up the icon URL for the captured id in PhotoList. If that id is not
		// listed, the player's iconURL becomes null.
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, (GameMessages.HttpResponseBase rsp) => {
				OnHttpChangeIcon (capture);
			}, onSuccess, onFailure);
    }

    /// <summary>
    /// 上传玩家照片
    /// </summary>
    public static GameMessages.HttpAsyncCallback UploadPhoto(Texture2D icon, Texture2D full, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
        // Four steps run in order: start the upload to obtain URLs, sign and id; upload the icon;
        // upload the full image; then end the upload with that id. Each texture is JPG-encoded at
        // GameSettings' m_PhotoQuality only when its step runs, not at call time.
        var sequence = new GameHttpSequence();
        sequence.Add(() =>
            {
                return GameHttpManager.Inst.Send<GameMessages.HttpResponseStartUploadPhoto>(new GameMessages.HttpRequestStartUploadPhoto(), (GameMessages.HttpResponseStartUploadPhoto rsp) => {
                    UploadPhotoInfo = rsp;
                });
            });
        sequence.Add(() =>
            {
                return GameUploadManager.Inst.Upload(UploadPhotoInfo.uploadIconURL, UploadPhotoInfo.sign, icon.EncodeToJPG(GameSettings.Inst.m_PhotoQuality));
            });
        sequence.Add(() =>
            {
                return GameUploadManager.Inst.Upload(UploadPhotoInfo.uploadFullURL, UploadPhotoInfo.sign, full.EncodeToJPG(GameSettings.Inst.m_PhotoQuality));
            });
        sequence.Add(() =>
            {
                return GameHttpManager.Inst.Send<GameMessages.HttpResponseEndUploadPhoto>(new GameMessages.HttpRequestEndUploadPhoto() { id = UploadPhotoInfo.id }, OnHttpEndUploadPhoto);
            });
        // No state snapshot is kept, so a failure at any step leaves UploadPhotoInfo holding
        // whatever the first step stored.
        return sequence.Run(onSuccess, onFailure);
    }

    /// <summary>
    /// 删除玩家照片
    /// </summary>
	public static GameMessages.HttpAsyncCallback DeletePhoto(int id, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
	{
		// 会非常危险，如果lambda表达式不当心捕获到了id，必须先创建一个局部的常量来明确的传入。c#的蛋疼之处。
		int capture = id;
		var request = new GameMessages.HttpRequestDeletePhoto ();
		request.id = id;
        // The handler removes the photo with the captured id from all four parallel PhotoList
        // arrays.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, (GameMessages.HttpResponseBase rsp) => {
				OnHttpDeletePhoto(capture);
			}, onSuccess, onFailure);
    }

    /// <summary>
    /// 关注一个好友
    /// </summary>
	public static GameMessages.HttpAsyncCallback Follow(uint friendID, Delegates.VoidCallback onSuccess = null)
    {
		// 会非常危险，如果lambda表达式不当心捕获到了id，必须先创建一个局部的常量来明确的传入。c#的蛋疼之处。
		uint capture = friendID;
		var request = new GameMessages.HttpRequestFollow ();
		request.followRoleID = friendID;
		// The reply's friend flag decides whether the id is also added to Follows.friendIDs.
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseFollow>(request, (GameMessages.HttpResponseFollow rsp) => {
				OnHttpFollow(rsp.friend, capture);
			}, onSuccess);
    }

    /// <summary>
    /// 取消关注一个朋友
    /// </summary>
	public static GameMessages.HttpAsyncCallback CancelFollow(uint friendID, Delegates.VoidCallback onSuccess = null)
    {
		// 会非常危险，如果lambda表达式不当心捕获到了id，必须先创建一个局部的常量来明确的传入。c#的蛋疼之处。
		uint capture = friendID;
		var request = new GameMessages.HttpRequestCancelFollow ();
		request.followRoleID = friendID;
		// The handler removes the id from both followIDs and friendIDs, but only when it was in
		// followIDs.
		return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, (GameMessages.HttpResponseBase rsp) => {
				OnHttpCancelFollow(capture);
			}, onSuccess);
    }

    /// <summary>
    /// 送好友鲜花
    /// </summary>
    public static GameMessages.HttpAsyncCallback SendFlower(uint id, Delegates.VoidCallback onSuccess = null)
    {
        // 会非常危险，如果lambda表达式不当心捕获到了id，必须先创建一个局部的常量来明确的传入。c#的蛋疼之处。
        uint capture = id;
        var request = new GameMessages.HttpRequestSendFlower();
        request.receiverRoleID = id;
        // After success, local gold drops by Settings.flowerCostCoin; for example, 500 gold with a
        // cost of 10 leaves 490. Settings is loaded as the last step of Login.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, rsp => {
            ChangeLocalCurrency(-Settings.flowerCostCoin, 0, 0);
            Debug.Log("SendFlower:" + capture);
        }, onSuccess);
    }

    /// <summary>
    /// 发送语音
    /// </summary>
    public static GameMessages.HttpAsyncCallback SendVoiceChat(Delegates.VoidCallback onSuccess = null)
    {
        // This works like SendFlower: gold drops locally by Settings.voiceChatCostCoin once the
        // server accepts the request.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(new GameMessages.HttpRequestVoiceChat(), rsp => {
            ChangeLocalCurrency(-Settings.voiceChatCostCoin, 0, 0);
        }, onSuccess);
    }

    /// <summary>
    /// 新手教程输入完成
    /// </summary>
    public static GameMessages.HttpAsyncCallback SetGuide(int guideID, Delegates.VoidCallback onSuccess = null)
    {
        int capture = guideID;
        var request = new GameMessages.HttpRequestSetStorage();
		// The flag is written with the value "1". OnHttpGuide treats any non-empty stored value as
		// completed. Get(guideID) must find the guide in the table.
		request.field = LocalResources.GuideTable.Get (guideID).FlagName;
        request.value = "1";
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, rsp =>
			{
				// The local flag is set only after the server has stored the value, so a failed
				// request leaves the guide incomplete locally.
				GuideCompleteFlags[capture] = true;
			}, onSuccess);
    }

    /// <summary>
    /// Exchanges a guide's exchange code; the rewards are kept for the guide-over page (the lobby re-reads the money).
    /// </summary>
    public static GameMessages.HttpAsyncCallback ExchangeGuideRewards(int guideID, Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
        var request = new GameMessages.HttpRequestExchangeRewards();
        request.exchangeCode = LocalResources.GuideTable.Get(guideID).ExchangeCode;
        // Only GameRuntimeMP.GuideRewards is set. Local PlayerInfo currency is not changed here.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseExchangeRewards>(request, rsp => GameRuntimeMP.GuideRewards = rsp, onSuccess, onFailure);
    }

    /// <summary>
    /// 刷新分享翻牌信息
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshShareInfo(Delegates.VoidCallback onSuccess = null)
    {
        // OnHttpShareInfo also overwrites PlayerInfo.diamonds with the reply's newDiamonds.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseShareInfo>(new GameMessages.HttpRequestShareInfo(), OnHttpShareInfo, onSuccess);
    }

    /// <summary>
    /// 刷新好友列表
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshFollowList(Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
		var request = new GameMessages.HttpRequestFollowList ();
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseFollowList>(request, OnHttpFollowList, onSuccess, onFailure);
    }

    /// <summary>
    /// 刷新关注粉丝数量
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshRelationCount()
    {
        // This takes no callbacks, and PlayerInfo must already be loaded because the four counts
        // are written into it directly.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseRelationCount>(new GameMessages.HttpRequestRelationCount(), (GameMessages.HttpResponseRelationCount rel) => {
            // 由于从一个接口查询到了所有的关注与被关注数量，而功能页面是多个，所以弄成一个静态缓存。
            PlayerInfo.followNum = rel.followNum;
            PlayerInfo.fansNum = rel.fansNum;
            PlayerInfo.flowerSenderNum = rel.flowerSenderNum;
            PlayerInfo.flowerTotalNum = rel.flowerTotalNum;
            Invoke(OnPlayerInfoChanged);
        });
    }

    /// <summary>
    /// 刷新服务器动态配置
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshSettings(Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
        // Settings is replaced only on success. On failure the previous Settings, possibly null,
        // is kept.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseSettings>(new GameMessages.HttpRequestSettings(), rsp => {
            Settings = rsp;
            Debug.Log("RefreshSettings");
        }, onSuccess, onFailure);
    }

    /// <summary>
    /// 客户端与设备信息
    /// </summary>
	private static GameMessages.HttpAsyncCallback UploadClientAndDeviceInfo(Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
		var request = new GameMessages.HttpRequestUploadClientAndDeviceInfo ();
		request.bundleIdentifier = Application.bundleIdentifier;
		// This builds model_os_memoryM_processor; for example, 2048 MB of system memory gives a
		// segment reading _2048M_.
		request.deviceInfo = SystemInfo.deviceModel + "_" + SystemInfo.operatingSystem + "_" + SystemInfo.systemMemorySize + "M_" + SystemInfo.processorType;
        // The handler is null: only success or failure matters.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, null, onSuccess, onFailure);
    }

    public static void ReportEvent(GameMessages.Event eventID, string param1 = "", string param2 = "")
    {
        GameMessages.HttpRequestReportEvent request = new GameMessages.HttpRequestReportEvent();
        request.eventID = (int)eventID;
        request.param1 = param1;
        request.param2 = param2;
        // Sent with SendNoResponse and no callbacks, so this returns nothing that could be chained
        // in a sequence.
        GameHttpManager.Inst.SendNoResponse<GameMessages.HttpResponseBase>(request);
        UnityEngine.Debug.Log("ReportEvent eventID = " + eventID + " , param1 = " + param1 + " , param2 = " + param2);
    }
    
    /// <summary>
    /// 本地拥有的皮肤列表需要改变。当购买了皮肤或者皮肤过期了这两种情况的时候，在玩家的信息里会出现皮肤数据为0的情况，需要删除本地的这个皮肤数据。
    /// </summary>
    public static void ValidateLocalOwnedSkin()
    {
        bool changed = false;
        // The index advances only when an element is kept, because RemoveAt shifts the next skin
        // into slot i. For example, with [A expired 0, B expired 5], i=0 removes A, B moves to
        // slot 0 and is checked next, then i becomes 1 and the loop ends.
        for (int i = 0; i < PlayerInfo.skinsOwned.Length; )
        {
            GameMessages.SkinInfo sk = PlayerInfo.skinsOwned[i];
            if (sk.expiredTimeStamp == 0)
            {
                changed = true;
                ArrayUtility.RemoveAt(ref PlayerInfo.skinsOwned, i);
            }
            else
            {
                ++i;
            }
        }
        if (changed)
        {
            // OnPlayerInfoChanged fires only if at least one skin was removed.
            Invoke(OnPlayerInfoChanged);
        }
    }

    /// <summary>
    /// 是否已拥有这个皮肤
    /// </summary>
    public static bool IsSkinOwned(int skinID)
    {
        // This is a linear scan of the owned skins and needs PlayerInfo to be loaded.
        foreach (var skin in PlayerInfo.skinsOwned)
        {
            if (skin.skinID == skinID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns null when the store does not list skinID. OnHttpBuySkin reads costs from the result
    /// without checking for null.
    /// </summary>
    public static GameMessages.SkinStoreItemInfo FindSkinStoreItemInfo(int skinID)
    {
        for (int i = 0; i < SkinStoreInfo.skins.Length; ++i)
        {
            if (SkinStoreInfo.skins[i].skinID == skinID)
            {
                return SkinStoreInfo.skins[i];
            }
        }
        return null;
    }

    /// <summary>
    /// 删除一个曾经记录过的帐号
    /// </summary>
    public static void DeleteHistoryAccount(string accountName)
    {
        // Removes only the first entry with this name. The list is saved, and
        // OnHistoryAccountsChanged fires, even when nothing was removed.
        for (int i = 0; i < HistoryAccounts.Count; ++i)
        {
            if (HistoryAccounts[i].accountName == accountName)
            {
                HistoryAccounts.RemoveAt(i);
                break;
            }
        }
        SaveHistoryAccounts();
    }

    /// <summary>
    /// Writes one line per account, with the platform written by its enum name so
    /// GetHistoryAccounts can read it back with Enum.Parse. Because UpdateHistoryAccounts inserts
    /// at the front, the tourist kept here is the most recently used one.
    /// </summary>
    public static void SaveHistoryAccounts()
    {
        bool recordedTourist = false;
        StringBuilder sb = new StringBuilder(256);
        foreach (var info in HistoryAccounts)
        {
            if (info.pfID == GameMessages.PlatformID.Tourist)
            {
                if (recordedTourist)
                {
					// 最多只能存一个游客帐号
                    continue;
                }
                else
                {
                    recordedTourist = true;
                }
            }
            // For example, name abc, key k1 and Official give abc, tab, k1, tab, Official,
            // newline. The format relies on names and keys containing no tab or newline.
            sb.AppendFormat("{0}\t{1}\t{2}\n", info.accountName, info.loginKey, info.pfID.ToString());
        }
        PlayerPrefs.SetString("HistoryAccounts", sb.ToString());
        // PlayerPrefs.Save writes the prefs to disk now instead of waiting for the application to
        // quit.
        PlayerPrefs.Save();
        Invoke(OnHistoryAccountsChanged);
    }

    /// <summary>
    /// 查询一个帐号
    /// </summary>
    public static HistoryAccount FindHistoryAccount(string accountName)
    {
        // Returns the first entry with this name, or null if there is none.
        for (int i = 0; i < HistoryAccounts.Count; ++i)
        {
            if (HistoryAccounts[i].accountName == accountName)
            {
                return HistoryAccounts[i];
            }
        }
        return null;
    }

    /// <summary>
    /// 一个好友是否已经在关注名单中
    /// </summary>
    public static bool IsInFollowList(uint friendID)
    {
        // Before the follow list has loaded, every id counts as not followed.
        if (Follows == null)
        {
            return false;
        }
        for (int i = 0; i < Follows.followIDs.Length; ++i)
        {
            if (Follows.followIDs[i] == friendID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 一个新手教程是否已经完成
    /// </summary>
    public static bool IsGuideComplete(int guideID)
    {
        // The dictionary's indexer throws KeyNotFoundException for an id that was not in
        // GuideTable when the dictionary was built.
        return LocalPlayerDatabase.GuideCompleteFlags[guideID];
    }

    /// <summary>
    /// 注册第三方平台登陆成功后返回的信息
    /// </summary>
    private static void OnPlatformLogin(GameMessages.PlatformResponseLogin rsp)
    {
        // LoginPlatformID is set here and again by Login, which the platform flows call next with
        // Official.
        LoginPlatformID = GameMessages.PlatformID.Official;
        PlatformLoginInfo = rsp;
        Debug.Log("OnPlatformLogin:openID=" + PlatformLoginInfo.openID);
    }

    /// <summary>
    /// 登陆游戏服务器成功后返回的信息
    /// </summary>
    private static void OnHttpLogin(GameMessages.HttpResponseLogin rsp)
    {
        LoginInfo = rsp;
		// 校准服务器与客户端的时间差
		UtcTimeStamp.ServerTimeStamp = rsp.serverTimeStamp;
        // A tourist has no PlatformLoginInfo, so its device ID is stored as the key. For other
        // accounts the key comes from the platform step that ran just before. Login sets
        // LoginPlatformID before sending, so the value checked here is the current one.
        string loginKey = LoginPlatformID == GameMessages.PlatformID.Tourist ? VirtualUniqueDeviceID.current : PlatformLoginInfo.loginKey;
        // Moves this account to the front of the history list and saves it.
        UpdateHistoryAccounts(rsp.accountName, loginKey, LoginPlatformID);
        Invoke(OnLoginInfoChanged);
        Debug.Log("OnHttpLogin:roleID=" + LoginInfo.roleID);
    }

    private static void OnHttpPlayerInfo(GameMessages.HttpResponsePlayerInfo rsp)
    {
        PlayerInfo = rsp;
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpPlayerInfo:accountName=" + rsp.publicInfo.accountName);
    }

    private static void OnHttpTopOneInfo(GameMessages.HttpResponseRanks rsp)
    {
        TopOne = rsp;
        Invoke(OnTopOneChanged);
        // names must be non-null, or this log line throws.
        Debug.Log("OnHttpTopOneInfo:" + rsp.names.Length);
    }

    private static void OnHttpSkinStore(GameMessages.HttpResponseSkinStore rsp)
    {
        SkinStoreInfo = rsp;
        Invoke(OnStoreInfoChanged);
        Debug.Log("OnHttpSkinStore:" + rsp.skins.Length);
    }

    private static void OnHttpPhotoList(GameMessages.HttpResponsePhotoList rsp)
    {
        // PhotoList is assigned before the icon fallback below, because OnHttpChangeIcon looks the
        // chosen id up in PhotoList.
        PhotoList = rsp;
        // 当玩家没有头像时，尝试加载使用第一张已经通过审核的
        if (string.IsNullOrEmpty(PlayerInfo.publicInfo.iconURL))
        {
            // -1 marks that no approved photo was found. If none is found, no icon request is
            // sent.
            int firstApprovedPhotoID = -1;
            for (int i = 0; i < rsp.iconURL.Length; ++i)
            {
                if (rsp.reviewState[i] == (int)GameMessages.PhotoReviewState.REVIEW_STATE_SUCCESSFUL)
                {
                    // The iconURL, reviewState and id arrays are parallel, so index i gives the id
                    // of the first approved photo.
                    firstApprovedPhotoID = rsp.id[i];
                    break;
                }
            }
            if (firstApprovedPhotoID != -1)
            {
                ChangeIcon(firstApprovedPhotoID);
            }
        }
        Invoke(OnPhotoListChanged);
        Debug.Log("OnHttpPhotoList");
    }

    private static void OnHttpShareInfo(GameMessages.HttpResponseShareInfo rsp)
    {
        Debug.Log("OnHttpShareInfo");
        ShareInfo = rsp;
        // The share reply carries the new diamond total, which replaces the cached value instead
        // of being added to it.
        PlayerInfo.diamonds = rsp.newDiamonds;
        Invoke(OnShareInfoChanged);
    }

    private static void OnHttpBuySkin(GameMessages.HttpResponseBuySkin rsp)
    {
        // The skin is added first, then the store's costs are subtracted, so OnPlayerInfoChanged
        // fires twice. For example, costCoin 100, costDiamond 0 and costCoupon 0 lower gold by
        // 100.
        AddLocalOwnedSkin(rsp.skin.skinID, rsp.skin.expiredTimeStamp);
        // 服务器端来处理功能比较好，这里处理麻烦。
        GameMessages.SkinStoreItemInfo skinInfo = FindSkinStoreItemInfo(rsp.skin.skinID);
        ChangeLocalCurrency(-skinInfo.costCoin, -skinInfo.costDiamond, -skinInfo.costCoupon);
        Debug.Log("OnHttpBuySkin:" + rsp.skin.skinID);
    }

    private static void OnHttpChangeSkin(GameMessages.HttpResponseChangeSkin rsp)
    {
        ChangeLocalUsingSkin(rsp.skinID);
        Debug.Log("OnHttpChangeSkin:" + rsp.skinID);
    }

    private static void OnHttpNotice(GameMessages.HttpResponseNotice rsp)
    {
        NoticeInfo = rsp;
        Debug.Log("OnHttpNotice");
        Invoke(OnNoticeChanged);
    }

	private static void OnHttpGradeSummary(GameMessages.HttpResponseGradeSummaryRank rsp)
	{
		// The reply is cached without firing any change callback.
		GradeSummaryInfo = rsp;
		Debug.Log("OnHttpGradeSummary");
	}

    private static void OnHttpGuide(GameMessages.HttpResponseGetStorage rsp, int [] guideIds)
    {
        // values[i] answers guideIds[i] because both come from GuideTable in the same order. Flags
        // are only ever set to true here. For example, ids [1,2] with values ["1",""] set guide 1
        // complete and leave guide 2 as it was.
        for (int i = 0; i < guideIds.Length; ++i)
        {
            string flagValue = rsp.values[i];
            // 没结果代表没做新手
            if (string.IsNullOrEmpty(flagValue))
            {
                continue;
            }
            GuideCompleteFlags[guideIds[i]] = true;
        }
        Debug.Log("OnHttpGuide");
    }

    private static void OnHttpChangeSexAndAge(GameMessages.HttpResponseResetSexAge rsp)
    {
        PlayerInfo.publicInfo.sex = rsp.sex;
        PlayerInfo.publicInfo.age = rsp.age;
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpResetSexAndAge");
    }

    private static void OnHttpChangeAccountName(GameMessages.HttpResponseResetAccountName rsp)
    {
        // The old-name entry is deleted first, because UpdateHistoryAccounts replaces entries only
        // by the new name (or by tourist status), which would otherwise leave the old name behind.
        DeleteHistoryAccount(LoginInfo.accountName);
        // A null name in the reply becomes an empty string, so the three name fields and the
        // history entry always agree.
        string newAccountName = rsp.newAccountName == null ? string.Empty : rsp.newAccountName;
        // A tourist has no platform login of its own: its history key is the device ID, as in OnHttpLogin.
        bool tourist = LoginPlatformID == GameMessages.PlatformID.Tourist;
        if (!tourist)
        {
            // Only non-tourist logins have a PlatformLoginInfo to rename.
            PlatformLoginInfo.accountName = newAccountName;
        }
        LoginInfo.accountName = newAccountName;
        PlayerInfo.publicInfo.accountName = newAccountName;
        UpdateHistoryAccounts(newAccountName, tourist ? VirtualUniqueDeviceID.current : PlatformLoginInfo.loginKey, LoginPlatformID);
        Invoke(OnLoginInfoChanged);
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpChangeAccountName");
    }

	private static void OnHttpChangePassword(GameMessages.PlatformResponseResetPassword rsp)
	{
		// An entry with the same account name is replaced and moved to the front, now carrying the
		// new loginKey.
		UpdateHistoryAccounts (rsp.accountName, rsp.loginKey, GameMessages.PlatformID.Official);
		Debug.Log ("OnHttpChangePassword");
	}

    private static void OnHttpEndUploadPhoto(GameMessages.HttpResponseEndUploadPhoto rsp)
    {
        // The four parallel arrays each grow by one, so index i keeps describing the same photo.
        // OnHttpDeletePhoto and OnHttpChangeIcon rely on that alignment.
        ArrayUtility.Add(ref PhotoList.fullURL, rsp.fullURL);
        ArrayUtility.Add(ref PhotoList.iconURL, rsp.iconURL);
        ArrayUtility.Add(ref PhotoList.reviewState, rsp.reviewState);
        ArrayUtility.Add(ref PhotoList.id, rsp.id);
        Invoke(OnPhotoListChanged);
        // PlayerInfo is then fetched again from the server, which replaces the cached object when
        // the reply arrives.
        RefreshPlayerInfo();
        Debug.Log("OnHttpEndUploadPhoto");
    }

    private static void OnHttpDeletePhoto(int id)
    {
        // Removes the first photo with this id from all four arrays at the same index, keeping
        // them the same length. An unknown id changes nothing, but the callback and refresh still
        // happen.
        for (int i = 0; i < PhotoList.id.Length; ++i)
        {
            if (PhotoList.id[i] == id)
            {
                ArrayUtility.RemoveAt(ref PhotoList.iconURL, i);
                ArrayUtility.RemoveAt(ref PhotoList.fullURL, i);
                ArrayUtility.RemoveAt(ref PhotoList.reviewState, i);
                ArrayUtility.RemoveAt(ref PhotoList.id, i);
                break;
            }
        }
        Invoke(OnPhotoListChanged);
        RefreshPlayerInfo();
        Debug.Log("OnHttpDeletePhoto");
    }

    private static void OnHttpChangeIcon(int id)
    {
        // Stays null if the id is not in PhotoList. A null iconURL is later treated by
        // OnHttpPhotoList as having no avatar.
        string icon = null;
        for (int i = 0; i < PhotoList.id.Length; ++i)
        {
            if (PhotoList.id[i] == id)
            {
                icon = PhotoList.iconURL[i];
                break;
            }
        }
        PlayerInfo.publicInfo.iconURL = icon;
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpChangeIcon");
    }

    private static void OnHttpFollow(bool friend, uint followID)
    {
        if (IsInFollowList(followID))
        {
            // 由于客户端随便发请求会导致数量与数组长度不一致，目前的防治方法就是直接忽略。
            return;
        }
        // Follows must already be loaded, since the id is appended straight into its arrays.
        ArrayUtility.Add(ref Follows.followIDs, followID);

        // 正确的情况应该是在关注的时候判断到对方也关注当前玩家
        if (friend)
        {
            ArrayUtility.Add(ref Follows.friendIDs, followID);
        }

        // The counter rises only when an id was actually added, keeping it in step with followIDs.
        PlayerInfo.followNum += 1;

        Invoke(OnPlayerInfoChanged);
        Invoke(OnFollowListChanged);
        Debug.Log(string.Format("OnHttpFollow:{0}, friend={1}", followID, friend));
    }

    private static void OnHttpCancelFollow(uint friendID)
    {
        // Remove reports whether the id was present. friendIDs is cleaned regardless of whether
        // the id was listed there.
        if (ArrayUtility.Remove(ref Follows.followIDs, friendID))
        {
            ArrayUtility.Remove(ref Follows.friendIDs, friendID);

            // The counter drops only when an id was actually removed.
            PlayerInfo.followNum -= 1;

            Invoke(OnPlayerInfoChanged);
            Invoke(OnFollowListChanged);
            Debug.Log("OnHttpCancelFollow:" + friendID);
        }
        else
        {
            // 由于客户端随便发请求会导致数量与数组长度不一致，目前的防治方法就是直接忽略。
        }
    }

    private static void OnHttpFollowList(GameMessages.HttpResponseFollowList rsp)
    {
        // The follow list is replaced wholesale, so local additions made by OnHttpFollow are
        // overwritten.
        Follows = rsp;
        Invoke(OnFollowListChanged);
        Debug.Log("OnHttpFollowList");
    }

    private static GameMessages.HttpAsyncCallback Login(string openID, string openKey, GameMessages.PlatformID pfID, 
                                                        Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null)
    {
        var login = new GameMessages.HttpRequestLogin();
        login.openID = openID;
        login.openKey = openKey;
        login.pfID = (int)pfID;
        login.version = Application.version;
        // Set before sending so OnHttpLogin can choose between the device ID and the platform key.
        LoginPlatformID = pfID;
        var sequence = new GameHttpSequence();
        // Steps run in order: game login, which stores LoginInfo; device info upload; player info,
        // then area lookup; follow list; settings. Calls that use Settings costs need this whole
        // chain to finish.
        sequence.Add(() =>
            {
                return GameHttpManager.Inst.Send<GameMessages.HttpResponseLogin>(login, OnHttpLogin);
            });
        sequence.Add(() =>
            {
                return UploadClientAndDeviceInfo();
            });
        sequence.Add(() =>
            {
                // AcquireLocalArea runs as onSuccess, so PlayerInfo is already stored when it
                // reads the IP.
                return RefreshPlayerInfo(AcquireLocalArea);
            });
        sequence.Add(() =>
            {
                return RefreshFollowList();
            });
        sequence.Add(() =>
            {
                return RefreshSettings();
            });
        return sequence.Run(onSuccess, onFailure);
    }

    private static void AcquireLocalArea()
    {
        string ip = PlayerInfo.publicInfo.ip;
        string area = PlayerInfo.publicInfo.area;
        Debug.Log("AcquireLocalArea ip=" + ip + " , area = " + area);
        // The area is only logged here. The lookup result arrives later in
        // OnAcquireLocalAreaComplete.
        RemoteIPRegionManager.Inst.Acquire(ip, OnAcquireLocalAreaComplete);
    }

    private static void OnAcquireLocalAreaComplete(string area)
    {
        Debug.Log("OnAcquireLocalAreaComplete " + area);
        // An empty or null result leaves the cached area as it was and sends nothing.
        if (!string.IsNullOrEmpty(area))
        {
            PlayerInfo.publicInfo.area = area;
            GameMessages.HttpRequestSaveIpAndArea request = new GameMessages.HttpRequestSaveIpAndArea();
            request.IP = PlayerInfo.publicInfo.ip;
            request.area = PlayerInfo.publicInfo.area;
            // The new area is saved on the server without waiting for a reply.
            GameHttpManager.Inst.SendNoResponse<GameMessages.HttpResponseBase>(request);
        }
    }

    private static void AddLocalOwnedSkin(int skinID, int expiredTimeStamp)
    {
        GameMessages.SkinInfo skin = new GameMessages.SkinInfo();
        skin.skinID = skinID;
        skin.expiredTimeStamp = expiredTimeStamp;
        // The skin is appended even if the same skinID is already owned.
        ArrayUtility.Add(ref PlayerInfo.skinsOwned, skin);
        Invoke(OnPlayerInfoChanged);
    }

    private static void ChangeLocalUsingSkin(int skinID)
    {
        for (int i = 0; i < PlayerInfo.skinsOwned.Length; ++i)
        {
            if (PlayerInfo.skinsOwned[i].skinID == skinID)
            {
                // If skinID is not owned, currentSkin is left as it was, yet OnPlayerInfoChanged
                // still fires.
                PlayerInfo.currentSkin = PlayerInfo.skinsOwned[i];
                break;
            }
        }
        Invoke(OnPlayerInfoChanged);
    }

    private static void ChangeLocalCurrency(int goldOffset, int diamondOffset, int couponOffset)
    {
        // The offsets are signed: callers pass negatives to deduct, as BuySkin and SendFlower do.
        PlayerInfo.gold += goldOffset;
        PlayerInfo.diamonds += diamondOffset;
        PlayerInfo.coupons += couponOffset;
        Invoke(OnPlayerInfoChanged);
    }

    private static List<HistoryAccount> GetHistoryAccounts()
    {
        var accounts = new List<HistoryAccount>();
        // PlayerPrefs.GetString returns an empty string when the key is missing, which yields an
        // empty list on first run.
        string accountsString = PlayerPrefs.GetString("HistoryAccounts");
        if (string.IsNullOrEmpty(accountsString))
        {
            return accounts;
        }
        bool recordedTourist = false;
        // The trailing newline written by SaveHistoryAccounts leaves an empty last piece. That
        // piece splits into one part and is skipped by the Length check.
        string[] accountStrings = accountsString.Split('\n');
        foreach (var str in accountStrings)
        {
            string[] infos = str.Split('\t');
            if (infos.Length == 3)
            {
                var acc = new HistoryAccount();
                acc.accountName = infos[0];
                acc.loginKey = infos[1];
                // Enum.Parse throws if the stored platform name is not a member of PlatformID.
                acc.pfID = (GameMessages.PlatformID)Enum.Parse(typeof(GameMessages.PlatformID), infos[2]);
                if (acc.pfID == GameMessages.PlatformID.Tourist)
                {
                    if (recordedTourist)
                    {
						// 最多只能存一个游客帐号
                        continue;
                    }
                    else
                    {
                        recordedTourist = true;
                    }
                }
                accounts.Add(acc);
            }
        }
        return accounts;
    }

    private static void UpdateHistoryAccounts(string accountName, string loginKey, GameMessages.PlatformID pfID)
    {
        for (int i = 0; i < LocalPlayerDatabase.HistoryAccounts.Count; ++i)
        {
            // An entry is replaced when its name matches, or when both it and the new entry are
            // tourists. That keeps at most one tourist. Only the first match is removed.
            if (LocalPlayerDatabase.HistoryAccounts[i].accountName == accountName || 
                (pfID == GameMessages.PlatformID.Tourist && LocalPlayerDatabase.HistoryAccounts[i].pfID == GameMessages.PlatformID.Tourist))
            {
                LocalPlayerDatabase.HistoryAccounts.RemoveAt(i);
                break;
            }
        }
        HistoryAccount acc = new HistoryAccount();
        acc.accountName = accountName;
        acc.loginKey = loginKey;
        acc.pfID = pfID;
        // Inserting at index 0 keeps the list ordered most recent first.
        LocalPlayerDatabase.HistoryAccounts.Insert(0, acc);
        SaveHistoryAccounts();
    }

    private static void Invoke(Delegates.VoidCallback method)
    {
        // A callback with no subscribers is null, so each notification goes through this check.
        if (method != null)
        {
            method.Invoke();
        }
    }

    private static void InitializeGuideValues()
    {
        // Built only once: guides added to GuideTable after this first build are missing from the
        // dictionary.
        if (mIsGuideComplete == null)
        {
            mIsGuideComplete = new Dictionary<int, bool>();
            for (int i = 0; i < LocalResources.GuideTable.Count; ++i)
            {
                GuideInfo info = LocalResources.GuideTable[i];
                mIsGuideComplete[info.Id] = false;
            }
        }
    }

	/// <summary>
    /// 玩家已经完成的新手教程
	/// </summary>
	private static Dictionary<int, bool> mIsGuideComplete = null;

	public static void ClearHistoryAccounts() {
		// The old list is replaced with an empty one. Saving stores an empty string and fires
		// OnHistoryAccountsChanged.
		LocalPlayerDatabase.HistoryAccounts = new List<LocalPlayerDatabase.HistoryAccount>();
		LocalPlayerDatabase.SaveHistoryAccounts ();
		Debug.Log ("ClearHistoryAccounts");
	}
}

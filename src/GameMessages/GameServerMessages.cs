/*
 * Request and response message classes for the game HTTP server, plus small record types shared
 * between them. Every request class here has a MessageID and derives from HttpRequestCommon<T>.
 * Its type argument names the response class into which GameHttpManager.Send parses the reply with
 * JsonUtility. Responses inherit errorCode and errorMsg from HttpResponseBase, and a non-zero
 * errorCode turns the call into an error dialog. Requests that only need success or failure use
 * HttpResponseBase itself as T. Field initializers that read LocalPlayerDatabase.LoginInfo run
 * when a request is constructed, so a request holds the login values current at that moment.
 */
using LightNet;
using SimpleJson;
using System;
using UnityEngine;
using UnityEngine.Experimental.Networking;
using System.Linq;
using GameMessages;

namespace GameMessages {
    /// <summary>
    /// Handle returned by Send; because Send only queues, delegates set here after it returns are
    /// still used when the response is handled.
    /// </summary>
    public class HttpAsyncCallback {
        public Delegates.VoidCallback onSuccess;
        public Delegates.VoidCallback onFailure;
    }
    /// <summary>
    /// Owned skin whose expiry is compared against UtcTimeStamp.Seconds, so it is in the same
    /// seconds scale.
    /// </summary>
    [Serializable]
    public class SkinInfo {
        public int skinID;
        public int expiredTimeStamp;
        /// <summary>
        /// Any negative expiredTimeStamp yields -1; otherwise the seconds left, clamped at 0.
        /// Example: stamp 1000 at time 940 gives 60, and at time 1010 gives 0.
        /// </summary>
        public int RemainingTime {
            get {
                return expiredTimeStamp < 0 ? -1 : Math.Max(0, expiredTimeStamp - UtcTimeStamp.Seconds);
            }
        }
    }
    /// <summary>
    /// Store listing for one skin, with three separate cost fields and a pair of sell timestamps;
    /// the class only carries data.
    /// </summary>
    [Serializable]
    public class SkinStoreItemInfo {
        public int skinID;
        public int costCoin;
        public int costDiamond;
        public int costCoupon;
        public int sellStartTimeStamp;
        public int sellEndTimeStamp;
        public int showPriority;
        public int expiredTime;
    }
    /// <summary>
    /// Public profile of one player, embedded in the player info response and, as an array, in
    /// flower details.
    /// </summary>
    [Serializable]
    public class PlayerPublicInfo {
        public string accountName;
        public string ip;
        public string iconURL;
        public int sex;
        public int age;
        public int grade;
        public string area;
    }
    /// <summary>
    /// Endpoint entry returned by startGame and settings, with distinct port and portUdp fields.
    /// </summary>
    [Serializable]
    public class AreaIP {
        public string ip;
        public int areaID;
        public int port;
        public int portUdp;
        public int room;
    }
    /// <summary>
    /// Sharing configuration delivered inside HttpResponseSettings.
    /// </summary>
    [Serializable]
    public class ShareInfo {
        public string shareURL;
        public string iconURL;
        public string shareTitle;
        public string shareDesc;
        public string wechatAppID;
        public string wechatAppKey;
    }

    #region /playerInfo
    /// <summary>
    /// requestRoleID defaults to the logged-in player's roleID at construction time; callers can
    /// overwrite it before sending.
    /// </summary>
    [Serializable]
    [MessageID(30002)]
    public class HttpRequestPlayerInfo : HttpRequestCommon<HttpResponsePlayerInfo> {
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }
    /// <summary>
    /// Full profile for the requested role; skinsOwned and currentSkin are SkinInfo, so
    /// RemainingTime works directly on the parsed data.
    /// </summary>
    [Serializable]
    public class HttpResponsePlayerInfo : HttpResponseBase {
        public PlayerPublicInfo publicInfo;

        public string phone;
        public int gold;
        public int diamonds;
        public int coupons;

        public int gradeRank;

        public int trophyCount;
        public int trophyRank;

        public int historyScore;
        public int scoreRank;

        public int killCount;
        public int killRank;

        public int maxContinueKill;
        public int championCount;

        public int serverOverDayTimeStamp;

        public bool isInGame;

        public SkinInfo[] skinsOwned;
        public SkinInfo currentSkin;

        public int followNum;
        public int fansNum;

        public int flowerTotalNum;
        public int flowerSenderNum;
    }
    #endregion

    #region /rewards
    /// <summary>
    /// No body beyond the common login fields.
    /// </summary>
    [Serializable]
    [MessageID(30003)]
    public class HttpRequestGameRewards : HttpRequestCommon<HttpResponseGameRewards> {
    }
    [Serializable]
    public class HttpResponseGameRewards : HttpResponseBase {
        public int rewardCoins;
        public int newGrade;
    }
    #endregion

    #region /skinStore
    /// <summary>
    /// Returns the whole listing as an array of SkinStoreItemInfo.
    /// </summary>
    [Serializable]
    [MessageID(30004)]
    public class HttpRequestSkinStore : HttpRequestCommon<HttpResponseSkinStore> {
    }
    [Serializable]
    public class HttpResponseSkinStore : HttpResponseBase {
        public SkinStoreItemInfo[] skins;
    }
    #endregion

    #region /buySkin
    /// <summary>
    /// The reply's SkinInfo carries the expiredTimeStamp that RemainingTime reads.
    /// </summary>
    [Serializable]
    [MessageID(30005)]
    public class HttpRequestBuySkin : HttpRequestCommon<HttpResponseBuySkin> {
        public int skinID;
    }
    [Serializable]
    public class HttpResponseBuySkin : HttpResponseBase {
        public SkinInfo skin;
    }
    #endregion

    #region /changeSkin
    /// <summary>
    /// The reply returns a skinID field of the same name.
    /// </summary>
    [Serializable]
    [MessageID(30006)]
    public class HttpRequestChangeSkin : HttpRequestCommon<HttpResponseChangeSkin> {
        public int skinID;
    }
    [Serializable]
    public class HttpResponseChangeSkin : HttpResponseBase {
        public int skinID;
    }
    #endregion

    #region /startGame
    /// <summary>
    /// The reply has its own followID next to gameAuthKey and a list of AreaIP endpoints.
    /// </summary>
    [Serializable]
    [MessageID(30007)]
    public class HttpRequestStartGame : HttpRequestCommon<HttpResponseStartGame> {
        public uint followID;
        public bool join;
        public int playMode;
    }
    [Serializable]
    public class HttpResponseStartGame : HttpResponseBase {
        public string gameAuthKey;
        public uint time;
        public uint followID;
        public AreaIP[] areaIPs;
    }
    #endregion

    #region /notice
    /// <summary>
    /// No request fields; the reply is three plain strings.
    /// </summary>
    [Serializable]
    [MessageID(30008)]
    public class HttpRequestNotice : HttpRequestCommon<HttpResponseNotice> {
    }
    [Serializable]
    public class HttpResponseNotice : HttpResponseBase {
        public string notice;
        public string contact1;
        public string contact2;
    }
    #endregion

    #region /submitAdvice
    /// <summary>
    /// Uses HttpResponseBase as T, so the reply is checked only for errorCode.
    /// </summary>
    [Serializable]
    [MessageID(30009)]
    public class HttpRequestSubmitAdvice : HttpRequestCommon<HttpResponseBase> {
        public string advice;
    }
    #endregion

    #region /resetAccountName
    /// <summary>
    /// The reply returns the new name in a field of the same name.
    /// </summary>
    [Serializable]
    [MessageID(30010)]
    public class HttpRequestResetAccountName : HttpRequestCommon<HttpResponseResetAccountName> {
        public string newAccountName;
        public string phone;
        public string phoneAuthCode;
    }
    [Serializable]
    public class HttpResponseResetAccountName : HttpResponseBase {
        public string newAccountName;
    }
    #endregion

    #region /resetSexAge
    /// <summary>
    /// The reply repeats sex and age.
    /// </summary>
    [Serializable]
    [MessageID(30011)]
    public class HttpRequestResetSexAge : HttpRequestCommon<HttpResponseResetSexAge> {
        public int sex;
        public int age;
    }
    [Serializable]
    public class HttpResponseResetSexAge : HttpResponseBase {
        public int sex;
        public int age;
    }
    #endregion

    #region /ranks
    /// <summary>
    /// The reply carries each column as a separate array; nothing in the class enforces equal
    /// lengths.
    /// </summary>
    [Serializable]
    [MessageID(30012)]
    public class HttpRequestRanks : HttpRequestCommon<HttpResponseRanks> {
        public int rankType;
        public int num;
        public int startID;
        public int endID;
    }
    [Serializable]
    public class HttpResponseRanks : HttpResponseBase {
        public string[] names;
        public string[] icons;
        public uint[] roleID;
        public int[] sex;
        public int[] param1;
        public int[] param2;
        public int selfRank;
    }
    #endregion

    #region /followList
    /// <summary>
    /// Reply holds two uint ID arrays.
    /// </summary>
    [Serializable]
    [MessageID(30013)]
    public class HttpRequestFollowList : HttpRequestCommon<HttpResponseFollowList> {
    }
    [Serializable]
    public class HttpResponseFollowList : HttpResponseBase {
        public uint[] followIDs;
        public uint[] friendIDs;
    }
    #endregion

    #region /followDetails
    /// <summary>
    /// Same column-per-array layout as the ranks reply, with ips and areas added.
    /// </summary>
    [Serializable]
    [MessageID(30014)]
    public class HttpRequestFollowDetails : HttpRequestCommon<HttpResponseFollowDetails> {
        public int followType;
        public int startID;
        public int endID;
    }
    [Serializable]
    public class HttpResponseFollowDetails : HttpResponseBase {
        public string[] names;
        public string[] icons;
        public uint[] roleID;
        public int[] grade;
        public int[] status;
        public int[] lastestStatus;
        public int[] sex;
        public string[] ips;
        public string[] areas;
    }
    #endregion

    #region /follow
    /// <summary>
    /// Unlike its neighbours, the reply type HttpResponseFollow has no Serializable attribute.
    /// </summary>
    [Serializable]
    [MessageID(30015)]
    public class HttpRequestFollow : HttpRequestCommon<HttpResponseFollow> {
        public uint followRoleID;
    }
    public class HttpResponseFollow : HttpResponseBase {
        public bool friend;
    }
    #endregion

    #region /cancelFollow
    /// <summary>
    /// Reply is checked only for errorCode.
    /// </summary>
    [Serializable]
    [MessageID(30016)]
    public class HttpRequestCancelFollow : HttpRequestCommon<HttpResponseBase> {
        public uint followRoleID;
    }
    #endregion

    #region /searchAccount
    /// <summary>
    /// Reuses HttpResponseFollowDetails, so search results share the follow details layout.
    /// </summary>
    [Serializable]
    [MessageID(30017)]
    public class HttpRequestSearchAccount : HttpRequestCommon<HttpResponseFollowDetails> {
        public string searchAccountName;
    }
    #endregion

    #region /relationCount
    /// <summary>
    /// requestRoleID defaults to the logged-in role; the four counts also appear in
    /// HttpResponsePlayerInfo.
    /// </summary>
    [Serializable]
    [MessageID(30018)]
    public class HttpRequestRelationCount : HttpRequestCommon<HttpResponseRelationCount> {
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }
    [Serializable]
    public class HttpResponseRelationCount : HttpResponseBase {
        public int followNum;
        public int fansNum;

        public int flowerTotalNum;
        public int flowerSenderNum;
    }
    #endregion

    #region /startUploadPhoto
    /// <summary>
    /// The reply's id has the same name and type as the id sent by endUploadPhoto, changePlayerIcon
    /// and deletePhoto.
    /// </summary>
    [Serializable]
    [MessageID(30020)]
    public class HttpRequestStartUploadPhoto : HttpRequestCommon<HttpResponseStartUploadPhoto> {
    }
    [Serializable]
    public class HttpResponseStartUploadPhoto : HttpResponseBase {
        public int id;
        public string uploadIconURL;
        public string uploadFullURL;
        public string sign;
    }
    #endregion

    #region /endUploadPhoto
    [Serializable]
    [MessageID(30021)]
    public class HttpRequestEndUploadPhoto : HttpRequestCommon<HttpResponseEndUploadPhoto> {
        public int id;
    }
    [Serializable]
    public class HttpResponseEndUploadPhoto : HttpResponseBase {
        public int id;
        public string iconURL;
        public string fullURL;
        public int reviewState;
    }
    #endregion

    #region /photoList
    /// <summary>
    /// requestRoleID defaults to the logged-in role; the reply lists photos as four separate
    /// arrays.
    /// </summary>
    [Serializable]
    [MessageID(30022)]
    public class HttpRequestPhotoList : HttpRequestCommon<HttpResponsePhotoList> {
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }
    [Serializable]
    public class HttpResponsePhotoList : HttpResponseBase {
        public int[] id;
        public string[] iconURL;
        public string[] fullURL;
        public int[] reviewState;
    }
    #endregion

    #region /changePlayerIcon
    [Serializable]
    [MessageID(30023)]
    public class HttpRequestChangePlayerIcon : HttpRequestCommon<HttpResponseBase> {
        public int id;
    }
    #endregion

    #region /deletePhoto
    [Serializable]
    [MessageID(30024)]
    public class HttpRequestDeletePhoto : HttpRequestCommon<HttpResponseBase> {
        public int id;
    }
    #endregion

    #region /shareInfo
    /// <summary>
    /// No request fields; the reply holds four counters.
    /// </summary>
    [Serializable]
    [MessageID(30026)]
    public class HttpRequestShareInfo : HttpRequestCommon<HttpResponseShareInfo> {
    }
    [Serializable]
    public class HttpResponseShareInfo : HttpResponseBase {
        public int todayGetShareReward;
        public int allCanGetShareReward;
        public int allGetShareReward;
        public int newDiamonds;
    }
    #endregion

    #region /reGetShareReward
    /// <summary>
    /// The reply type declares no fields of its own.
    /// </summary>
    [Serializable]
    [MessageID(30027)]
    public class HttpRequestReGetShareReward : HttpRequestCommon<HttpResponseReGetShareReward> {
        public string otherAccount;
        public string otherPhone;
    }
    [Serializable]
    public class HttpResponseReGetShareReward : HttpResponseBase {
    }
    #endregion

    #region /heartbeat
    /// <summary>
    /// No body beyond the common login fields; the reply is checked only for errorCode.
    /// </summary>
    [Serializable]
    [MessageID(30030)]
    public class HttpRequestHeartbeat : HttpRequestCommon<HttpResponseBase> {
    }
    #endregion

    #region /moduleStatus
    /// <summary>
    /// Reply pairs two int arrays, module and status.
    /// </summary>
    [Serializable]
    [MessageID(30031)]
    public class HttpRequestModuleStatus : HttpRequestCommon<HttpResponseModuleStatus> {
    }
    [Serializable]
    public class HttpResponseModuleStatus : HttpResponseBase {
        public int[] module;
        public int[] status;
    }
    #endregion

    #region /setStorage
    /// <summary>
    /// Stores one field and value pair per call.
    /// </summary>
    [Serializable]
    [MessageID(30040)]
    public class HttpRequestSetStorage : HttpRequestCommon<HttpResponseBase> {
        public string field;
        public string value;
    }
    #endregion

    #region /getStorage
    /// <summary>
    /// Takes several field names at once and replies with a values array.
    /// </summary>
    [Serializable]
    [MessageID(30041)]
    public class HttpRequestGetStorage : HttpRequestCommon<HttpResponseGetStorage> {
        public string[] fields;
    }
    [Serializable]
    public class HttpResponseGetStorage : HttpResponseBase {
        public string[] values;
    }
    #endregion

    #region /sendFlower
    /// <summary>
    /// Reply is checked only for errorCode.
    /// </summary>
    [Serializable]
    [MessageID(30042)]
    public class HttpRequestSendFlower : HttpRequestCommon<HttpResponseBase> {
        public uint receiverRoleID;
    }
    #endregion

    #region /flowerDetails
    /// <summary>
    /// requestRoleID defaults to the logged-in role alongside the startID and endID range fields.
    /// </summary>
    [Serializable]
    [MessageID(30043)]
    public class HttpRequestFlowerDetails : HttpRequestCommon<HttpResponseFlowerDetails> {
        public int startID;
        public int endID;
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }
    [Serializable]
    public class HttpResponseFlowerDetails : HttpResponseBase {
        public PlayerPublicInfo[] publicInfo;
        public uint[] roleID;
        public int[] flowerNum;
    }
    #endregion

    #region /settings
    /// <summary>
    /// No request fields; the reply holds flags, costs, endpoints and ShareInfo.
    /// </summary>
    [Serializable]
    [MessageID(30044)]
    public class HttpRequestSettings : HttpRequestCommon<HttpResponseSettings> {
    }
    [Serializable]
    public class HttpResponseSettings : HttpResponseBase {
        public int flowerCostCoin;
        public bool enableSharing;
        public bool enableExchange;
        public bool disablePhoto;
        public bool disableAccount;
        public bool showDebugInfo;
        public bool enableInGameReport;
        public int voiceChatCostCoin;
        public int redPointAccountGradeLimit;
        public AreaIP[] areaIPs;
        public ShareInfo shareInfo;
    }
    #endregion

    #region /exchangeRewards
    /// <summary>
    /// Reply returns three separate reward amounts.
    /// </summary>
    [Serializable]
    [MessageID(30045)]
    public class HttpRequestExchangeRewards : HttpRequestCommon<HttpResponseExchangeRewards> {
        public string exchangeCode;
    }
    [Serializable]
    public class HttpResponseExchangeRewards : HttpResponseBase {
        public int rewardCoin;
        public int rewardDiamond;
        public int rewardCoupon;
    }
    #endregion

    #region /gradeSummaryrank
    /// <summary>
    /// isValid arrives as an int and newSeasonStartTime as a string, not as bool and timestamp.
    /// </summary>
    [Serializable]
    [MessageID(30046)]
    public class HttpRequestGradeSummaryRank : HttpRequestCommon<HttpResponseGradeSummaryRank> {

    }
    [Serializable]
    public class HttpResponseGradeSummaryRank : HttpResponseBase {
        public int isValid;
        public string newSeasonStartTime;
        public int rewardCoin;
        public int rewardDiamond;
        public int lastSeasonRank;
        public int newSeasonRank;
        public int cupNum;
    }
    #endregion

    #region /voiceChat
    /// <summary>
    /// No body beyond the common login fields.
    /// </summary>
    [Serializable]
    [MessageID(30047)]
    public class HttpRequestVoiceChat : HttpRequestCommon<HttpResponseBase> {

    }
    #endregion

    #region /savelpandarea
    [Serializable]
    [MessageID(30048)]
    public class HttpRequestSaveIpAndArea : HttpRequestCommon<HttpResponseBase> {
        public string IP;
        public string area;
    }
    #endregion

    #region
    /// <summary>
    /// Reply is checked only for errorCode.
    /// </summary>
    [Serializable]
    [MessageID(30049)]
    public class HttpRequestReportEvent : HttpRequestCommon<HttpResponseBase> {
        public int eventID;
        public string param1;
        public string param2;
    }
    #endregion

    #region
    /// <summary>
    /// Reply is checked only for errorCode.
    /// </summary>
    [Serializable]
    [MessageID(30050)]
    public class HttpRequestUploadClientAndDeviceInfo : HttpRequestCommon<HttpResponseBase> {
        public string bundleIdentifier;
        public string deviceInfo;
    }
    #endregion
}

/*
 * Declares the payload classes exchanged with the game server and the login gateway; apart from
 * the bit tests on SlitherHeadInfo.state, they hold only public fields and no logic. The helper
 * classes in the first region are not messages themselves but element types nested inside them,
 * for example SlitherHeadInfo inside RpcSlitherHeadSync and RpcReSpawn, or NameInfo inside
 * RpcSceneInitialize and RpcNameSync. Every Rpc class here has a matching virtual handler on
 * GameNetBehaviour, six classes derive from UdpCmdOrRpc rather than CmdOrRpc, and each gateway
 * request names its response class through the type argument of HttpRequestBase. All MessageID
 * values are distinct, including RpcVoiceData's, which differs from that of the CmdVoiceChat class
 * it inherits.
 */
using System;
using System.Collections.Generic;
 using UnityEngine;
 using LightNet;

namespace GameMessages
{
    #region helper class

    [Serializable]
    public class BeanInfo
    {
        public uint id;
        /// <summary>
        /// Changing this packing attribute or its factor 200 changes the binary layout of every
        /// message that carries a BeanInfo; SlitherHeadInfo.head, SlitherBodyInfo.points and
        /// CmdSyncSlither.points use the same attribute and factor.
        /// </summary>
        [PackFloatAsUInt16(200f)]
        public Vector2 pos;
        /// <summary>
        /// Kept as a full float; in this class only pos carries a packing attribute.
        /// </summary>
        public float value;
    }

    [Serializable]
    public class BeanFromSlitherInfo
    {
        /// <summary>
        /// One skin id covers every bean id in beanIDs, so pieces with different skins need
        /// separate entries.
        /// </summary>
        public int skinID;
        public uint[] beanIDs;
    }

    [Serializable]
    public class SlitherHeadInfo
    {
        public uint id;
        /// <summary>
        /// Width uses the same unsigned packing as the positions but with factor 20, while length
        /// on the next line has no attribute and stays a plain float.
        /// </summary>
        [PackFloatAsUInt16(20f)]
        public float width;
        public float length;
        /// <summary>
        /// Both level and state are bytes, so each holds 0 through 255.
        /// </summary>
        public byte level;
        /// <summary>
        /// Read through the four properties below, which test bits 0 to 3 only; higher bits are
        /// carried but no property here reads them.
        /// </summary>
        public byte state;
		/// <summary>
		/// Speed takes the signed Int16 packing with factor 10, unlike head and the other
		/// positions, which take the unsigned UInt16 packing; CmdSyncSlither.speed carries the
		/// identical attribute.
		/// </summary>
		[PackFloatAsInt16(10f)]
        public Vector2 speed;//缩小倍率
        [PackFloatAsUInt16(200f)]
        public Vector2 head;


        /// <summary>
        /// state is a bit field: bit 0 flags a tail change, bit 1 a length change, bit 2 boosting,
        /// bit 3 turbo; several may be set, e.g. state 3.
        /// </summary>
        public bool tailChanged { get { return (state & (0x01)) != 0; } }//尾巴有变化
        /// <summary>
        /// With state 6, binary 110, lengthChanged and accelarating are true while tailChanged and
        /// turbo are false.
        /// </summary>
        public bool lengthChanged { get { return (state & (0x02)) != 0; } }//长度有变化
        public bool accelarating { get { return (state & (0x04)) != 0; } }
        public bool turbo { get { return (state & (0x08)) != 0; } }
    }

    [Serializable]
    public class SlitherBodyInfo
    {
        /// <summary>
        /// Pairs a slither id with its body points; SlitherHeadInfo, MiniSlitherInfo, RankInfo and
        /// NameInfo all use the same uint id type.
        /// </summary>
        public uint id;
        /// <summary>
        /// Each point in the array gets the same unsigned packing with factor 200 as the single
        /// positions elsewhere.
        /// </summary>
        [PackFloatAsUInt16(200f)]
        public Vector2[] points;

    }

    [Serializable]
    public class SlitherPlayerInfo
    {
        /// <summary>
        /// skinID is a ushort here but an int in NameInfo, CmdLogin and BeanFromSlitherInfo, so
        /// values above 65535 cannot be carried in this message.
        /// </summary>
        public ushort skinID;
        public ushort playerRank;
        /// <summary>
        /// Kill counts are 16-bit shorts here, while PlayerSummaryInfo declares fields of the same
        /// names as int.
        /// </summary>
        public short continueKillCount;
        public short totalKillCount;
        public float score;
    }

    [Serializable]
    public class MiniSlitherInfo
    {
        public uint id;
        /// <summary>
        /// Unlike SlitherHeadInfo.head, this position has no packing attribute and is written as a
        /// full Vector2.
        /// </summary>
        public Vector2 head;
    }

	[Serializable]
	public class RankInfo{
		public uint id;
		/// <summary>
		/// score is a float here, while RpcGameOver reports maxScore as an int.
		/// </summary>
		public float score;
        public int slitherNum;
	}

	[Serializable]
	public class NameInfo{
        public uint id;
        public string name;
        public bool npc;
        public int teamOrderID;
        public int skinID;
        public string teamName; 
        /// <summary>
        /// Nests the same PlayerPublicInfo type that CmdLogin sends in its own publicInfo field.
        /// </summary>
        public PlayerPublicInfo publicInfo;
    }
    [Serializable]
    public class TeamInfo
    {
        public int teamOrderID;
        public string name;
    }
    [Serializable]
    public class PlayerSummaryInfo
    {
        public float length;
        public float maxLength;
        public int totalKillCount;
        public int continueKillCount;
        public uint id;
        /// <summary>
        /// rank is a short, so it is limited to 32767, while the counts beside it are ints and the
        /// lengths floats.
        /// </summary>
        public short rank;
    }

    #endregion

    #region 测试用 接口

    /// <summary>
    /// 登录
    /// </summary>
    [Serializable, MessageID(10001)]
    public class CmdLogin : LightNet.CmdOrRpc
    {
        /// <summary>
        /// Along with CmdReSpawn and RpcInfoSync, this is one of the game messages declared without
        /// a Protocal attribute.
        /// </summary>
        public string gameAuthKey;
        public string name;
        public int skinID;//0是原始皮肤
        public bool reconnect;
        /// <summary>
        /// CmdLoginUdp also carries a roleID, taken from LocalPlayerDatabase.LoginInfo when that
        /// command is constructed.
        /// </summary>
        public uint roleID;
        public uint time;
        public PlayerPublicInfo publicInfo;
        public uint followID;
        public int room;
        public int teamID;
        public bool useVoiceChat;
    }
    
    /// <summary>
    /// 请求复活
    /// </summary>
    [Serializable, MessageID(10002)]
    public class CmdReSpawn : LightNet.CmdOrRpc
    {
    }

    /// <summary>
    /// 指定方向
    /// </summary>
    [Serializable, MessageID(8101), Protocal( ProtocalKind.Binary )]
    public class CmdTurn : LightNet.UdpCmdOrRpc
    {
        /// <summary>
        /// targetDir has no packing attribute, so both components travel as full floats; the class
        /// derives from UdpCmdOrRpc, like CmdAccelarate and CmdSyncSlither.
        /// </summary>
        public Vector2 targetDir;
    }

    /// <summary>
    /// 加速
    /// </summary>
    [Serializable, MessageID(8102), Protocal(ProtocalKind.Binary)]
    public class CmdAccelarate : LightNet.UdpCmdOrRpc
    {
        /// <summary>
        /// A single flag carries both directions of the toggle, true for on and false for off.
        /// </summary>
        public bool start;
    }

    /// <summary>
    /// 发送Ping
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8103)]
    public class CmdPing : LightNet.CmdOrRpc
    {
        /// <summary>
        /// Pairs with RpcPong, which has the same single int field i and is delivered to
        /// GameNetBehaviour.OnPong.
        /// </summary>
        public int i;
    }

    /// <summary>
    /// 请求暂停
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8104)]
    public class CmdPause : LightNet.CmdOrRpc
    {
        public bool pause;
    }

    /// <summary>
    /// 场景加载完成
    /// </summary>
    [Serializable, MessageID(8105), Protocal(ProtocalKind.Binary)]
    public class CmdSceneLoadComplete : LightNet.CmdOrRpc
    {

    }

    /// <summary>
    /// 死亡
    /// </summary>
    [Serializable, MessageID(8106), Protocal(ProtocalKind.Binary)]
    public class CmdDie : LightNet.CmdOrRpc
    {
        /// <summary>
        /// killer is a uint, the same type as the slither and player ids used throughout these
        /// messages.
        /// </summary>
        public uint killer;
    }

    /// <summary>
    /// 发送话语
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8107)]
    public class CmdSendWords : LightNet.CmdOrRpc
    {
        public int wordID;
    }

    /// <summary>
    /// 发送语音
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8108)]
    public class CmdVoiceChat : LightNet.CmdOrRpc
    {
        /// <summary>
        /// RpcVoiceData inherits these four fields, so any change here also changes the layout of
        /// that incoming message.
        /// </summary>
        public uint id;
        public int seq; 
        public bool end;
        public byte[] data;
    }

    /// <summary>
    /// 想要语音聊天
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8109)]
    public class CmdWantVoiceChat : LightNet.CmdOrRpc
    {
        public int durationSec;
    }

    /// <summary>
    /// 结束语音聊天
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8110)]
    public class CmdEndVoiceChat : LightNet.CmdOrRpc
    {
    }

    /// <summary>
    /// udp上线
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8111)]
    public class CmdLoginUdp : LightNet.UdpCmdOrRpc
    {
        /// <summary>
        /// The initializer reads LocalPlayerDatabase.LoginInfo.roleID when the object is
        /// constructed, not when it is sent, so an instance created before the login data is set
        /// carries whatever value that field held at that moment.
        /// </summary>
        public uint roleID = LocalPlayerDatabase.LoginInfo.roleID;
    }

    /// <summary>
    /// 开启/关闭语音聊天
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(8112)]
    public class CmdUseVoiceChat : LightNet.CmdOrRpc
    {
        public bool use;
    }

    /// <summary>
    /// 上报数据
    /// </summary>
    [Serializable, MessageID(8113), Protocal(ProtocalKind.Binary)]
    public class CmdSyncSlither : LightNet.UdpCmdOrRpc
    {
        /// <summary>
        /// Holds the same data as SlitherHeadInfo and SlitherBodyInfo in one message, but uses a
        /// bool instead of the state bit field and an IList instead of an array for points.
        /// </summary>
        public bool accelarating;
        public float width;
        public float length;
        /// <summary>
        /// Same signed packing and factor 10 as SlitherHeadInfo.speed, and the points below use the
        /// same factor 200 as SlitherBodyInfo.points.
        /// </summary>
        [PackFloatAsInt16(10f)]
        public Vector2 speed;//缩小倍率
        [PackFloatAsUInt16(200f)]
        public IList<Vector2> points;
    }



    /// <summary>
    /// 同步信息
    /// </summary>
    [Serializable, MessageID(20001)]
    public class RpcInfoSync : LightNet.CmdOrRpc
    {
        public string info;
        public int repeatTimes;
        public int intervalSec;
        public int durationSec;
        public int type;//0 auto, 1 waiting
    }

    /// <summary>
    /// 发生错误
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary)]
    [MessageID(8020)]
    public class RpcError : LightNet.CmdOrRpc
    {
        public int errorState;
    }


    /// <summary>
    /// 同步所有Slither的数据
    /// </summary>
    [Serializable, MessageID(9002), Protocal(ProtocalKind.Binary), Discardable]
    public class RpcSlitherHeadSync : LightNet.UdpCmdOrRpc
    {
        /// <summary>
        /// Head data for many slithers arrives as an array, with one SlitherPlayerInfo alongside;
        /// besides RpcLoginUdpConfirmed, this is the only incoming message that derives from
        /// UdpCmdOrRpc.
        /// </summary>
        public SlitherHeadInfo[] slithers;
        public SlitherPlayerInfo playerInfo;
    }

    /// <summary>
    /// 同步所有Slither的数据
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), Discardable]
    [MessageID(9003)]
    public class RpcSlitherBodySync : LightNet.CmdOrRpc
    {
        /// <summary>
        /// Bodies are synced by a separate message from heads, and unlike RpcSlitherHeadSync this
        /// one derives from CmdOrRpc.
        /// </summary>
        public SlitherBodyInfo[] slithers;
    }

    /// <summary>
    /// 刷新豆子
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9004), Discardable]
    public class RpcBeanRefresh : LightNet.CmdOrRpc
    {
        /// <summary>
        /// RpcBeanRefresh and RpcBeanSpawned carry the same BeanInfo array; only the refresh
        /// message is marked Discardable.
        /// </summary>
        public BeanInfo[] beans;
    }

    /// <summary>
    /// 喷射生成豆子
    /// </summary>
    [Serializable, MessageID(9005), Protocal(ProtocalKind.Binary)]
    public class RpcBeanSpawned : LightNet.CmdOrRpc
    {
        public BeanInfo[] beans;
    }

    /// <summary>
    /// 刷新蛇的碎片
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9006), Discardable]
    public class RpcBeanFromSlitherRefresh : LightNet.CmdOrRpc
    {
        /// <summary>
        /// Same pairing as the bean messages above: this refresh is Discardable, while
        /// RpcBeanFromSlitherSpawned is not.
        /// </summary>
        public BeanFromSlitherInfo[] beans;
    }

    /// <summary>
    /// 生成
    /// </summary>
    [Serializable, MessageID(9007), Protocal(ProtocalKind.Binary)]
    public class RpcBeanFromSlitherSpawned : LightNet.CmdOrRpc
    {
        public BeanFromSlitherInfo[] beans;
    }

    /// <summary>
    /// 被吞噬
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9008)]
    public class RpcBeanDevoured : LightNet.CmdOrRpc
    {
        public bool kill;//是否是击杀
        /// <summary>
        /// beanIDs and slitherIDs are two separate arrays in one message, and the single kill flag
        /// applies to the message as a whole, not per entry.
        /// </summary>
        public uint[] beanIDs;
        public uint[] slitherIDs;
    }

    /// <summary>
    /// 初始化场景
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9009)]
    public class RpcSceneInitialize : LightNet.CmdOrRpc
    {
        /// <summary>
        /// The scene constants, such as the radius and the head and tail collision distances,
        /// arrive together with the local player's NameInfo in one message handled by
        /// OnSceneInitialize.
        /// </summary>
        public float sceneRadius;
        public int timeTotal;
        public int timeLeft;
        public float collisionDistanceHead;
        public float collisionDistanceTail;
        public Vector2 initialPos;
        public NameInfo playerNameInfo;
    }

    /// <summary>
    ///  同步名字
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9010)]
    public class RpcNameSync : LightNet.CmdOrRpc
    {
        public NameInfo[] names;
    }

    /// <summary>
    /// 复活
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9011)]
    public class RpcReSpawn : LightNet.CmdOrRpc
    {
        /// <summary>
        /// Bundles the head, body and player structures that the sync messages send separately, all
        /// under one playerID.
        /// </summary>
        public uint playerID;
        public SlitherHeadInfo head;
        public SlitherBodyInfo body;
        public SlitherPlayerInfo playerInfo;
    }

    /// <summary>
    /// 同步Top排名
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9012), Discardable]
    public class RpcRankSync : LightNet.CmdOrRpc
    {
        /// <summary>
        /// topRanks is an array of RankInfo, and totalPlayerNum is a separate count that need not
        /// equal its length.
        /// </summary>
        public RankInfo[] topRanks;
        public int totalPlayerNum;
    }

    /// <summary>
    /// 对局结束，发送排名
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9013)]
    public class RpcGameOverRanks : LightNet.CmdOrRpc
    {
        /// <summary>
        /// Carries the full ranking array, while RpcGameOverSelfRank carries a single
        /// PlayerSummaryInfo.
        /// </summary>
        public PlayerSummaryInfo[] ranks;
    }

    /// <summary>
    /// 同步小地图
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9014), Discardable]
    public class RpcMiniMapSync : LightNet.CmdOrRpc
    {
        public MiniSlitherInfo[] slithers;
    }

    /// <summary>
    /// 回应Ping
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9015)]
    public class RpcPong : LightNet.CmdOrRpc
    {
        public int i;
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9016)]
    public class RpcGameOver : LightNet.CmdOrRpc
    {
        public int maxScore;
        public int maxContinueKill;
    }

    /// <summary>
    /// 目击总数
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9017), Discardable]
    public class RpcWitnessTotal : LightNet.CmdOrRpc
    {
        /// <summary>
        /// Both witness counts are plain ints, and both RpcWitnessTotal and RpcWitnessMy are marked
        /// Discardable.
        /// </summary>
        public int num;
    }

    /// <summary>
    /// 自己的目击数
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), Discardable, MessageID(9018)]
    public class RpcWitnessMy : LightNet.CmdOrRpc
    {
        public int num;
    }

    /// <summary>
    /// 游戏结束-自己排名 
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9019)]
    public class RpcGameOverSelfRank : LightNet.CmdOrRpc
    {
        public PlayerSummaryInfo rank;
    }

    /// <summary>
    /// 游戏进行中新吞噬
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9020)]
    public class RpcWitnessNewAdd : LightNet.CmdOrRpc
    {
        public uint id;
        public string name;
    }

    /// <summary>
    /// 说话 
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9021)]
    public class RpcWitnessWords : LightNet.CmdOrRpc
    {
        /// <summary>
        /// type is a uint here, whereas RpcInfoSync.type is an int.
        /// </summary>
        public uint type;
        public uint id;
        public string name;
        public int wordID;
    }

    /// <summary>
    /// 说话
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9022)]
    public class RpcSysInfoWords : LightNet.CmdOrRpc
    {
        public uint[] playerIDs;
        public string[] names;
        public int wordID;
        public int param;
    }

    /// <summary>
    /// 语音
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9023)]
    public class RpcVoiceData : CmdVoiceChat
	{
	}

    /// <summary>
    /// 想要语音聊天
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9024)]
    public class RpcWantVoiceChat : LightNet.CmdOrRpc
    {
        public bool isAllow;
    }

    /// <summary>
    /// 语音聊天状态
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9025)]
    public class RpcVoiceChatStatus : LightNet.CmdOrRpc
    {
        public uint roldID;
    }

    /// <summary>
    /// 上线确认
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9026)]
    public class RpcLoginUdpConfirmed : LightNet.UdpCmdOrRpc
    {
    }

    /// <summary>
    /// 击杀表现
    /// </summary>
    [Serializable, Protocal(ProtocalKind.Binary), MessageID(9027)]
    public class RpcKiller : LightNet.CmdOrRpc
    {
        public uint killer;
    }

    #endregion



    #region 与网关对应接口

    /// <summary>
    /// 密码登录
    /// </summary>
    [Serializable, MessageID(50001)]
    public class PlatformRequestPasswordLogin : HttpRequestBase<PlatformResponseLogin>
    {
        /// <summary>
        /// String and string are the same type in C#, so the mixed spelling across these gateway
        /// classes has no effect on the fields.
        /// </summary>
        public String accountName;
        public String password;
    }

    /// <summary>
    /// 自动登录
    /// </summary>
    [Serializable, MessageID(50002)]
    public class PlatformRequestAutoLogin : HttpRequestBase<PlatformResponseLogin>
    {
        public String accountName;
        public String loginKey;
    }

    /// <summary>
    /// 手机登录
    /// </summary>
    [Serializable, MessageID(50003)]
    public class PlatformRequestPhoneLogin : HttpRequestBase<PlatformResponseLogin>
    {
        public String phone;
        public String phoneAuthCode;
        public String newPassword;
    }

    /// <summary>
    /// 手机账号绑定
    /// </summary>
    [Serializable, MessageID(50004)]
    public class PlatformRequestBind : HttpRequestBase<PlatformResponseLogin>
    {
        public string openID;
        public int pfID;
        public String phone;
        public String phoneAuthCode;
        public String password;
    }

    /// <summary>
    /// 游客绑定
    /// </summary>
    [Serializable, MessageID(50005)]
    public class PlatformRequestTouristBind : HttpRequestBase<PlatformResponseLogin>
    {
        public string openID;
        public string openkey;
        public int pfID;
        public string deviceID;
    }

    /// <summary>
    /// 登录返回
    /// </summary>
    [Serializable]
    public class PlatformResponseLogin : HttpResponseBase
    {
        /// <summary>
        /// Shared response for the three login requests and both bind requests, each of which names
        /// it as its type argument.
        /// </summary>
        public String accountName;
        public String openID;
        public String openKey;
        public String loginKey;
        public String phone; 
    }

    /// <summary>
    /// 发送手机验证码
    /// </summary>
    [Serializable, MessageID(50010)]
    public class PlatformRequestPhoneAuthCode : HttpRequestBase<HttpResponseBase>
    {
        /// <summary>
        /// Only this request expects the bare HttpResponseBase, so its reply adds no fields beyond
        /// that base.
        /// </summary>
        public String phone;
        public int reason;
    }

    /// <summary>
    /// 重设密码
    /// </summary>
    [Serializable, MessageID(50011)]
    public class PlatformRequestResetPassword : HttpRequestBase<PlatformResponseResetPassword>
    {
        public String newPassword;
        public String phone;
        public String phoneAuthCode;
    }

    /// <summary>
    /// 重设密码返回
    /// </summary>
    [Serializable]
    public class PlatformResponseResetPassword : HttpResponseBase
    {
        /// <summary>
        /// Returns accountName and loginKey, the same two fields that PlatformRequestAutoLogin
        /// sends.
        /// </summary>
        public String accountName;
        public String loginKey;
    }
    #endregion
}

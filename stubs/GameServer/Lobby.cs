// Stands in for the game's server: dynamic settings, notice, share info, per-account storage flags,
// voice chat and the reports the client sends (events, device info, IP and area, advice).
using System.Linq;
using GameMessages;

namespace GameServer
{
    public partial class LobbyServer
    {
        const int ShareRewardLimit = 50;
        public HttpResponseSettings Settings;
        public HttpResponseNotice Notice = new HttpResponseNotice
        {
            notice = "Welcome to the snake arena!", contact1 = "QQ group: 10001", contact2 = "support@localhost"
        };

        object Handle(HttpRequestSettings r, Account me)
        {
            return Settings;
        }

        object Handle(HttpRequestNotice r, Account me)
        {
            return Notice;
        }

        /// <summary>No share reward is ever claimed (the client sends no claim).</summary>
        object Handle(HttpRequestShareInfo r, Account me)
        {
            return new HttpResponseShareInfo { allCanGetShareReward = ShareRewardLimit, newDiamonds = me.diamonds };
        }

        object Handle(HttpRequestSetStorage r, Account me)
        {
            if (string.IsNullOrEmpty(r.field))
                throw new LobbyError(Err.EmptyText, "empty field");
            me.storage[r.field] = r.value;
            return new HttpResponseBase();
        }

        /// <summary>An unset field answers an empty value.</summary>
        object Handle(HttpRequestGetStorage r, Account me)
        {
            return new HttpResponseGetStorage { values = (r.fields ?? new string[0]).Select(f => f != null && me.storage.TryGetValue(f, out string v) ? v : "").ToArray() };
        }

        object Handle(HttpRequestVoiceChat r, Account me)
        {
            if (me.gold < Settings.voiceChatCostCoin)
                throw new LobbyError(Err.NotEnoughMoney, "cannot pay for voice chat");
            me.gold -= Settings.voiceChatCostCoin;
            return new HttpResponseBase();
        }

        object Handle(HttpRequestSaveIpAndArea r, Account me)
        {
            me.ip = string.IsNullOrEmpty(r.IP) ? m_IP : r.IP;
            me.area = r.area ?? "";
            return new HttpResponseBase();
        }

        object Handle(HttpRequestSubmitAdvice r, Account me)
        {
            if (string.IsNullOrEmpty(r.advice))
                throw new LobbyError(Err.EmptyText, "empty advice");
            Write("advice from " + me.accountName + ": " + r.advice);
            return new HttpResponseBase();
        }

        // Kept in Received<T>() only.
        object Handle(HttpRequestReportEvent r, Account me)
        {
            return new HttpResponseBase();
        }

        object Handle(HttpRequestUploadClientAndDeviceInfo r, Account me)
        {
            return new HttpResponseBase();
        }
    }
}

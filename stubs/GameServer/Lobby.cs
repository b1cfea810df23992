// Stands in for the game's server: dynamic settings, notice, share rewards, per-account storage flags,
// heartbeat, module status, voice chat and the reports the client sends (events, device info, IP and area, advice).
using System;
using System.Collections.Generic;
using System.Linq;
using GameMessages;

namespace GameServer
{
    public partial class LobbyServer
    {
        const int ShareReward = 10, ShareRewardLimit = 50;
        /// <summary>The settings reply (its areaIPs is AreaIPs when answered).</summary>
        public HttpResponseSettings Settings;
        public HttpResponseNotice Notice = new HttpResponseNotice
        {
            notice = "Welcome to the snake arena!", contact1 = "QQ group: 10001", contact2 = "support@localhost"
        };

        object Handle(HttpRequestSettings r, Account me)
        {
            Settings.areaIPs = AreaIPs;
            return Settings;
        }

        object Handle(HttpRequestNotice r, Account me)
        {
            return Notice;
        }

        /// <summary>Modules 1 sharing, 2 exchange, 3 photos, 4 account: status 1 when on.</summary>
        object Handle(HttpRequestModuleStatus r, Account me)
        {
            return new HttpResponseModuleStatus
            {
                module = new[] { 1, 2, 3, 4 },
                status = new[] { Settings.enableSharing, Settings.enableExchange, !Settings.disablePhoto, !Settings.disableAccount }.Select(b => b ? 1 : 0).ToArray()
            };
        }

        object Handle(HttpRequestShareInfo r, Account me)
        {
            return new HttpResponseShareInfo
            {
                todayGetShareReward = me.shareDay == Today ? me.shareToday : 0, allCanGetShareReward = ShareRewardLimit,
                allGetShareReward = me.shareTotal, newDiamonds = me.diamonds
            };
        }

        /// <summary>Diamonds for a player brought in by sharing, named by account and phone; once each, up to the limit.</summary>
        object Handle(HttpRequestReGetShareReward r, Account me)
        {
            Account other = Find(a => a.accountName == r.otherAccount);
            if (other == null || other == me)
                throw new LobbyError(Err.UnknownAccount, "no other account " + r.otherAccount);
            if (other.phone == null || other.phone != r.otherPhone)
                throw new LobbyError(Err.BadPhone, "not that account's phone");
            if (me.shareTotal + ShareReward > ShareRewardLimit || !me.shareClaims.Add(other.roleID))
                throw new LobbyError(Err.Claimed, "share reward claimed");
            if (me.shareDay != Today)
            {
                me.shareDay = Today;
                me.shareToday = 0;
            }
            me.shareToday += ShareReward;
            me.shareTotal += ShareReward;
            me.diamonds += ShareReward;
            return new HttpResponseReGetShareReward();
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
        object Handle(HttpRequestHeartbeat r, Account me)
        {
            return new HttpResponseBase();
        }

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

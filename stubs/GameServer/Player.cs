// Stands in for the game's server: player info, currencies, the skin store, ranks, rewards, exchange codes and the start of a match.
using System;
using System.Collections.Generic;
using System.Linq;
using GameMessages;

namespace GameServer
{
    using SkinInfo = GameMessages.SkinInfo;

    public partial class LobbyServer
    {
        const int MaxGrade = 4, GameRewardCoins = 20;
        /// <summary>Areas handed out by settings and StartGame: the match server's loopback ports.</summary>
        readonly AreaIP[] m_AreaIPs;
        /// <summary>The skin store; expiredTime is the seconds a bought skin lasts, -1 for ever.</summary>
        public List<SkinStoreItemInfo> Store;
        /// <summary>The exchange codes and what each pays.</summary>
        public Dictionary<string, HttpResponseExchangeRewards> ExchangeCodes;

        static readonly Func<Account, long> ByGrade = a => (long)a.grade << 32 | (uint)a.trophyCount;
        static readonly Func<Account, long> ByTrophies = a => a.trophyCount;
        static readonly Func<Account, long> ByScore = a => a.historyScore;
        static readonly Func<Account, long> ByKills = a => a.killCount;

        static int Today
        {
            get { return Now - Now % 86400; }
        }

        int RankOf(Account a, Func<Account, long> key)
        {
            return 1 + m_Roles.Values.Count(x => key(x) > key(a));
        }

        static PlayerPublicInfo Public(Account a)
        {
            return new PlayerPublicInfo { accountName = a.accountName, ip = a.ip, iconURL = a.iconURL, sex = a.sex, age = a.age, grade = a.grade, area = a.area };
        }

        /// <summary>Drops skins whose time is up; the current skin falls back to the first one.</summary>
        static void ExpireSkins(Account a)
        {
            int now = Now;
            a.skins.RemoveAll(s => s.expiredTimeStamp > 0 && s.expiredTimeStamp <= now);
            if (!a.skins.Any(s => s.skinID == a.currentSkin))
                a.currentSkin = a.skins[0].skinID;
        }

        object Handle(HttpRequestPlayerInfo r, Account me)
        {
            Account a = r.requestRoleID == 0 ? me : Role(r.requestRoleID);
            ExpireSkins(a);
            SkinInfo[] skins = a.skins.Select(s => new SkinInfo { skinID = s.skinID, expiredTimeStamp = s.expiredTimeStamp }).ToArray();
            return new HttpResponsePlayerInfo
            {
                publicInfo = Public(a), phone = a == me ? a.phone : null, gold = a.gold, diamonds = a.diamonds, coupons = a.coupons,
                gradeRank = RankOf(a, ByGrade), trophyCount = a.trophyCount, trophyRank = RankOf(a, ByTrophies),
                historyScore = a.historyScore, scoreRank = RankOf(a, ByScore), killCount = a.killCount, killRank = RankOf(a, ByKills),
                maxContinueKill = a.maxContinueKill, championCount = a.championCount, serverOverDayTimeStamp = Today, isInGame = a.pendingGame,
                skinsOwned = skins, currentSkin = skins.First(s => s.skinID == a.currentSkin),
                followNum = a.follows.Count, fansNum = Fans(a).Count(), flowerTotalNum = a.flowers.Values.Sum(), flowerSenderNum = a.flowers.Count
            };
        }

        object Handle(HttpRequestSkinStore r, Account me)
        {
            return new HttpResponseSkinStore { skins = Store.ToArray() };
        }

        object Handle(HttpRequestBuySkin r, Account me)
        {
            int now = Now;
            SkinStoreItemInfo item = Store.FirstOrDefault(s => s.skinID == r.skinID);
            if (item == null || (item.sellStartTimeStamp > 0 && now < item.sellStartTimeStamp) || (item.sellEndTimeStamp > 0 && now > item.sellEndTimeStamp))
                throw new LobbyError(Err.NotForSale, "skin " + r.skinID + " not on sale");
            ExpireSkins(me);
            if (me.skins.Any(s => s.skinID == r.skinID))
                throw new LobbyError(Err.SkinOwned, "skin " + r.skinID + " owned");
            if (me.gold < item.costCoin || me.diamonds < item.costDiamond || me.coupons < item.costCoupon)
                throw new LobbyError(Err.NotEnoughMoney, "cannot pay for skin " + r.skinID);
            me.gold -= item.costCoin;
            me.diamonds -= item.costDiamond;
            me.coupons -= item.costCoupon;
            var skin = new SkinInfo { skinID = r.skinID, expiredTimeStamp = item.expiredTime > 0 ? now + item.expiredTime : -1 };
            me.skins.Add(skin);
            return new HttpResponseBuySkin { skin = skin };
        }

        object Handle(HttpRequestChangeSkin r, Account me)
        {
            ExpireSkins(me);
            if (!me.skins.Any(s => s.skinID == r.skinID))
                throw new LobbyError(Err.SkinNotOwned, "skin " + r.skinID + " not owned");
            me.currentSkin = r.skinID;
            return new HttpResponseChangeSkin { skinID = r.skinID };
        }

        /// <summary>Level ranks order by grade then trophies (param1 grade, param2 trophies); other types by score (param2 kills). startID..endID count from 0, both included.</summary>
        object Handle(HttpRequestRanks r, Account me)
        {
            bool level = r.rankType == (int)RankType.Level;
            Func<Account, long> key = level ? ByGrade : ByScore;
            List<Account> list = m_Roles.Values.OrderByDescending(key).ThenBy(a => a.roleID).Skip(Math.Max(0, r.startID))
                .Take(Math.Max(r.endID - Math.Max(0, r.startID) + 1, r.num)).ToList();
            return new HttpResponseRanks
            {
                names = list.Select(a => a.accountName).ToArray(), icons = list.Select(a => a.iconURL).ToArray(),
                roleID = list.Select(a => a.roleID).ToArray(), sex = list.Select(a => a.sex).ToArray(),
                param1 = list.Select(a => level ? a.grade : a.historyScore).ToArray(),
                param2 = list.Select(a => level ? a.trophyCount : a.killCount).ToArray(), selfRank = RankOf(me, key)
            };
        }

        /// <summary>Watching another player (followID without join) earns no reward; playing does.</summary>
        object Handle(HttpRequestStartGame r, Account me)
        {
            if (r.followID != 0)
                Role(r.followID);
            me.gameAuthKey = Token();
            me.pendingGame = r.followID == 0 || r.join;
            return new HttpResponseStartGame { gameAuthKey = me.gameAuthKey, time = (uint)Now, followID = r.followID, areaIPs = m_AreaIPs };
        }

        /// <summary>Pays a played game once: coins and a trophy; every third trophy is a grade.</summary>
        object Handle(HttpRequestGameRewards r, Account me)
        {
            if (!me.pendingGame)
                throw new LobbyError(Err.NoGame, "no game to reward");
            me.pendingGame = false;
            me.gold += GameRewardCoins;
            me.trophyCount++;
            me.grade = Math.Max(me.grade, Math.Min(MaxGrade, 1 + me.trophyCount / 3));
            return new HttpResponseGameRewards { rewardCoins = GameRewardCoins, newGrade = me.grade };
        }

        /// <summary>Keeps a match's best score and kill streak as the records of the player of a gameAuthKey where they beat them.</summary>
        public void KeepRecords(string gameAuthKey, int score, int continueKill)
        {
            lock (m_Lock)
            {
                Account a = FindByGameAuthKey(gameAuthKey);
                if (a == null)
                    return;
                a.historyScore = Math.Max(a.historyScore, score);
                a.maxContinueKill = Math.Max(a.maxContinueKill, continueKill);
                SaveState();
            }
        }

        /// <summary>The season summary is valid (and pays by trophy rank) once per account.</summary>
        object Handle(HttpRequestGradeSummaryRank r, Account me)
        {
            int rank = RankOf(me, ByTrophies);
            var rsp = new HttpResponseGradeSummaryRank
            {
                newSeasonStartTime = DateTime.UtcNow.ToString("yyyy-MM-01"), lastSeasonRank = rank, newSeasonRank = rank, cupNum = me.trophyCount
            };
            if (!me.gradeSummarySeen)
            {
                me.gradeSummarySeen = true;
                rsp.isValid = 1;
                rsp.rewardCoin = rank == 1 ? 100 : 50;
                rsp.rewardDiamond = rank == 1 ? 10 : 0;
                me.gold += rsp.rewardCoin;
                me.diamonds += rsp.rewardDiamond;
            }
            return rsp;
        }

        /// <summary>A code of ExchangeCodes pays its rewards once per account.</summary>
        object Handle(HttpRequestExchangeRewards r, Account me)
        {
            HttpResponseExchangeRewards rewards;
            if (r.exchangeCode == null || !ExchangeCodes.TryGetValue(r.exchangeCode, out rewards))
                throw new LobbyError(Err.BadExchangeCode, "no code " + r.exchangeCode);
            if (!me.exchanged.Add(r.exchangeCode))
                throw new LobbyError(Err.Claimed, "code " + r.exchangeCode + " used");
            me.gold += rewards.rewardCoin;
            me.diamonds += rewards.rewardDiamond;
            me.coupons += rewards.rewardCoupon;
            return rewards;
        }
    }
}

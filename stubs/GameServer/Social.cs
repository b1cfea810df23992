// Stands in for the game's server: follows and fans, account search, relation counts and flowers.
using System;
using System.Collections.Generic;
using System.Linq;
using GameMessages;

namespace GameServer
{
    public partial class LobbyServer
    {
        const int OnlineSeconds = 120;
        /// <summary>Told of each flower sent (receiver, sender, sender's name), e.g. MatchServer.Flower for a receiver in a match.</summary>
        public Action<uint, uint, string> FlowerSent;

        IEnumerable<Account> Fans(Account a)
        {
            return m_Roles.Values.Where(x => x.follows.Contains(a.roleID));
        }

        /// <summary>startID..endID count from 1, both included (a start below 1 counts as 1).</summary>
        static List<T> Page<T>(IEnumerable<T> items, int startID, int endID)
        {
            int start = Math.Max(startID, 1);
            return items.Skip(start - 1).Take(Math.Max(0, endID - start + 1)).ToList();
        }

        /// <summary>status is 1 while the player was seen lately; lastestStatus is 1 for a fan not yet listed.</summary>
        HttpResponseFollowDetails Details(List<Account> list, Account me)
        {
            int now = Now;
            return new HttpResponseFollowDetails
            {
                names = list.Select(a => a.accountName).ToArray(), icons = list.Select(a => a.iconURL).ToArray(),
                roleID = list.Select(a => a.roleID).ToArray(), grade = list.Select(a => a.grade).ToArray(),
                status = list.Select(a => now - a.lastSeen < OnlineSeconds ? 1 : 0).ToArray(),
                lastestStatus = list.Select(a => me.newFans.Contains(a.roleID) ? 1 : 0).ToArray(),
                sex = list.Select(a => a.sex).ToArray(), ips = list.Select(a => a.ip).ToArray(), areas = list.Select(a => a.area).ToArray()
            };
        }

        object Handle(HttpRequestFollowList r, Account me)
        {
            return new HttpResponseFollowList
            {
                followIDs = me.follows.ToArray(), friendIDs = me.follows.Where(id => Role(id).follows.Contains(me.roleID)).ToArray()
            };
        }

        object Handle(HttpRequestFollowDetails r, Account me)
        {
            bool fans = r.followType == (int)FollowType.FANS;
            IEnumerable<Account> all = fans ? Fans(me) : r.followType == (int)FollowType.FOLLOW ? me.follows.Select(Role) : Enumerable.Empty<Account>();
            List<Account> list = Page(all.OrderBy(a => a.roleID), r.startID, r.endID);
            HttpResponseFollowDetails rsp = Details(list, me);
            if (fans)
                me.newFans.ExceptWith(list.Select(a => a.roleID));
            return rsp;
        }

        object Handle(HttpRequestSearchAccount r, Account me)
        {
            if (string.IsNullOrEmpty(r.searchAccountName))
                throw new LobbyError(Err.EmptyText, "empty search");
            return Details(m_Roles.Values.Where(a => a != me && a.accountName.IndexOf(r.searchAccountName, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(a => a.roleID).Take(20).ToList(), me);
        }

        object Handle(HttpRequestFollow r, Account me)
        {
            if (r.followRoleID == me.roleID)
                throw new LobbyError(Err.SelfTarget, "cannot follow oneself");
            Account other = Role(r.followRoleID);
            if (me.follows.Add(other.roleID))
                other.newFans.Add(me.roleID);
            return new HttpResponseFollow { friend = other.follows.Contains(me.roleID) };
        }

        object Handle(HttpRequestCancelFollow r, Account me)
        {
            if (me.follows.Remove(r.followRoleID))
                Role(r.followRoleID).newFans.Remove(me.roleID);
            return new HttpResponseBase();
        }

        object Handle(HttpRequestRelationCount r, Account me)
        {
            Account a = r.requestRoleID == 0 ? me : Role(r.requestRoleID);
            return new HttpResponseRelationCount
            {
                followNum = a.follows.Count, fansNum = Fans(a).Count(), flowerTotalNum = a.flowers.Values.Sum(), flowerSenderNum = a.flowers.Count
            };
        }

        object Handle(HttpRequestSendFlower r, Account me)
        {
            Account other = Role(r.receiverRoleID);
            if (other == me)
                throw new LobbyError(Err.SelfTarget, "cannot send oneself flowers");
            if (me.gold < Settings.flowerCostCoin)
                throw new LobbyError(Err.NotEnoughMoney, "cannot pay for a flower");
            me.gold -= Settings.flowerCostCoin;
            int n;
            other.flowers.TryGetValue(me.roleID, out n);
            other.flowers[me.roleID] = n + 1;
            if (FlowerSent != null)
                FlowerSent(other.roleID, me.roleID, me.accountName);
            return new HttpResponseBase();
        }

        /// <summary>Senders by flowers given, most first; startID..endID as in Page.</summary>
        object Handle(HttpRequestFlowerDetails r, Account me)
        {
            Account a = r.requestRoleID == 0 ? me : Role(r.requestRoleID);
            var list = Page(a.flowers.OrderByDescending(f => f.Value).ThenBy(f => f.Key), r.startID, r.endID);
            return new HttpResponseFlowerDetails
            {
                publicInfo = list.Select(f => Public(Role(f.Key))).ToArray(), roleID = list.Select(f => f.Key).ToArray(), flowerNum = list.Select(f => f.Value).ToArray()
            };
        }
    }
}

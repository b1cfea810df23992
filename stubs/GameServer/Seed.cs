// Stands in for the game's server data: its settings, the skin store, exchange codes and a few other players
// (Alice, Bob, Carol) with photos, follows and flowers.
using System;
using System.Collections.Generic;
using GameMessages;

namespace GameServer
{
    using SkinInfo = GameMessages.SkinInfo;

    public partial class LobbyServer
    {
        /// <summary>A 2x2 PNG for the seeded photos.</summary>
        static readonly byte[] SeedImage = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEklEQVR4nGP438DA0PCfAUIBACnyBf0IfZg1AAAAAElFTkSuQmCC");

        void Seed()
        {
            int now = Now;
            Settings = new HttpResponseSettings
            {
                flowerCostCoin = 10, showDebugInfo = true, enableSharing = true, enableExchange = true, enableInGameReport = true, voiceChatCostCoin = 5, redPointAccountGradeLimit = 2, areaIPs = m_AreaIPs,
                shareInfo = new ShareInfo
                {
                    shareURL = URL + "share", iconURL = URL + "photos/1_icon.jpg", shareTitle = "Snake arena", shareDesc = "Come and play with me!",
                    wechatAppID = "wx0000loopback", wechatAppKey = "loopback-app-key"
                }
            };
            Store = new List<SkinStoreItemInfo>
            {
                new SkinStoreItemInfo { skinID = 2, costCoin = 200, showPriority = 1, expiredTime = -1 },
                new SkinStoreItemInfo { skinID = 3, costDiamond = 20, showPriority = 2, expiredTime = -1, sellStartTimeStamp = now - 3600, sellEndTimeStamp = now + 7 * 86400 },
                new SkinStoreItemInfo { skinID = 4, costCoupon = 5, showPriority = 3, expiredTime = 3 * 86400 },
            };
            ExchangeCodes = new Dictionary<string, HttpResponseExchangeRewards> { ["GUIDE1"] = new HttpResponseExchangeRewards { rewardCoin = 100, rewardDiamond = 10 } };

            Account alice = NewAccount("Alice"), bob = NewAccount("Bob"), carol = NewAccount("Carol");
            alice.passwordHash = Hash("alice123");
            alice.phone = "13800000001";
            bob.passwordHash = Hash("bob123");
            bob.phone = "13800000002";
            carol.deviceID = "seed-device-carol";
            foreach (Account a in new[] { alice, bob, carol })
            {
                a.ip = "127.0.0.1";
                a.lastSeen = now;
            }
            alice.area = "Shenzhen";
            alice.pendingGame = true; // in a match, so her space offers watch and join
            alice.sex = (int)Gender.Female;
            alice.age = 22;
            carol.sex = (int)Gender.Female;
            carol.age = 19;
            bob.age = 30;
            Stats(alice, 3, 9, 5200, 40, 6, 2);
            Stats(bob, 2, 4, 3100, 15, 3, 0);
            Stats(carol, 1, 1, 900, 2, 1, 0);
            alice.skins.Add(new SkinInfo { skinID = 2, expiredTimeStamp = -1 });
            alice.currentSkin = 2;

            alice.iconURL = SeedPhoto(alice, PhotoReviewState.REVIEW_STATE_SUCCESSFUL).iconURL;
            SeedPhoto(alice, PhotoReviewState.REVIEW_STATE_SUCCESSFUL);
            SeedPhoto(alice, PhotoReviewState.REVIEW_STATE_IN_PROGRESS);
            bob.iconURL = SeedPhoto(bob, PhotoReviewState.REVIEW_STATE_SUCCESSFUL).iconURL;
            SeedPhoto(bob, PhotoReviewState.REVIEW_STATE_REJECTED);

            bob.follows.Add(alice.roleID);
            carol.follows.UnionWith(new[] { alice.roleID, bob.roleID });
            alice.follows.Add(carol.roleID);
            alice.flowers[bob.roleID] = 3;
            alice.flowers[carol.roleID] = 1;
            bob.flowers[carol.roleID] = 2;
        }

        Photo SeedPhoto(Account a, PhotoReviewState state)
        {
            return Finish(new Photo { id = m_NextPhoto++, owner = a.roleID, icon = SeedImage, full = SeedImage }, state);
        }

        static void Stats(Account a, int grade, int trophies, int score, int kills, int continueKills, int champion)
        {
            a.grade = grade;
            a.trophyCount = trophies;
            a.historyScore = score;
            a.killCount = kills;
            a.maxContinueKill = continueKills;
            a.championCount = champion;
        }
    }
}

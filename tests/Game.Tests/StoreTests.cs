// Issue 5: the store page through the host's Lobby scene and the server stand-in, then the rules it rests on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameMessages;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static TestScenes;

/// <summary>
/// The constructor does not log in. OpenStore does that inside each test, so
/// Rules_SellWindowAndSortOrder can replace the server's Store before the lobby asks for it.
/// </summary>
public class StoreTests : IDisposable
{
    readonly GameServer.LobbyServer m_Server;

    public StoreTests()
    {
        Reset();
        m_Server = Server();
    }

    public void Dispose()
    {
        Reset();
        m_Server.Stop();
    }

    static void Click(GameObject go)
    {
        // Every IPointerClickHandler on the object is called directly with blank event data, with
        // no raycast or event system involved.
        foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData());
    }

    /// <summary>Logs in through Loading, opens the store from the lobby and waits for its three items.</summary>
    List<StoreSkinItem> OpenStore()
    {
        StartGame(m_Server);
        Click(Find("Lobby/Main/Store"));
        // The wait covers both the three rows and the stored store info, so later reads of either
        // find them filled.
        RunUntil(() => Items().Count == 3 && LocalPlayerDatabase.SkinStoreInfo != null);
        return Items();
    }

    static List<StoreSkinItem> Items()
    {
        // Every child under Content is assumed to carry a StoreSkinItem.
        return Children("Lobby/Store/Skins/Content").Select(c => c.GetComponent<StoreSkinItem>()).ToList();
    }

    /// <summary>
    /// First throws if no row shows that name.
    /// </summary>
    static StoreSkinItem Item(string name) { return Items().First(i => i.m_SkinName.text == name); }

    static string State(StoreSkinItem i)
    {
        // When several state objects are active, the first match in the order using, owned, buy
        // wins.
        return i.m_UsingState.activeSelf ? "using" : i.m_OwnedState.activeSelf ? "owned" : i.m_BuyState.activeSelf ? "buy" : "none";
    }

    static string Cost(StoreSkinItem i)
    {
        // The result is the cost text followed by the currency icon's sprite name, for example
        // "200 Coin".
        return i.m_CostNum.GetComponentInChildren<Text>().text + " " + i.m_CostNum.GetComponentInChildren<Image>().sprite.name;
    }

    /// <summary>
    /// The account is looked up on each use, so it reflects server changes made after login.
    /// </summary>
    GameServer.Account Me { get { return m_Server.FindAccount(LocalPlayerDatabase.LoginInfo.accountName); } }

    [Fact]
    public void Job1_OpeningListsSkinsOnSaleWithPricesStatesAndBalances()
    {
        var items = OpenStore();
        Assert.Single(m_Server.Received<HttpRequestSkinStore>());
        Assert.Equal(new[] { "Ocean", "Rainbow", "Night" }, items.Select(i => i.m_SkinName.text));
        // Each skin is priced in a different currency: coins, diamonds and coupons.
        Assert.Equal(new[] { "200 Coin", "20 Diamond", "5 Coupon" }, items.Select(Cost));
        Assert.All(items, i => Assert.Equal("buy", State(i)));
        Assert.Equal(new[] { Me.gold, Me.diamonds, Me.coupons }.Select(n => n.ToString()), new[] { "Coins", "Diamonds", "Coupons" }.Select(n => TextOf("Lobby/Store/" + n)));
    }

    [Fact]
    public void Job2_BuyingAsksConfirmsPaysAndShowsOwned()
    {
        var ocean = OpenStore()[0];
        int gold = Me.gold;
        // The first child of the buy state holds the buy button's click handler.
        Click(ocean.m_BuyState.transform.GetChild(0).gameObject);
        Assert.True(Find("Lobby/BuyConfirm").activeSelf);
        Assert.Equal("Ocean", TextOf("Lobby/BuyConfirm/Name"));
        Assert.Equal("200", TextOf("Lobby/BuyConfirm/Cost/Num"));
        Click(Find("Lobby/BuyConfirm/Confirm"));
        RunUntil(() => !Find("Lobby/BuyConfirm").activeSelf);
        // After the dialog closes, one more frame lets the coin label and the item state redraw.
        PlayerLoop.RunFrame();
        Assert.Equal(gold - 200, Me.gold);
        Assert.Equal((gold - 200).ToString(), TextOf("Lobby/Store/Coins"));
        Assert.Equal("owned", State(Item("Ocean")));
        Assert.Equal("You bought Ocean", TextOf("Lobby/Tips"));
    }

    [Fact]
    public void Job3_UsingAnOwnedSkinChangesItOnTheServerMovesTheHighlightAndGoesIntoTheNextLogin()
    {
        OpenStore();
        // The skin is granted on the server only. RefreshPlayerInfo is what brings it to the
        // client. An expiry of −1 gives no countdown.
        Me.skins.Add(new GameMessages.SkinInfo { skinID = 2, expiredTimeStamp = -1 });
        LocalPlayerDatabase.RefreshPlayerInfo();
        RunUntil(() => State(Item("Ocean")) == "owned");
        // Owning a skin does not highlight it; only selecting or using one does.
        Assert.All(Items(), i => Assert.False(i.m_Hightlight.activeSelf));
        Click(Item("Ocean").m_OwnedState.transform.GetChild(0).gameObject);
        RunUntil(() => State(Item("Ocean")) == "using");
        Assert.Equal(2, Me.currentSkin);
        Assert.Equal(new[] { true, false, false }, Items().Select(i => i.m_Hightlight.activeSelf));

        // The match's login as EnterMainGame builds it once connected (the connection itself is the match server's part).
        var go = new GameObject("Enter");
        go.SetActive(false);
        var enter = go.AddComponent<EnterMainGame>();
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(EnterMainGame).GetField("_gameStart", flags).SetValue(enter, new HttpResponseStartGame());
        typeof(EnterMainGame).GetField("_areaIP", flags).SetValue(enter, new AreaIP());
        enter.OnConnected();
        // The login the match builds carries the skin now current on the server, 2.
        Assert.Equal(2, ((CmdLogin)typeof(EnterMainGame).GetField("_login", flags).GetValue(enter)).skinID);
    }

    [Fact]
    public void Job4_AnOwnedExpiringSkinCountsDown()
    {
        OpenStore();
        var night = Item("Night");
        Click(night.m_BuyState.transform.GetChild(0).gameObject);
        Click(Find("Lobby/BuyConfirm/Confirm"));
        RunUntil(() => State(Item("Night")) == "owned");
        var time = Item("Night").m_ExpiredTime;
        Assert.True(time.activeSelf);
        var first = time.GetComponentInChildren<Text>().text;
        // A skin just bought that lasts 72 hours shows 72:00:00 or slightly less, so either 71 or
        // 72 hours passes the pattern.
        Assert.Matches("^7[12]:[0-5][0-9]:[0-5][0-9]$", first);
        // Moving server time 2 seconds ahead and running frames must change the countdown text.
        UtcTimeStamp.ServerTimeStamp = UtcTimeStamp.Seconds + 2;
        PlayerLoop.RunFrames(31);
        Assert.NotEqual(first, time.GetComponentInChildren<Text>().text);
        // Ocean is not owned, so its expiry field stays hidden.
        Assert.False(Item("Ocean").m_ExpiredTime.activeSelf);
    }

    [Fact]
    public void Job5_TheSelectedItemsPreviewAnimatesOthersStayStill()
    {
        var items = OpenStore();
        var preview = SkinPreview.Inst;
        var body = preview.m_SlitherPreview.GetComponent<SlitherBody>();
        Click(items[1].gameObject);
        PlayerLoop.RunFrame();
        // The selected row's preview texture becomes the camera's target, and the body takes that
        // row's skin id, 3.
        Assert.Same(items[1].m_Preview.texture, preview.m_Camera.targetTexture);
        Assert.Equal(3, body.m_SkinID);
        var before = body.Points.ToArray();
        PlayerLoop.RunFrames(3);
        // The body's points change over three frames, which shows the preview is animated.
        Assert.NotEqual(before, body.Points.ToArray());
        // The target texture is 160 pixels wide and the camera aspect is 1, so the preview is
        // square.
        Assert.True(preview.m_Camera.targetTexture.width == 160 && preview.m_Camera.aspect == 1f);
        Click(items[2].gameObject);
        PlayerLoop.RunFrame();
        Assert.Same(items[2].m_Preview.texture, preview.m_Camera.targetTexture);
        Assert.Equal(new[] { false, false, true }, items.Select(i => i.m_Hightlight.activeSelf));
    }

    [Fact]
    public void Rules_SellWindowAndSortOrder()
    {
        int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Skin 1 starts selling in an hour and skin 5 stopped an hour ago, so both are left out.
        // Skin 3 is inside its window, and skins 2 and 4 have none.
        m_Server.Store = new List<SkinStoreItemInfo>
        {
            new SkinStoreItemInfo { skinID = 2, costCoin = 1, showPriority = 2 },
            new SkinStoreItemInfo { skinID = 3, costCoin = 1, showPriority = 1, sellStartTimeStamp = now - 60, sellEndTimeStamp = now + 60 },
            new SkinStoreItemInfo { skinID = 4, costCoin = 1, showPriority = 1 },
            new SkinStoreItemInfo { skinID = 1, costCoin = 1, showPriority = 0, sellStartTimeStamp = now + 3600 },
            new SkinStoreItemInfo { skinID = 5, costCoin = 1, showPriority = 0, sellEndTimeStamp = now - 3600 },
        };
        // Worked order: priority 1 comes first, with 4 before 3 by descending id, then priority 2
        // with skin 2. That gives Night, Rainbow, Ocean.
        var items = OpenStore();
        // Show priority ascending; equal priorities by skin id descending, as StoreSkinUI's comparer sorts.
        Assert.Equal(new[] { "Night", "Rainbow", "Ocean" }, items.Select(i => i.m_SkinName.text));
    }

    [Fact]
    public void Rules_ACloneKeepsItsButtonCallsPointedAtItsOwnItem()
    {
        foreach (var item in OpenStore())
        {
            // Each clone's buy button must open the confirmation with that clone's own name.
            // Cancel closes the dialog before the next row is tried.
            Click(item.m_BuyState.transform.GetChild(0).gameObject);
            Assert.Equal(item.m_SkinName.text, TextOf("Lobby/BuyConfirm/Name"));
            Click(Find("Lobby/BuyConfirm/Cancel"));
        }
    }

    [Theory]
    [InlineData(0, "Coin")]
    [InlineData(1, "Diamond")]
    [InlineData(2, "Coupon")]
    public void Rules_TooLittleMoneyNamesTheCurrency(int index, string currency)
    {
        var items = OpenStore();
        var info = LocalPlayerDatabase.PlayerInfo;
        // Each balance is one short of its price: 199 < 200, 19 < 20 and 4 < 5. Only the client's
        // copy is changed, so the refusal happens locally without a buy request.
        info.gold = 199;
        info.diamonds = 19;
        info.coupons = 4;
        Click(items[index].m_BuyState.transform.GetChild(0).gameObject);
        Assert.Equal("Not enough " + currency, TextOf("Lobby/Tips"));
        Assert.False(Find("Lobby/BuyConfirm").activeSelf);
        Assert.Empty(m_Server.Received<HttpRequestBuySkin>());
    }
}

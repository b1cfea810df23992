// Issue 5: the store page through the host's Lobby scene and the server stand-in, then the rules it rests on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GameMessages;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StoreTests : IDisposable
{
    readonly GameServer.LobbyServer m_Server = new GameServer.LobbyServer(0);
    readonly string m_DataFolder = Application.dataFolder, m_ServerUrl = Program.ServerUrl;

    public StoreTests()
    {
        Reset();
        Application.dataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N"));
        m_Server.Log = System.IO.TextWriter.Null;
        m_Server.Start();
        Program.ServerUrl = m_Server.URL;
        SceneBuilders.RegisterAll();
    }

    public void Dispose()
    {
        Reset();
        m_Server.Stop();
        Application.dataFolder = m_DataFolder;
        Program.ServerUrl = m_ServerUrl;
    }

    /// <summary>Every object gone, the kept managers too (a busy GameHttpManager would hold the next login), and no player.</summary>
    static void Reset()
    {
        SceneManager.RegisterBuilder("Empty", () => { });
        SceneManager.LoadScene("Empty");
        foreach (var go in PlayerLoop.Roots) UnityEngine.Object.Destroy(go);
        PlayerLoop.RunFrame();
        LocalPlayerDatabase.LoginInfo = null;
        LocalPlayerDatabase.PlayerInfo = null;
        LocalPlayerDatabase.SkinStoreInfo = null;
        BuySkinConfirmUI.Info = null;
        BuySkinConfirmUI.OnConfirmed = null;
    }

    static void RunUntil(Func<bool> done, string what)
    {
        for (var end = DateTime.Now.AddSeconds(10); !done(); Thread.Sleep(2))
        {
            Assert.True(DateTime.Now < end, "timed out waiting for " + what + " in " + SceneManager.GetActiveScene().name);
            PlayerLoop.RunFrame();
        }
    }

    static GameObject Find(string path)
    {
        var parts = path.Split('/');
        var go = PlayerLoop.Roots.First(r => r.name == parts[0] && r.activeSelf);
        foreach (var p in parts.Skip(1))
            go = Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject).First(c => c.name == p);
        return go;
    }

    static void Click(GameObject go)
    {
        foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData());
    }

    static string Text(string path) { return Find(path).GetComponent<Text>().text; }

    /// <summary>Logs in through Loading, opens the store from the lobby and waits for its items.</summary>
    List<StoreSkinItem> OpenStore(int count = 3)
    {
        SceneManager.LoadScene("Loading");
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby" && LocalPlayerDatabase.PlayerInfo != null, "login");
        PlayerLoop.RunFrame();
        Click(Find("Lobby/Main/Store"));
        RunUntil(() => Items().Count == count && LocalPlayerDatabase.SkinStoreInfo != null, "store");
        return Items();
    }

    static List<StoreSkinItem> Items()
    {
        var content = Find("Lobby/Store/Skins/Content").transform;
        return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<StoreSkinItem>()).ToList();
    }

    static StoreSkinItem Item(string name) { return Items().First(i => i.m_SkinName.text == name); }

    static string State(StoreSkinItem i)
    {
        return i.m_UsingState.activeSelf ? "using" : i.m_OwnedState.activeSelf ? "owned" : i.m_BuyState.activeSelf ? "buy" : "none";
    }

    static string Cost(StoreSkinItem i)
    {
        return i.m_CostNum.GetComponentInChildren<Text>().text + " " + i.m_CostNum.GetComponentInChildren<Image>().sprite.name;
    }

    GameServer.Account Me { get { return m_Server.FindAccount(LocalPlayerDatabase.LoginInfo.accountName); } }

    [Fact]
    public void Job1_OpeningListsSkinsOnSaleWithPricesStatesAndBalances()
    {
        var items = OpenStore();
        Assert.Single(m_Server.Received<HttpRequestSkinStore>());
        Assert.Equal(new[] { "Ocean", "Rainbow", "Night" }, items.Select(i => i.m_SkinName.text));
        Assert.Equal(new[] { "200 Coin", "20 Diamond", "5 Coupon" }, items.Select(Cost));
        Assert.All(items, i => Assert.Equal("buy", State(i)));
        Assert.Equal(new[] { Me.gold, Me.diamonds, Me.coupons }.Select(n => n.ToString()), new[] { "Coins", "Diamonds", "Coupons" }.Select(n => Text("Lobby/Store/" + n)));
    }

    [Fact]
    public void Job2_BuyingAsksConfirmsPaysAndShowsOwned()
    {
        var ocean = OpenStore()[0];
        int gold = Me.gold;
        Click(ocean.m_BuyState.transform.GetChild(0).gameObject);
        Assert.True(Find("Lobby/BuyConfirm").activeSelf);
        Assert.Equal("Ocean", Text("Lobby/BuyConfirm/Name"));
        Assert.Equal("200", Text("Lobby/BuyConfirm/Cost/Num"));
        Click(Find("Lobby/BuyConfirm/Confirm"));
        RunUntil(() => !Find("Lobby/BuyConfirm").activeSelf, "purchase");
        PlayerLoop.RunFrame();
        Assert.Equal(gold - 200, Me.gold);
        Assert.Equal((gold - 200).ToString(), Text("Lobby/Store/Coins"));
        Assert.Equal("owned", State(Item("Ocean")));
        Assert.Equal("You bought Ocean", Text("Lobby/Tips"));
    }

    [Fact]
    public void Job3_UsingAnOwnedSkinChangesItOnTheServerMovesTheHighlightAndGoesIntoTheNextLogin()
    {
        OpenStore();
        Me.skins.Add(new GameMessages.SkinInfo { skinID = 2, expiredTimeStamp = -1 });
        LocalPlayerDatabase.RefreshPlayerInfo();
        RunUntil(() => State(Item("Ocean")) == "owned", "owned");
        Assert.All(Items(), i => Assert.False(i.m_Hightlight.activeSelf));
        Click(Item("Ocean").m_OwnedState.transform.GetChild(0).gameObject);
        RunUntil(() => State(Item("Ocean")) == "using", "change");
        Assert.Equal(2, Me.currentSkin);
        Assert.Equal(new[] { true, false, false }, Items().Select(i => i.m_Hightlight.activeSelf));

        // The match's login as EnterMainGame builds it once connected (the connection itself is the match server's part).
        var net = GameNetManager.Inst == null ? new GameObject("Net").AddComponent<GameNetManager>() : null;
        var go = new GameObject("Enter");
        go.SetActive(false);
        var enter = go.AddComponent<EnterMainGame>();
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(EnterMainGame).GetField("_gameStart", flags).SetValue(enter, new HttpResponseStartGame());
        typeof(EnterMainGame).GetField("_areaIP", flags).SetValue(enter, new AreaIP());
        enter.OnConnected();
        Assert.Equal(2, ((CmdLogin)typeof(EnterMainGame).GetField("_login", flags).GetValue(enter)).skinID);
        UnityEngine.Object.Destroy(go);
        if (net != null) UnityEngine.Object.Destroy(net.gameObject);
    }

    [Fact]
    public void Job4_AnOwnedExpiringSkinCountsDown()
    {
        OpenStore();
        var night = Item("Night");
        Click(night.m_BuyState.transform.GetChild(0).gameObject);
        Click(Find("Lobby/BuyConfirm/Confirm"));
        RunUntil(() => State(Item("Night")) == "owned", "purchase");
        var time = Item("Night").m_ExpiredTime;
        Assert.True(time.activeSelf);
        var first = time.GetComponentInChildren<Text>().text;
        Assert.Matches("^7[12]:[0-5][0-9]:[0-5][0-9]$", first);
        UtcTimeStamp.ServerTimeStamp = UtcTimeStamp.Seconds + 2;
        PlayerLoop.RunFrames(31);
        Assert.NotEqual(first, time.GetComponentInChildren<Text>().text);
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
        Assert.Same(items[1].m_Preview.texture, preview.m_Camera.targetTexture);
        Assert.Equal(3, body.m_SkinID);
        var before = body.Points.ToArray();
        PlayerLoop.RunFrames(3);
        Assert.NotEqual(before, body.Points.ToArray());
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
        m_Server.Store = new List<SkinStoreItemInfo>
        {
            new SkinStoreItemInfo { skinID = 2, costCoin = 1, showPriority = 2 },
            new SkinStoreItemInfo { skinID = 3, costCoin = 1, showPriority = 1, sellStartTimeStamp = now - 60, sellEndTimeStamp = now + 60 },
            new SkinStoreItemInfo { skinID = 4, costCoin = 1, showPriority = 1 },
            new SkinStoreItemInfo { skinID = 1, costCoin = 1, showPriority = 0, sellStartTimeStamp = now + 3600 },
            new SkinStoreItemInfo { skinID = 5, costCoin = 1, showPriority = 0, sellEndTimeStamp = now - 3600 },
        };
        var items = OpenStore(3);
        // Show priority ascending; equal priorities by skin id descending, as StoreSkinUI's comparer sorts.
        Assert.Equal(new[] { "Night", "Rainbow", "Ocean" }, items.Select(i => i.m_SkinName.text));
    }

    [Theory]
    [InlineData(0, "Coin")]
    [InlineData(1, "Diamond")]
    [InlineData(2, "Coupon")]
    public void Rules_TooLittleMoneyNamesTheCurrency(int index, string currency)
    {
        var items = OpenStore();
        var info = LocalPlayerDatabase.PlayerInfo;
        info.gold = 199;
        info.diamonds = 19;
        info.coupons = 4;
        Click(items[index].m_BuyState.transform.GetChild(0).gameObject);
        Assert.Equal("Not enough " + currency, Text("Lobby/Tips"));
        Assert.False(Find("Lobby/BuyConfirm").activeSelf);
        Assert.Empty(m_Server.Received<HttpRequestBuySkin>());
    }
}

// Issue 6: player space, photos and social pages in the host's Lobby, logged in through the Loading scene against the server stand-in; then the rules they rest on.
using System;
using System.IO;
using System.Linq;
using GameMessages;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScenes;

/// <summary>
/// xUnit builds a new instance for each test, so the constructor and Dispose run around every test.
/// Each test therefore starts logged in on a fresh server, with a new data folder and no objects
/// left from an earlier test.
/// </summary>
public class SocialTests : IDisposable
{
    /// <summary>
    /// Command output goes to TextWriter.Null, so only the effects of "click" and "type" commands
    /// are seen, never their printed replies.
    /// </summary>
    readonly GameConsole m_Console = new GameConsole(TextWriter.Null);
    readonly GameServer.LobbyServer m_Server;
    /// <summary>
    /// This is the server's own record of the logged-in player, so tests can check server-side
    /// state such as follows and iconURL directly instead of through the UI.
    /// </summary>
    readonly GameServer.Account m_Me;

    public SocialTests()
    {
        Reset();
        m_Server = Server();
        StartGame(m_Server);
        // LoginInfo is only filled once StartGame has run Loading through to the Lobby, so this
        // lookup has to come after it.
        m_Me = m_Server.FindAccount(LocalPlayerDatabase.LoginInfo.accountName);
    }

    /// <summary>
    /// Reset gives the engine a new data folder and deletes this test's temporary one, including
    /// any Pictures folder Job3 made. Clearing ImageFolder stops a later test from picking images
    /// out of a deleted path.
    /// </summary>
    public void Dispose()
    {
        Reset();
        m_Server.Stop();
        AndroidImagePicker.ImageFolder = null;
    }

    /// <summary>
    /// One frame runs after the command so that click handlers have acted before the next
    /// assertion. Anything waiting on an HTTP reply still needs RunUntil.
    /// </summary>
    void Click(string path) { m_Console.Execute("click " + path); PlayerLoop.RunFrame(); }

    uint Id(string name) { return m_Server.FindAccount(name).roleID; }

    [Fact]
    public void Job1_MySpaceShowsStatsRanksCountsInfoAndRegion()
    {
        // Each field is asserted only after the region text has arrived, not straight after the
        // click.
        Click("Lobby/Main/MySpaceButton");
        RunUntil(() => TextOf("Lobby/MySpace/PlayerInfo/Region") == "Shenzhen");
        var info = LocalPlayerDatabase.PlayerInfo;
        Assert.Equal(info.publicInfo.accountName + "'s space", TextOf("Lobby/MySpace/Container/Title"));
        Assert.Equal(info.publicInfo.accountName, TextOf("Lobby/MySpace/PlayerInfo/AccountName"));
        Assert.Equal(info.killRank.ToString(), TextOf("Lobby/MySpace/Container/KillRank"));
        Assert.Equal("Following 0", TextOf("Lobby/MySpace/Container/Follow"));
        Assert.Equal("Fans 0", TextOf("Lobby/MySpace/Container/Fans"));
        Assert.Equal("Bronze", TextOf("Lobby/MySpace/PlayerInfo/Grade/Name"));
        Assert.Equal("Male", TextOf("Lobby/MySpace/PlayerInfo/Sex"));
        Assert.Equal("Age 0", TextOf("Lobby/MySpace/PlayerInfo/Age"));
        Assert.True(Find("Lobby/MySpace/Container/PhotoButton").activeSelf);
        // A tourist at or over the settings' grade limit gets the account red point; photo and account buttons follow the settings.
        Assert.False(Find("Lobby/MySpace/Container/AccountButton/RedPoint").activeSelf);
        // A kill rank of 0 is shown as "Not ranked". Grade 2 together with disablePhoto flips the
        // red point on and the photo button off.
        info.killRank = 0;
        info.publicInfo.grade = 2;
        LocalPlayerDatabase.Settings.disablePhoto = true;
        // Writing to the local fields alone does not refresh the page. OnPlayerInfoChanged plus
        // one frame is what makes the UI redraw.
        LocalPlayerDatabase.OnPlayerInfoChanged();
        PlayerLoop.RunFrame();
        Assert.Equal("Not ranked", TextOf("Lobby/MySpace/Container/KillRank"));
        Assert.True(Find("Lobby/MySpace/Container/AccountButton/RedPoint").activeSelf);
        Assert.False(Find("Lobby/MySpace/Container/PhotoButton").activeSelf);
    }

    [Fact]
    public void Job2_OtherSpaceLoadsThePlayerWithControlsAndOwnIdGoesToMySpace()
    {
        OpenSpace(Id("Alice"));
        RunUntil(() => Find("Lobby/OtherSpace").activeSelf && TextOf("Lobby/OtherSpace/Container/Title") == "Alice's space");
        // The score label carries a "Score " prefix, which is stripped so only the number is
        // compared.
        Assert.Equal("5200", TextOf("Lobby/OtherSpace/Container/HistoryScore").Replace("Score ", ""));
        Assert.Equal("Flowers 4", TextOf("Lobby/OtherSpace/Container/Flowers"));
        Assert.Equal("Fans 2", TextOf("Lobby/OtherSpace/Container/Fans"));
        Assert.Equal("Female", TextOf("Lobby/OtherSpace/PlayerInfo/Sex"));
        // The local player does not follow Alice at the start, so only Follow is shown and
        // CancelFollow is hidden.
        Assert.True(Find("Lobby/OtherSpace/Container/FollowState/Follow").activeSelf);
        Assert.False(Find("Lobby/OtherSpace/Container/FollowState/CancelFollow").activeSelf);
        Assert.True(Find("Lobby/OtherSpace/Container/Flower").activeSelf);
        Assert.True(Find("Lobby/OtherSpace/Container/WatchAndJoin/InGame").activeSelf && !Find("Lobby/OtherSpace/Container/WatchAndJoin/NotInGame").activeSelf);
        // Passing the player's own roleID opens MySpace instead of OtherSpace. This happens inside
        // the click handler, since no frame runs before the asserts.
        OpenSpace(LocalPlayerDatabase.LoginInfo.roleID);
        Assert.True(Find("Lobby/MySpace").activeSelf);
        Assert.False(Find("Lobby/OtherSpace").activeSelf);
    }

    [Fact]
    public void Job3_PhotosAddDeleteSetIconReadOnlyAndMissingSign()
    {
        // The folder sits under the data folder, so Reset removes it together with that folder.
        AndroidImagePicker.ImageFolder = Path.Combine(Application.dataFolder, "Pictures");
        Directory.CreateDirectory(AndroidImagePicker.ImageFolder);
        // A 1200x900 PNG header: the picker stand-in reads the size.
        var png = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 4, 176, 0, 0, 3, 132 }.CopyTo(png, 0);
        File.WriteAllBytes(Path.Combine(AndroidImagePicker.ImageFolder, "a.png"), png);
        Click("Lobby/Main/MySpaceButton");
        Click("Lobby/MySpace/Container/PhotoButton");
        // A non-null PhotoList with Empty showing means the list has loaded and holds no photos
        // yet.
        RunUntil(() => LocalPlayerDatabase.PhotoList != null && Find("Lobby/MyPhotos/Empty").activeSelf);
        // Add picks the image from ImageFolder and uploads it. The "n/m" text is the selected
        // index over the photo count.
        Click("Lobby/MyPhotos/Add");
        RunUntil(() => TextOf("Lobby/MyPhotos/NotEmpty/Num") == "1/1");
        // With no icon, the next photo list load makes the first passed photo the icon.
        Click("Lobby/MyPhotos/Back");
        Click("Lobby/MySpace/Container/PhotoButton");
        RunUntil(() => Find("Lobby/MyPhotos/NotEmpty/ActiveIcon").activeSelf);
        // Only one end-of-upload request was sent, so the reload set the icon without uploading
        // the photo again.
        Assert.Single(m_Server.Received<HttpRequestEndUploadPhoto>());
        Assert.Equal(LocalPlayerDatabase.PhotoList.iconURL[0], LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL);
        // The uploaded files come back square: a 100 icon in the list, the 800 photo shown large.
        Func<GameObject, Texture> shown = go => go.GetComponentInChildren<RawImage>().texture;
        // The null-conditional operators cover the textures still being null while they download.
        RunUntil(() => shown(Find("Lobby/MyPhotos/Items").transform.GetChild(0).gameObject)?.height == 100 && shown(Find("Lobby/MyPhotos/NotEmpty/Photo"))?.height == 800);
        // Width equals height for both images, which confirms the square 100 and 800 sizes.
        Assert.Equal(new[] { 100, 800 }, new[] { shown(Find("Lobby/MyPhotos/Items").transform.GetChild(0).gameObject).width, shown(Find("Lobby/MyPhotos/NotEmpty/Photo")).width });

        Click("Lobby/MyPhotos/Add");
        RunUntil(() => TextOf("Lobby/MyPhotos/NotEmpty/Num") == "1/2");
        // Invoking the row's button callback directly selects the second photo without going
        // through a pointer event.
        Find("Lobby/MyPhotos/Items").transform.GetChild(1).GetComponent<UISelectableButton>().onButtonClicked.Invoke();
        // The second photo has passed review and is not the icon, so SetAsIcon is offered for it.
        Assert.True(Find("Lobby/MyPhotos/NotEmpty/SetAsIcon").activeSelf);
        Click("Lobby/MyPhotos/NotEmpty/SetAsIcon");
        // The wait covers both copies of the icon, the local player info and the server account,
        // so the server change is confirmed as well.
        RunUntil(() => LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL == LocalPlayerDatabase.PhotoList.iconURL[1] && m_Me.iconURL == LocalPlayerDatabase.PhotoList.iconURL[1]);
        // Deleting the photo that is the avatar asks a special question before anything is
        // removed.
        Click("Lobby/MyPhotos/NotEmpty/Delete");
        Assert.Equal("This photo is your avatar. Delete it?", TextOf("Lobby/MessageBox/Content"));
        Click("Lobby/MessageBox/Yes");
        RunUntil(() => TextOf("Lobby/MyPhotos/NotEmpty/Num") == "1/1");
        // The remaining photo is not the icon, so the plain confirmation text is shown.
        Click("Lobby/MyPhotos/NotEmpty/Delete");
        Assert.Equal("Delete this photo?", TextOf("Lobby/MessageBox/Content"));

        // With SignUploads off, the server's upload reply lacks a signature, and adding a photo
        // ends in the network error box.
        m_Server.SignUploads = false;
        Click("Lobby/MyPhotos/Add");
        RunUntil(() => TextOf("Lobby/MessageBox/Content") == "Network error: missing upload signature");
        Click("Lobby/MessageBox/Yes");

        Click("Lobby/MyPhotos/Back");
        OpenSpace(Id("Bob"));
        RunUntil(() => Find("Lobby/OtherSpace").activeSelf && TextOf("Lobby/OtherSpace/Container/Title") == "Bob's space");
        Click("Lobby/OtherSpace/Container/PhotoButton");
        RunUntil(() => Find("Lobby/OtherPhotos").activeSelf && TextOf("Lobby/OtherPhotos/NotEmpty/Num") == "1/1");
        Assert.True(Find("Lobby/OtherPhotos/NotEmpty/ActiveIcon").activeSelf);
        // The other player's photo page has no Add, Delete or SetAsIcon children, which is what
        // makes it read-only. Names are sorted ordinally so the comparison does not depend on
        // culture.
        Assert.Equal(new[] { "Back", "Empty", "ItemTemplate", "Items", "NotEmpty" },
            Children("Lobby/OtherPhotos").Select(c => c.name).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void Job4_FollowAndFansListsPageSearchAndOpenSpaces()
    {
        // All three accounts follow the player, making them fans. The player follows all three
        // back, so both lists hold three rows.
        foreach (var name in new[] { "Alice", "Bob", "Carol" })
            m_Server.FindAccount(name).follows.Add(m_Me.roleID);
        m_Me.follows.UnionWith(new[] { Id("Alice"), Id("Bob"), Id("Carol") });
        // Opened only once the list is in: a list change clears the view, and a reply in flight would still add its rows.
        bool loaded = false;
        LocalPlayerDatabase.RefreshFollowList(() => loaded = true);
        RunUntil(() => loaded);
        // A pull count of 2 makes the scrolled follow list fetch rows two at a time. With 2 rows
        // per page, the three fans fill two pages.
        Find("Lobby/Social/Follow").GetComponent<SocialViewUI>().m_PullCount = 2;
        Find("Lobby/Social/Fans").GetComponent<SocialViewUI>().m_ItemNumPerPage = 2;
        Click("Lobby/Main/SocialButton");
        // The follow list loads more rows as the content scrolls past its threshold.
        var content = (RectTransform)Find("Lobby/Social/Follow/Viewport/Content").transform;
        RunUntil(() => content.childCount == 3);
        Assert.Equal(new[] { "Alice", "Bob", "Carol" }, Enumerable.Range(0, 3).Select(i => content.GetChild(i).GetChild(2).GetComponent<Text>().text));
        // followType 1 picks out the follow-list requests from the fans ones. The start ids of 1
        // and 3 show a first pull of rows 1–2 followed by a second pull starting at row 3.
        Assert.Equal(new[] { 1, 3 }, m_Server.Received<HttpRequestFollowDetails>().Where(r => r.followType == 1).Select(r => r.startID));

        Click("Lobby/Social/FansTab");
        RunUntil(() => Find("Lobby/Social/Fans/Viewport/Content").transform.childCount == 2);
        // Three fans at two per page give two pages, and the first page is current.
        Assert.Equal("1/2", TextOf("Lobby/Social/Fans/Pages/Num"));
        Click("Lobby/Social/Fans/Pages/Next");
        RunUntil(() => Find("Lobby/Social/Fans/Viewport/Content").transform.childCount == 1);
        var row = Find("Lobby/Social/Fans/Viewport/Content").transform.GetChild(0).gameObject;
        // The only row on page 2 is the third fan overall, so its number column reads 3.
        Assert.Equal("3", row.transform.GetChild(1).GetComponent<Text>().text);
        Assert.Equal("Carol", row.transform.GetChild(2).GetComponent<Text>().text);

        Click("Lobby/Social/SearchTab");
        // A one-letter name is turned away on the client with a tip, and no search request reaches
        // the server.
        m_Console.Execute("type Lobby/Social/Search/Name x");
        Click("Lobby/Social/Search/Search");
        Assert.True(Find("Lobby/Tips").activeSelf);
        Assert.Empty(m_Server.Received<HttpRequestSearchAccount>());
        // Searching in lower case still finds Bob's single row.
        m_Console.Execute("type Lobby/Social/Search/Name bob");
        Click("Lobby/Social/Search/Search");
        RunUntil(() => Find("Lobby/Social/Search/Viewport/Content").transform.childCount == 1);
        // The row is reached by its instantiated name, the template's name followed by "(Clone)".
        Click("Lobby/Social/Search/Viewport/Content/ItemTemplate(Clone)/Space");
        RunUntil(() => Find("Lobby/OtherSpace").activeSelf && TextOf("Lobby/OtherSpace/Container/Title") == "Bob's space");
    }

    [Fact]
    public void Job5_FollowCancelFollowAndFlowerUpdateServerListsAndCounts()
    {
        uint carol = Id("Carol");
        OpenSpace(carol);
        RunUntil(() => Find("Lobby/OtherSpace").activeSelf && TextOf("Lobby/OtherSpace/Container/Title") == "Carol's space");
        // Carol has one fan before the player follows her.
        Assert.Equal("Fans 1", TextOf("Lobby/OtherSpace/Container/Fans"));
        Click("Lobby/OtherSpace/Container/FollowState/Follow");
        RunUntil(() => TextOf("Lobby/OtherSpace/Container/Fans") == "Fans 2");
        Assert.Contains(carol, m_Me.follows);
        Assert.True(LocalPlayerDatabase.IsInFollowList(carol));
        // followNum starts at 0 for the logged-in player, so one follow makes it 1.
        Assert.Equal(1, LocalPlayerDatabase.PlayerInfo.followNum);
        Assert.True(Find("Lobby/OtherSpace/Container/FollowState/CancelFollow").activeSelf);

        Click("Lobby/OtherSpace/Container/FollowState/CancelFollow");
        // Cancelling a follow asks for confirmation first. Nothing changes until Yes is clicked.
        Assert.Equal("Stop following this player?", TextOf("Lobby/MessageBox/Content"));
        Click("Lobby/MessageBox/Yes");
        RunUntil(() => TextOf("Lobby/OtherSpace/Container/Fans") == "Fans 1");
        Assert.DoesNotContain(carol, m_Me.follows);
        Assert.Equal(0, LocalPlayerDatabase.PlayerInfo.followNum);

        int gold = LocalPlayerDatabase.PlayerInfo.gold;
        Click("Lobby/OtherSpace/Container/Flower");
        Click("Lobby/MessageBox/Yes");
        RunUntil(() => TextOf("Lobby/OtherSpace/Container/Flowers") == "Flowers 1");
        // Carol's flowers are keyed by the giver's roleID, counting one flower from this player.
        Assert.Equal(1, m_Server.FindAccount("Carol").flowers[m_Me.roleID]);
        // One flower costs 10 gold, taken from the local balance.
        Assert.Equal(gold - 10, LocalPlayerDatabase.PlayerInfo.gold);
        // Below the 10-gold price, the flower button only shows the tip and sends nothing.
        LocalPlayerDatabase.PlayerInfo.gold = 5;
        Click("Lobby/OtherSpace/Container/Flower");
        Assert.Equal("Not enough " + Localization.Coin, TextOf("Lobby/Tips"));
        Click("Lobby/OtherSpace/Container/FlowerRankButton");
        RunUntil(() => Find("Lobby/FlowerRank/Items").transform.childCount == 1);
        // The flower rank row shows the giver's name and their count.
        Assert.Equal(m_Me.accountName + " x1", Find("Lobby/FlowerRank/Items").transform.GetChild(0).GetComponent<Text>().text);
    }

    [Fact]
    public void Rules_PagingIndicesPhotoStatesAndFollowListUpdates()
    {
        // Here the first argument acts as the page count and the second as the current page. With
        // (5, 3) the index is 3; with (0, 0) it is raised to 1 rather than left at 0.
        var selector = Find("Lobby/Social/Fans/Pages").GetComponent<UIPageSelector>();
        selector.SetPageNum(5, 3);
        Assert.Equal(3, selector.m_CurrentPageIndex);
        selector.SetPageNum(0, 0);
        Assert.Equal(1, selector.m_CurrentPageIndex);
        // Paged rows 1-based per page; scrolled rows continue after the ones shown.
        m_Me.follows.UnionWith(new[] { Id("Alice"), Id("Bob"), Id("Carol") });
        // With three follows and 2 per page, the follow view has two pages.
        LocalPlayerDatabase.PlayerInfo.followNum = 3;
        var view = Find("Lobby/Social/Follow").GetComponent<SocialViewUI>();
        // Giving the follow view a page selector makes it page instead of scroll.
        view.m_PageSelector = selector;
        view.m_ItemNumPerPage = 2;
        Click("Lobby/Main/SocialButton");
        RunUntil(() => view.m_Content.childCount == 2);
        selector.SetPageNum(2, 2);
        // Clearing the items makes the view load the current page again, now page 2.
        view.ClearItems();
        RunUntil(() => view.m_Content.childCount == 1);
        var req = m_Server.Received<HttpRequestFollowDetails>().Last();
        // Page 2 at 2 per page asks for rows (2−1)·2+1 = 3 through 2·2 = 4. Only Carol is there,
        // so one row shows.
        Assert.Equal(new[] { 3, 4 }, new[] { req.startID, req.endID });

        // Photo state choices: in review, rejected, set-as-icon only for a passed photo that is not the icon.
        var photos = Find("Lobby/MyPhotos").GetComponent<MyPhotoUI>();
        var me = new PlayerPublicInfo { iconURL = "a" };
        // The page is opened first so that the list fed to it next is shown on an active page.
        UILobby.Current.GoToPage(Find("Lobby/MyPhotos").GetComponent<UIPage>());
        photos.UseOtherPhotoList(me, new HttpResponsePhotoList { id = new[] { 1, 2, 3 }, iconURL = new[] { "a", "b", "c" }, fullURL = new[] { "", "", "" },
            reviewState = new[] { (int)PhotoReviewState.REVIEW_STATE_SUCCESSFUL, (int)PhotoReviewState.REVIEW_STATE_SUCCESSFUL, (int)PhotoReviewState.REVIEW_STATE_REJECTED } });
        RunUntil(() => Find("Lobby/MyPhotos/Items").transform.childCount == 3);
        Func<string, bool> on = n => Find("Lobby/MyPhotos/NotEmpty/" + n).activeSelf;
        var items = Find("Lobby/MyPhotos/Items").transform;
        // The first photo is selected by default and its iconURL "a" matches the player's icon, so
        // only ActiveIcon shows.
        Assert.Equal(new[] { false, true, false }, new[] { on("SetAsIcon"), on("ActiveIcon"), on("Rejected") });
        items.GetChild(1).GetComponent<UISelectableButton>().onButtonClicked.Invoke();
        Assert.Equal(new[] { true, false, false }, new[] { on("SetAsIcon"), on("ActiveIcon"), on("Rejected") });
        items.GetChild(2).GetComponent<UISelectableButton>().onButtonClicked.Invoke();
        Assert.Equal(new[] { false, false, true }, new[] { on("SetAsIcon"), on("ActiveIcon"), on("Rejected") });

        // Following twice counts once; cancelling an id not followed changes nothing.
        LocalPlayerDatabase.Follows = new HttpResponseFollowList { followIDs = new uint[0], friendIDs = new uint[0] };
        LocalPlayerDatabase.PlayerInfo.followNum = 0;
        bool done = false;
        // The calls are nested so each one starts only after the previous one's reply.
        LocalPlayerDatabase.Follow(Id("Bob"), () => LocalPlayerDatabase.Follow(Id("Bob"), () => LocalPlayerDatabase.CancelFollow(Id("Carol"), () => done = true)));
        RunUntil(() => done);
        Assert.Equal(new[] { Id("Bob") }, LocalPlayerDatabase.Follows.followIDs);
        // Following Bob twice stored him once and raised the count once, and cancelling Carol, who
        // was not followed, left both unchanged.
        Assert.Equal(1, LocalPlayerDatabase.PlayerInfo.followNum);
    }
}

// The lobby's player space, photo and social pages and their popups, built as the Lobby scene file would hold them.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilders;

namespace Host
{
    /// <summary>
    /// Builds the lobby's social pages and popups as inactive children of the lobby UI's object.
    /// The grade-info and flower-rank popups come first because both space pages read their UIPopup
    /// components. The photo pages come before the space pages that hold them, and the space pages
    /// come before the social views and the PlayerDetail popup, whose space buttons point at them.
    /// Own and other variants share one builder switched by a flag: the own space gets the account
    /// button, the other gets follow, flower and watch/join, and a read-only photo page has no
    /// editing buttons. Navigation goes through closures that call ui.GoToPage.
    /// </summary>
    public static class SocialScene
    {
        /// <summary>Pages: MySpace, OtherSpace, MyPhotos, OtherPhotos (read-only), Social (Follow, Fans with a page selector, Search); popups: PlayerDetail, GradeInfo, FlowerRank; Main gets MySpaceButton and SocialButton.</summary>
        public static void AddToLobby(UILobby ui, GameObject main)
        {
            // Every page and popup becomes a direct child of the lobby UI's own object, so they
            // are siblings of each other.
            var root = ui.gameObject;
            // The popups start hidden.
            var gradeInfo = Child(root, "GradeInfo", false);
            var grade = gradeInfo.AddComponent<GradeInfoUI>();
            grade.m_Grade = Grade(gradeInfo, "Grade");
            grade.m_Rule = Txt(gradeInfo, "Rule");
            var flowerRank = Child(root, "FlowerRank", false);
            var flowers = flowerRank.AddComponent<FlowerRankUI>();
            flowers.m_Total = Txt(flowerRank, "Total");
            flowers.m_Content = Child(flowerRank, "Items").transform;
            flowers.m_ItemTemplate = Txt(flowerRank, "ItemTemplate");
            // Each popup gets its UIPopup here, with GoBack as its Close handler. Space later
            // fetches these components with GetComponent, so they must be added first; otherwise
            // GetComponent would return null.
            foreach (var popup in new[] { gradeInfo, flowerRank })
                Btn(popup, "Close", popup.AddComponent<UIPopup>().GoBack);

            var mySpace = Child(root, "MySpace", false).AddComponent<UIPage>();
            var otherSpace = Child(root, "OtherSpace", false).AddComponent<UIPage>();
            // The photo pages are made before Space, which stores them in m_PhotoUI.
            var myPhotos = Photos(root, "MyPhotos", false);
            var otherPhotos = Photos(root, "OtherPhotos", true);
            Space(mySpace, myPhotos, gradeInfo, flowerRank, ui, main, false);
            Space(otherSpace, otherPhotos, gradeInfo, flowerRank, ui, main, true);
            // Each photo page's Back goes to its own matching space page, not to the start page.
            Btn(myPhotos.gameObject, "Back", () => ui.GoToPage(mySpace));
            Btn(otherPhotos.gameObject, "Back", () => ui.GoToPage(otherSpace));

            var social = Child(root, "Social", false);
            var socialUI = social.AddComponent<SocialUI>();
            // The order gives indexes 0, 1 and 2, which the tab loop below uses. Only Fans is
            // paged, only Search has a search field, and Search carries FollowType.NONE.
            socialUI.m_Views = new[]
            {
                View(social, "Follow", GameMessages.FollowType.FOLLOW, false, false, mySpace, otherSpace),
                View(social, "Fans", GameMessages.FollowType.FANS, true, false, mySpace, otherSpace),
                View(social, "Search", GameMessages.FollowType.NONE, false, true, mySpace, otherSpace),
            };
            // The count of 3 matches the three views above.
            for (int i = 0; i < 3; i++)
            {
                // Every closure would otherwise capture the same loop variable and, after the
                // loop, see 3. The copy gives each tab its own index, for example "FansTab"
                // calling ShowView(1).
                int idx = i;
                Btn(social, socialUI.m_Views[i].name + "Tab", () => socialUI.ShowView(idx));
            }
            Btn(social, "Back", () => ui.GoToPage(ui.m_StartPage));
            var socialPage = social.AddComponent<UIPage>();
            Btn(main, "MySpaceButton", () => ui.GoToPage(mySpace));
            // Main only gets the entry buttons here; the space and social pages return to
            // ui.m_StartPage through their own Back buttons.
            Btn(main, "SocialButton", () => ui.GoToPage(socialPage));

            // Detail comes last because its space button needs both space pages to exist.
            Detail(root, mySpace, otherSpace);
        }

        /// <summary>The PlayerDetail popup (the match scene's too, whose space pages are none): info, space, follow, flower and close.</summary>
        internal static GameObject Detail(GameObject root, UIPage mySpace, UIPage otherSpace)
        {
            var detail = Child(root, "PlayerDetail", false);
            var detailUI = detail.AddComponent<PlayerDetailUI>();
            detailUI.m_PlayerInfo = Info(detail);
            // The pages passed here are those the button switches to. Detail is also called with
            // none for the match scene.
            detailUI.m_PlayerSpaceButton = SpaceButton(detail, mySpace, otherSpace);
            detailUI.m_FollowStateItem = Follow(detail);
            // Btn is given no handler because FlowerButton does not exist yet; once it is added to
            // the same object, the next line wires its OnClickSendFlower.
            detailUI.m_FlowerButton = Btn(detail, "Flower", null).gameObject.AddComponent<FlowerButton>();
            detailUI.m_FlowerButton.GetComponent<Button>().onClick.AddListener(detailUI.m_FlowerButton.OnClickSendFlower);
            // The UIPopup is added here, and its GoBack closes the popup.
            Btn(detail, "Close", detail.AddComponent<UIPopup>().GoBack);
            return detail;
        }

        static void Space(UIPage page, UIPage photos, GameObject gradeInfo, GameObject flowerRank, UILobby ui, GameObject main, bool other)
        {
            var go = page.gameObject;
            var space = go.AddComponent<MySpaceUI>();
            // The stat texts, ranks and buttons go under Container, while PlayerInfo and Back sit
            // directly on the page.
            var c = space.m_Container = Child(go, "Container");
            space.m_Title = Txt(c, "Title");
            space.m_GradeRank = Rank(c, "GradeRank");
            space.m_TrophyCount = Txt(c, "TrophyCount");
            space.m_TrophyRank = Rank(c, "TrophyRank");
            space.m_HistoryScore = Txt(c, "HistoryScore");
            space.m_ScoreRank = Rank(c, "ScoreRank");
            space.m_KillCount = Txt(c, "KillCount");
            space.m_KillRank = Rank(c, "KillRank");
            space.m_MaxContinueKill = Txt(c, "MaxContinueKill");
            space.m_ChampionCount = Txt(c, "ChampionCount");
            space.m_Follow = Txt(c, "Follow");
            space.m_Fans = Txt(c, "Fans");
            space.m_Flowers = Txt(c, "Flowers");
            space.m_PlayerInfoUI = Info(go);
            space.m_PhotoUI = photos;
            // These read back the UIPopup components that AddToLobby added to the popups before
            // calling Space.
            space.m_GradeInfoUI = gradeInfo.GetComponent<UIPopup>();
            space.m_FlowerRankUI = flowerRank.GetComponent<UIPopup>();
            Btn(c, "GradeButton", space.OnClickGradeInfo);
            Btn(c, "FlowerRankButton", space.OnClickFlowerRank);
            space.m_PhotoButton = Btn(c, "PhotoButton", space.OnClickPhotoUI).gameObject;
            Btn(go, "Back", () => ui.GoToPage(ui.m_StartPage));
            // The own space only gets an account button with a RedPoint child. It returns early,
            // leaving its follow, flower and watch/join fields unset.
            if (!other)
            {
                space.m_AccountButton = Btn(c, "AccountButton", null).gameObject;
                space.m_RedPointAccount = Child(space.m_AccountButton, "RedPoint");
                return;
            }
            // Only the other player's space gets follow, flower and watch/join controls; the
            // flower button is wired the same way as in Detail.
            space.m_FollowStatus = Follow(c);
            space.m_FlowerButton = Btn(c, "Flower", null).gameObject.AddComponent<FlowerButton>();
            space.m_FlowerButton.GetComponent<Button>().onClick.AddListener(space.m_FlowerButton.OnClickSendFlower);
            var watch = space.m_WatchAndJoin = Child(c, "WatchAndJoin").AddComponent<UIStateItem>();
            var inGame = Child(watch.gameObject, "InGame");
            // State 0 is the NotInGame button, which shows tips; state 1 is the InGame object
            // holding Watch and Join.
            watch.m_States = new[] { Btn(watch.gameObject, "NotInGame", space.ShowNotInGameTips).gameObject, inGame };
            Btn(inGame, "Watch", space.OnClickWitness);
            Btn(inGame, "Join", space.OnClickJoinRoom);
        }

        /// <summary>A photo page; a read-only one has no add, delete or set-as-icon buttons.</summary>
        static UIPage Photos(GameObject root, string name, bool readOnly)
        {
            var go = Child(root, name, false);
            var photo = go.AddComponent<MyPhotoUI>();
            // The template is hidden, and m_ItemParams points at the sub-objects inside it.
            var template = Child(go, "ItemTemplate", false);
            photo.m_ItemParams.m_Template = template.AddComponent<UISelectableButton>();
            photo.m_ItemParams.m_Template.m_Selected = Child(template, "Selected", false);
            photo.m_ItemParams.m_Icon = Remote(template, "Icon");
            photo.m_ItemParams.m_StateInReview = Child(template, "InReview", false);
            photo.m_ItemParams.m_StateReviewRejected = Child(template, "Rejected", false);
            photo.m_ItemParams.m_StateActiveIcon = Child(template, "ActiveIcon", false);
            photo.m_ItemContainer = Child(go, "Items").transform;
            // Empty starts shown and NotEmpty hidden; the photo and its state marks live inside
            // NotEmpty.
            photo.m_Empty = Child(go, "Empty");
            var shown = photo.m_NotEmpty = Child(go, "NotEmpty", false);
            photo.m_Photo = Remote(shown, "Photo");
            photo.m_StateInReview = Child(shown, "InReview", false);
            photo.m_StateReviewRejected = Child(shown, "Rejected", false);
            photo.m_StateActiveIcon = Child(shown, "ActiveIcon", false);
            photo.m_NumText = Txt(shown, "Num");
            // A read-only page skips these, so its m_StateReviewSetAsIcon stays unset.
            if (!readOnly)
            {
                photo.m_StateReviewSetAsIcon = Btn(shown, "SetAsIcon", photo.OnSetAsPlayerIcon).gameObject;
                Btn(shown, "Delete", photo.OnDeleteClicked);
                Btn(go, "Add", photo.OnAddPhotoClicked);
            }
            // Returns the UIPage rather than the MyPhotoUI, because callers pass it to GoToPage
            // and to Space.
            return go.AddComponent<UIPage>();
        }

        /// <summary>A list in a 600-high viewport; a paged list has Previous/Next, a search list a name field and a Search button.</summary>
        static SocialViewUI View(GameObject social, string name, GameMessages.FollowType type, bool paged, bool search, UIPage mySpace, UIPage otherSpace)
        {
            var go = Child(social, name, false);
            var view = go.AddComponent<SocialViewUI>();
            view.m_FollowType = type;
            var viewport = Child(go, "Viewport");
            ((RectTransform)viewport.transform).sizeDelta = new Vector2(400f, 600f);
            view.m_Content = Child(viewport, "Content").transform;
            // The template sits beside Viewport rather than inside Content, and starts hidden.
            var template = view.m_ItemTemplate = Child(go, "ItemTemplate", false);
            Child(template, "Background");
            var item = template.AddComponent<SocialItem>();
            item.m_Index = Txt(template, "Index");
            item.m_Name = Txt(template, "Name");
            item.m_Icon = Remote(template, "Icon");
            item.m_Grade = Grade(template, "Grade");
            item.m_Region = Txt(template, "Region");
            item.m_Online = Child(template, "Online");
            item.m_New = Child(template, "New");
            // Each item gets a space button pointing at both space pages.
            item.m_SpaceButton = SpaceButton(template, mySpace, otherSpace);
            if (paged)
            {
                var selector = view.m_PageSelector = Child(go, "Pages").AddComponent<UIPageSelector>();
                selector.m_PageText = Txt(selector.gameObject, "Num");
                Btn(selector.gameObject, "Previous", selector.OnClickPrevious);
                Btn(selector.gameObject, "Next", selector.OnClickNext);
                // A page change calls ClearItems on the view.
                selector.onPageChanged.AddListener(view.ClearItems);
            }
            if (search)
            {
                // Only the Search view gets this InputField, and its Search button calls
                // OnClickSearch.
                view.m_SearchAccountName = Child(go, "Name").AddComponent<InputField>();
                Btn(go, "Search", view.OnClickSearch);
            }
            return view;
        }

        static PlayerSpaceButton SpaceButton(GameObject parent, UIPage mySpace, UIPage otherSpace)
        {
            // Btn is given no handler; PlayerSpaceButton is added to the same object and given
            // both pages.
            var button = Btn(parent, "Space", null).gameObject.AddComponent<PlayerSpaceButton>();
            button.m_MySpaceUI = mySpace;
            button.m_OtherSpaceUI = otherSpace;
            return button;
        }
    }
}

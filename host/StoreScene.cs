// The lobby's store page (balances, skin items, buy confirmation) and the skin preview, built as the Lobby scene file would.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilders;

namespace Host
{
    /// <summary>
    /// Adds the store to the lobby: a hidden Store page with balance texts and a Back button, a
    /// Store button on the start page, a hidden BuyConfirm popup, a skin list, and a SkinPreview
    /// with an orthographic camera and a hidden snake. The popup is built before the skin item
    /// because the item stores the popup's UIPopup as m_BuyConfirm. The hidden Item object holds
    /// the StoreSkinItem used as the list's prefab, with its state objects and buttons. Cost builds
    /// the same price block for both the popup and the item.
    /// </summary>
    public static class StoreScene
    {
        /// <summary>A Store button on the start page opening the store page (Back returns), the buy popup and the preview snake.</summary>
        public static void AddToLobby(UILobby ui)
        {
            var page = Child(ui.gameObject, "Store", false);
            // UIPage and StoreUI share the page object, so GoToPage(pageUI) shows the same object
            // that StoreUI fills.
            var pageUI = page.AddComponent<UIPage>();
            var store = page.AddComponent<StoreUI>();
            store.m_CoinText = Child(page, "Coins").AddComponent<Text>();
            store.m_DiamondText = Child(page, "Diamonds").AddComponent<Text>();
            store.m_CouponText = Child(page, "Coupons").AddComponent<Text>();
            TextButton(page, "Back").onClick.AddListener(() => ui.GoToPage(ui.m_StartPage));
            // The Store button sits on the start page's object, and Back on the store page returns
            // to that start page.
            TextButton(ui.m_StartPage.gameObject, "Store").onClick.AddListener(() => ui.GoToPage(pageUI));

            var popup = Child(ui.gameObject, "BuyConfirm", false);
            var confirm = popup.AddComponent<BuySkinConfirmUI>();
            confirm.m_SkinName = Child(popup, "Name").AddComponent<Text>();
            confirm.m_Cost = Cost(popup);
            TextButton(popup, "Confirm").onClick.AddListener(confirm.OnConfirmClicked);
            // The UIPopup is added here and read back by GetComponent further down for
            // m_BuyConfirm, so this step must come first.
            TextButton(popup, "Cancel").onClick.AddListener(popup.AddComponent<UIPopup>().GoBack);

            var skins = Child(page, "Skins").AddComponent<StoreSkinUI>();
            skins.m_Content = Child(skins.gameObject, "Content").transform;
            // The prefab item starts inactive.
            var item = Child(skins.gameObject, "Item", false);
            skins.m_ItemPrefab = item.AddComponent<StoreSkinItem>();
            var s = skins.m_ItemPrefab;
            s.m_SkinName = Child(item, "Name").AddComponent<Text>();
            s.m_Background = Child(item, "Background").AddComponent<Image>();
            // Two separate sprites, told apart only by name, for the owned and not-owned
            // backgrounds.
            s.m_OwnedBackground = new Sprite { name = "Owned" };
            s.m_NotOwnedBackground = new Sprite { name = "NotOwned" };
            s.m_CostNum = Cost(item);
            s.m_ExpiredTime = Child(item, "Expiry", false);
            // The Text and the UITimeText sit on the same Time object inside the hidden Expiry
            // object.
            Child(s.m_ExpiredTime, "Time").AddComponent<Text>().gameObject.AddComponent<UITimeText>();
            s.m_OwnedState = Child(item, "Owned", false);
            s.m_UsingState = Child(item, "Using", false);
            s.m_BuyState = Child(item, "Buy", false);
            s.m_Hightlight = Child(item, "Highlight", false);
            s.m_Preview = Child(item, "Preview").AddComponent<RawImage>();
            s.m_Preview.rectTransform.sizeDelta = new Vector2(160f, 160f);
            s.m_BuyConfirm = popup.GetComponent<UIPopup>();
            var select = item.AddComponent<UISelectableButton>();
            // The Highlight object serves as the selectable button's selected mark, and a click
            // calls OnHighlight.
            select.m_Selected = s.m_Hightlight;
            select.onButtonClicked.AddListener(s.OnHighlight);
            // Buy lives inside the Buy state object and Use inside the Owned state object, so each
            // shows only while its state object is active.
            TextButton(s.m_BuyState, "Buy").onClick.AddListener(s.OnBuyClicked);
            TextButton(s.m_OwnedState, "Use").onClick.AddListener(s.OnUseClicked);

            var preview = Child(ui.gameObject, "SkinPreview").AddComponent<SkinPreview>();
            preview.m_Camera = Child(preview.gameObject, "Camera").AddComponent<Camera>();
            preview.m_Camera.orthographic = true;
            // An orthographic size of 2 is half the view height, so the camera sees 4 world units
            // top to bottom.
            preview.m_Camera.orthographicSize = 2f;
            preview.m_Camera.gameObject.AddComponent<PlayerCamera>();
            // The snake starts inactive, while its Head, Body and Glow children are active.
            var snake = Child(preview.gameObject, "Snake", false);
            var body = snake.AddComponent<SlitherNodeBody>();
            body.m_Head = Child(snake, "Head").transform;
            Child(body.m_Head.gameObject, "Sprite").AddComponent<SpriteRenderer>();
            body.m_BodyObject = Child(snake, "Body");
            body.m_GlowObject = Child(snake, "Glow");
            foreach (var go in new[] { body.m_BodyObject, body.m_GlowObject })
            {
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>();
            }
            preview.m_SlitherPreview = snake.AddComponent<SlitherPreview>();
            preview.m_SlitherPreview.m_Offset = -1.5f;
            // The curve runs from 0.5 at time 0 to 1.5 at time 1. Both end tangents are 1, which
            // equals the chord slope (1.5 − 0.5) / 1, so the curve is a straight line, the same as
            // Linear(0, 0.5, 1, 1.5).
            preview.m_SlitherPreview.m_SwingMagnitude = new AnimationCurve(new Keyframe(0f, 0.5f, 0f, 1f), new Keyframe(1f, 1.5f, 1f, 0f));
        }

        /// <summary>A price: its number and a coin/diamond/coupon icon.</summary>
        static StoreItemCost Cost(GameObject parent)
        {
            var cost = Child(parent, "Cost");
            var icon = Child(cost, "Icon");
            icon.AddComponent<Image>();
            // The sprites sit at indexes 0, 1 and 2 in the order coin, diamond, coupon.
            icon.AddComponent<UIStateImage>().m_States = new[] { new Sprite { name = "Coin" }, new Sprite { name = "Diamond" }, new Sprite { name = "Coupon" } };
            Child(cost, "Num").AddComponent<Text>();
            // StoreItemCost is added last, after its Icon and Num children exist.
            return cost.AddComponent<StoreItemCost>();
        }
    }
}

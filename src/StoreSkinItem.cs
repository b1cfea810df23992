/*
 * One tile of the skin store. UpdateInfo fills it from a store entry: state badge (in use, else
 * owned, else buyable), background, price, time left, and a preview drawn into the tile's own
 * RenderTexture through the shared SkinPreview. Update refreshes the time left about once a second
 * for owned or in-use skins. While the tile's button is selected, it also redraws an animated
 * preview every frame. Buying checks each currency, then hands the entry and callback to
 * BuySkinConfirmUI and opens the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreSkinItem : MonoBehaviour
{
    public Text m_SkinName;
    public Image m_Background;
    public StoreItemCost m_CostNum;
    public GameObject m_ExpiredTime;
    public GameObject m_OwnedState;
    public GameObject m_UsingState;
    public GameObject m_BuyState;
    public GameObject m_Hightlight;
    public RawImage m_Preview;
    public UIPopup m_BuyConfirm;
    public Sprite m_OwnedBackground;
    public Sprite m_NotOwnedBackground;

    GameMessages.SkinStoreItemInfo m_Info;
    float m_UpdateExpiredTimeSeconds;
    StoreSkinUI m_OwnerUI;
    RenderTexture m_PreviewTexture;
    int m_PreviewSkinID;
    UISelectableButton m_Button;

    void Awake()
    {
        var rect = m_Preview.rectTransform.rect;
        // Sized from the RawImage rect with a 16-bit depth buffer; OnDestroy destroys it together
        // with the tile.
        m_PreviewTexture = new RenderTexture((int)rect.width, (int)rect.height, 16);
        m_Preview.texture = m_PreviewTexture;
        m_Button = GetComponent<UISelectableButton>();
    }

    void OnDestroy()
    {
        Destroy(m_PreviewTexture);
    }

    void Update()
    {
        var expirable = m_OwnedState.activeSelf || m_UsingState.activeSelf;
        // Throttled to about one refresh per second of unscaled real time.
        if (expirable && Time.realtimeSinceStartup - m_UpdateExpiredTimeSeconds > 1f)
        {
            UpdateExpiredTime();
        }

        if (isAnimating)
        {
            // The shared SkinPreview is switched to animated mode and redrawn for this skin on
            // every frame the tile stays selected.
            SkinPreview.Inst.SetAnimating(true);
            SkinPreview.Inst.Render(m_PreviewTexture, m_Info.skinID);
        }
    }

    public void UpdateInfo(StoreSkinUI ownerUI, GameMessages.SkinStoreItemInfo info)
    {
        ResetState();
        m_OwnerUI = ownerUI;
        m_Info = info;
        m_SkinName.text = LocalResources.SkinTable.Get(info.skinID).Name;
        if (IsSkinUsing())
        {
            m_UsingState.SetActive(true);
            m_Background.sprite = m_OwnedBackground;
        }
        else if (IsSkinOwned())
        {
            m_OwnedState.SetActive(true);
            m_Background.sprite = m_OwnedBackground;
        }
        else
        {
            m_BuyState.SetActive(true);
            m_Background.sprite = m_NotOwnedBackground;
        }
        m_CostNum.SetCost(info);
        UpdateExpiredTime();
        UpdatePreview();
    }

    void ResetState()
    {
        m_OwnedState.SetActive(false);
        m_UsingState.SetActive(false);
        m_BuyState.SetActive(false);
    }

    public void OnHighlight()
    {
        m_OwnerUI.SetHighlight(this);
    }

    void UpdateExpiredTime()
    {
        var expiredTime = GetExpiredTimeLeft();
        // A negative value hides the countdown label.
        if (expiredTime >= 0)
        {
            m_ExpiredTime.SetActive(true);
            m_ExpiredTime.GetComponentInChildren<UITimeText>().SetTime(expiredTime);
        }
        else
        {
            m_ExpiredTime.SetActive(false);
        }
        m_UpdateExpiredTimeSeconds = Time.realtimeSinceStartup;
    }

    void UpdatePreview()
    {
        // Draws a still image only when the skin differs from the last one drawn, so refreshing
        // the same entry does not re-render.
        if (m_PreviewSkinID != m_Info.skinID)
        {
            m_PreviewSkinID = m_Info.skinID;
            SkinPreview.Inst.SetAnimating(false);
            SkinPreview.Inst.Render(m_PreviewTexture, m_Info.skinID);
        }
    }

    int GetExpiredTimeLeft()
    {
        // The remaining time of an owned copy takes precedence over the store entry's expiredTime.
        var skins = LocalPlayerDatabase.PlayerInfo.skinsOwned;
        for (var i = 0; i < skins.Length; i++)
        {
            if (skins[i].skinID == m_Info.skinID)
            {
                return skins[i].RemainingTime;
            }
        }
        return m_Info.expiredTime;
    }

    public bool IsSkinOwned()
    {
        return LocalPlayerDatabase.IsSkinOwned(m_Info.skinID);
    }

    public bool IsSkinUsing()
    {
        return LocalPlayerDatabase.PlayerInfo.currentSkin.skinID == m_Info.skinID;
    }

    public void OnBuyClicked()
    {
        var noEnoughMoney = Localization.TipsNoEnoughMoney;
        // Checks coin, diamond and coupon in that order and reports only the first shortfall.
        if (LocalPlayerDatabase.PlayerInfo.gold < m_Info.costCoin)
        {
            UILobby.Current.ShowTips(string.Format(noEnoughMoney, Localization.Coin), 1.0f);
        }
        else if (LocalPlayerDatabase.PlayerInfo.diamonds < m_Info.costDiamond)
        {
            UILobby.Current.ShowTips(string.Format(noEnoughMoney, Localization.Diamond), 1.0f);
        }
        else if (LocalPlayerDatabase.PlayerInfo.coupons < m_Info.costCoupon)
        {
            UILobby.Current.ShowTips(string.Format(noEnoughMoney, Localization.Coupon), 1.0f);
        }
        else
        {
            // Both static fields are set before the popup opens, so it has this entry and the
            // callback.
            BuySkinConfirmUI.Info = m_Info;
            BuySkinConfirmUI.OnConfirmed = OnBuyConfirmed;
            UILobby.Current.Popup(m_BuyConfirm);
        }
    }

    public void OnUseClicked()
    {
        LocalPlayerDatabase.ChangeSkin(m_Info.skinID, () =>
        {
            // Once the change reports back, this tile is selected and every other tile deselected
            // through StoreSkinUI.SetHighlight.
            OnHighlight();
        });
    }

    void OnBuyConfirmed()
    {
        var skinName = LocalResources.SkinTable.Get(m_Info.skinID).Name;
        // The name is looked up before buying so the success tip can show it.
        LocalPlayerDatabase.BuySkin(m_Info.skinID, () =>
        {
            m_BuyConfirm.GoBack();
            UILobby.Current.ShowTips(string.Format(Localization.TipsBuySkinSucceed, skinName), 1.0f);
        });
    }

    public bool isAnimating
    {
        // The animating state is the button's selection state, so selecting a tile starts its
        // preview animating.
        get { return m_Button.m_IsSelected; }
        set { m_Button.Select(value); }
    }
}

/*
 * Keeps the coin, diamond and coupon labels matched to the player info, refreshing them at Start
 * and on each change event. All three show "0" while no player info is loaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreUI : MonoBehaviour
{
    public Text m_CoinText;
    public Text m_DiamondText;
    public Text m_CouponText;

    void Start()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged += OnPlayerInfoChanged;
        OnPlayerInfoChanged();
    }

    void OnDestroy()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= OnPlayerInfoChanged;
    }

    void OnPlayerInfoChanged()
    {
        var playerInfo = LocalPlayerDatabase.PlayerInfo;
        if (playerInfo != null)
        {
            m_CoinText.text = playerInfo.gold.ToString();
            m_DiamondText.text = playerInfo.diamonds.ToString();
            m_CouponText.text = playerInfo.coupons.ToString();
            return;
        }
        m_CoinText.text = "0";
        m_DiamondText.text = "0";
        m_CouponText.text = "0";
    }
}

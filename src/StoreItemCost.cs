/*
 * Shows the price in the first nonzero currency, checked in the order coin, diamond, coupon, with
 * icon state 0, 1 or 2; if all three are zero, the text and icon keep their old values.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreItemCost : MonoBehaviour
{
    public void SetCost(GameMessages.SkinStoreItemInfo item)
    {
        var costText = GetComponentInChildren<Text>();
        var image = GetComponentInChildren<UIStateImage>();
        if (item.costCoin > 0)
        {
            costText.text = item.costCoin.ToString();
            image.StateIndex = 0;
        }
        else if (item.costDiamond > 0)
        {
            costText.text = item.costDiamond.ToString();
            image.StateIndex = 1;
        }
        else if (item.costCoupon > 0)
        {
            costText.text = item.costCoupon.ToString();
            image.StateIndex = 2;
        }
    }
}

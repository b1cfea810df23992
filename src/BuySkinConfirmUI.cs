using Delegates;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The buy confirmation popup: shows Info's skin name and price when it opens; confirming calls OnConfirmed.
/// </summary>
public class BuySkinConfirmUI : MonoBehaviour
{
    public static GameMessages.SkinStoreItemInfo Info;
    public static VoidCallback OnConfirmed;

    public Text m_SkinName;
    public StoreItemCost m_Cost;

    void OnEnable()
    {
        if (Info == null)
            return;
        m_SkinName.text = LocalResources.SkinTable.Get(Info.skinID).Name;
        m_Cost.SetCost(Info);
    }

    public void OnConfirmClicked()
    {
        if (OnConfirmed != null)
            OnConfirmed();
    }
}

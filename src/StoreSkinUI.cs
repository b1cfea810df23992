/*
 * Builds the skin store list. Store and player-info events only set a dirty flag, and Update
 * rebuilds at most once per frame. A rebuild drops entries outside their sale window, sorts the
 * rest, reuses, adds or destroys tiles to match, and selects the tile of the skin in use. The
 * shared preview object is shown only while this UI is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreSkinUI : MonoBehaviour
{
    class CompareSkinStoreItemInfo : IComparer<GameMessages.SkinStoreItemInfo>
    {
        /// <summary>
        /// Sorts by ascending showPriority, with ties broken by descending skinID. (1, id 3), (1,
        /// 7) and (0, 9) sort as (0, 9), (1, 7), (1, 3).
        /// </summary>
        public int Compare(GameMessages.SkinStoreItemInfo x, GameMessages.SkinStoreItemInfo y)
        {
            if (x.showPriority == y.showPriority)
            {
                return -x.skinID.CompareTo(y.skinID);
            }
            else
            {
                return x.showPriority.CompareTo(y.showPriority);
            }
        }
    }
    public Transform m_Content;
    public StoreSkinItem m_ItemPrefab;

    List<StoreSkinItem> m_Items = new List<StoreSkinItem>();
    List<GameMessages.SkinStoreItemInfo> m_StoreItems = new List<GameMessages.SkinStoreItemInfo>();
    /// <summary>
    /// Starts true so the first Update builds from whatever store info is already cached.
    /// </summary>
    bool m_DirtyFlag = true;

    void Start()
    {
        m_ItemPrefab.gameObject.SetActive(false);
        LocalPlayerDatabase.OnStoreInfoChanged += MarkDirty;
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
        LocalPlayerDatabase.RefreshStore(null);
    }

    void OnDestroy()
    {
        LocalPlayerDatabase.OnStoreInfoChanged -= MarkDirty;
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
    }

    void OnEnable()
    {
        if (SkinPreview.Inst != null)
        {
            SkinPreview.Inst.m_SlitherPreview.gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (SkinPreview.Inst != null)
        {
            SkinPreview.Inst.m_SlitherPreview.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (m_DirtyFlag)
        {
            UpdateItems();
            m_DirtyFlag = false;
        }
    }

    void MarkDirty()
    {
        m_DirtyFlag = true;
    }

    void UpdateItems()
    {
        if (LocalPlayerDatabase.SkinStoreInfo != null)
        {
            var timestamp = UtcTimeStamp.Seconds;
            var storeSkins = LocalPlayerDatabase.SkinStoreInfo.skins;

            // Remove expired items.
            m_StoreItems.Clear();
            for (var i = 0; i < storeSkins.Length; i++)
            {
                var info = storeSkins[i];
                // A timestamp of 0 or below means no bound on that side. Both bounds are
                // inclusive, so an item is listed from its start second through its end second.
                var notBeginning = info.sellStartTimeStamp <= 0 || (info.sellStartTimeStamp > 0 && timestamp >= info.sellStartTimeStamp);
                var notEnding = info.sellEndTimeStamp <= 0 || (info.sellEndTimeStamp > 0 && timestamp <= info.sellEndTimeStamp);
                if (notBeginning && notEnding)
                {
                    m_StoreItems.Add(info);
                }
            }
            m_StoreItems.Sort(new CompareSkinStoreItemInfo());

            ResizeItems(m_StoreItems.Count);
            for (var i = 0; i < m_StoreItems.Count; i++)
            {
                m_Items[i].UpdateInfo(this, m_StoreItems[i]);
            }
            InitializeHighlight();
        }
    }

    void ResizeItems(int num)
    {
        while (m_Items.Count < num)
        {
            var item = GameObject.Instantiate(m_ItemPrefab);
            item.gameObject.SetActive(true);
            item.transform.SetParent(m_Content, false);
            m_Items.Add(item);
        }

        // Surplus tiles are destroyed from the end, so the tiles kept at the front are updated in
        // place.
        while (m_Items.Count > num)
        {
            var index = m_Items.Count - 1;
            GameObject.Destroy(m_Items[index].gameObject);
            m_Items.RemoveAt(index);
        }
    }

    void InitializeHighlight()
    {
        for (var i = 0; i < m_Items.Count; i++)
        {
            // Selects the tiles whose skin is the one in use and deselects all others.
            m_Items[i].isAnimating = m_Items[i].IsSkinUsing();
        }
    }

    public void SetHighlight(StoreSkinItem item)
    {
        for (var i = 0; i < m_Items.Count; i++)
        {
            // Selects exactly the given tile.
            m_Items[i].isAnimating = m_Items[i] == item;
        }
    }
}

/*
 * Draws a name label under every player whose head is active, with a level badge and, from level 2
 * on, a short area text. InGameNameUI keeps one InGameNameItem per Slither in m_SlitherNameRecord.
 * Each frame, ValidateCache first moves the labels of players no longer in
 * InGameScene.Inst.Slithers into m_FinishedSlitherNames. AcquireItem then returns the player's
 * existing label, reuses a queued one or instantiates the hidden prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using DG.Tweening;

public class InGameNameItem : MonoBehaviour
{
    public Text m_NameText;
    public GameObject m_currentImage;
    public Sprite[] m_levelSprite;
    public Text m_AreaText;

    /// <summary>
    /// Hiding the area text as well lets hasArea read false when the label is reused for another
    /// player.
    /// </summary>
    public void SetFree()
    {
        this.gameObject.SetActive(false);
        if (this.m_AreaText != null)
        {
            this.m_AreaText.gameObject.SetActive(false);
        }
    }

    public bool hasArea
    {
        get
        {
            return this.m_AreaText != null && this.m_AreaText.gameObject.activeSelf;
        }
    }

    public void SetName(string name)
    {
        this.m_NameText.text = name;
    }

    public string GetName()
    {
        return this.m_NameText.text;
    }

    public void SetLevel(int levelRank)
    {
        // levelRank is a 1-based index into m_levelSprite; values outside 1..Length leave the
        // badge unchanged, and a null sprite hides it.
        if (levelRank >= 1 && levelRank <= this.m_levelSprite.Length)
        {
            if (this.m_levelSprite[levelRank - 1] != null)
            {
                this.m_currentImage.GetComponent<Image>().sprite = this.m_levelSprite[levelRank - 1];
                this.m_currentImage.SetActive(true);
            }
            else
            {
                this.m_currentImage.SetActive(false);
            }
        }
    }

    public void SetArea(string areaInfo)
    {
        if (this.m_AreaText == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(areaInfo))
        {
            this.m_AreaText.gameObject.SetActive(false);
            return;
        }

        this.m_AreaText.text = areaInfo;
        this.m_AreaText.gameObject.SetActive(true);
    }
}

public class InGameNameUI : GameNetBehaviour
{
    public UnityEngine.Vector2 m_Offset = new UnityEngine.Vector2(0, -0.5f);
    public InGameNameItem m_NameItemPrefab;
    RectTransform mRectTrans;

    //隐藏
    public float m_PlayerSelfHideDelay = 3f;

    //对象池
    List<KeyValuePair<Slither, InGameNameItem>> m_SlitherNameRecord = new List<KeyValuePair<Slither, InGameNameItem>>();
    Queue<InGameNameItem> m_FinishedSlitherNames = new Queue<InGameNameItem>();

    //本地玩家
    Slither curLocalSlither;

    void Start()
    {
        mRectTrans = this.GetComponent<RectTransform>();
        m_NameItemPrefab.gameObject.SetActive(false);
    }

    void Update()
    {
        var slitherArray = InGameScene.Inst.Slithers;
        ValidateCache(slitherArray);
        Rect r = mRectTrans.rect;
        for (int i = 0; i < slitherArray.Count; i++)
        {
            Slither sp = slitherArray[i];
            if (!sp.Body.m_Head.gameObject.activeSelf)
            {
                continue;
            }
            InGameNameItem item = AcquireItem(sp);
            // Places the label below the head by half the body width along the offset direction,
            // plus the offset itself: offset (0, -0.5) and width 2 give head + (0, -1.5).
            Vector2 headPos = (Vector2)sp.Body.m_Head.position + m_Offset.normalized * sp.Width * 0.5f + m_Offset;
            headPos = Camera.main.WorldToViewportPoint(headPos);

            var canvasGroup = item.GetComponent<CanvasGroup>();
            item.SetName(sp.Name);
            item.SetLevel(sp.GetLevel);

            // The area is set once per label, because hasArea stays true until SetFree.
            if (sp.GetLevel >= 2 && !item.hasArea && !string.IsNullOrEmpty(sp.playerArea))
            {
                var area = string.Empty;
                var areaParts = sp.playerArea.Split(' ');
                // With exactly two space-separated parts the second is kept, otherwise the first:
                // "A B" gives "B" and "A B C" gives "A".
                if (areaParts.Length == 2)
                {
                    area = areaParts[1];
                }
                else
                {
                    area = areaParts[0];
                }
                item.SetArea(area);      //处理OverseaServer中省市信息过长的问题
            }

            if (sp.Id == InGameScene.Inst.LocalSlitherId) // 本地玩家缓存一下
            {
                if (curLocalSlither != InGameScene.Inst.LocalSlither)
                {
                    curLocalSlither = InGameScene.Inst.LocalSlither;
                }
            }
            else
            {
                // Other players' labels are forced fully opaque, while the local player's alpha is
                // left as it is.
                canvasGroup.alpha = 1;
            }

            (item.transform as RectTransform).anchoredPosition = MathUtility.Lerp(r.min, r.max, headPos);
        }
    }

    /// <summary>
    /// 获取元素，前提：slitherToPointer有缓存则返回缓存，否则从finishedSlitherNames队列中取出，如果没有，则从NamerTemplate创建
    /// </summary>
    private InGameNameItem AcquireItem(Slither slither)
    {
        // 处理找回已经出队的情况
        for (int i = 0; i < m_SlitherNameRecord.Count; i++)
        {
            // A linear search by Slither reference, so each call walks the record list.
            if (m_SlitherNameRecord[i].Key == slither)
            {
                return m_SlitherNameRecord[i].Value;
            }
        }
        if (m_FinishedSlitherNames.Count > 0) // 有缓存
        {
            // Queued labels were hidden by SetFree, so they are re-enabled here.
            InGameNameItem item = m_FinishedSlitherNames.Dequeue();
            item.gameObject.SetActive(true);
            m_SlitherNameRecord.Add(new KeyValuePair<Slither, InGameNameItem>(slither, item));
            return item;
        }
        else
        {
            InGameNameItem item = Object.Instantiate(m_NameItemPrefab);
            item.gameObject.SetActive(true);
            item.transform.SetParent(this.transform, false);
            m_SlitherNameRecord.Add(new KeyValuePair<Slither, InGameNameItem>(slither, item));
            return item;
        }
    }

    /// <summary>
    /// 检查slitherary，清除空对象指向的pointer
    /// </summary>
    /// <param name="slitherAry"></param>
    void ValidateCache(List<Slither> slitherAry)
    {
        int i = 0;
        while (i < m_SlitherNameRecord.Count)
        {
            var item = m_SlitherNameRecord[i];
            // 如果不存在该蛇，则删除记录，将pointer加入队列并禁用自己
            if (!slitherAry.Contains(item.Key))
            {
                item.Value.SetFree();
                // Stops any tweens on the label's CanvasGroup before it is queued for reuse.
                item.Value.GetComponent<CanvasGroup>().DOKill();
                this.m_FinishedSlitherNames.Enqueue(item.Value);
                m_SlitherNameRecord.RemoveAt(i);
            }
            else
            {
                // The index advances only when nothing is removed, so the element shifted into
                // slot i is checked next.
                ++i;
            }
        }
    }
}

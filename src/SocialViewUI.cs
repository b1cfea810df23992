/*
 * Shows a follow or fans list as rows cloned from m_ItemTemplate under m_Content, fetched over
 * HTTP by index range. With m_PageSelector set, a reset loads exactly the current page. Without
 * it, Update requests the next m_PullCount rows whenever the view nears the bottom, until a short
 * reply marks the list end. ClearItems destroys all rows and sets m_NeedReset; it is hooked to
 * follow-list changes between OnEnterUI and OnExitUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SocialViewUI : UIEventListener
{
    public int m_ItemNumPerPage = 5;
    public int m_PullCount = 10;
    //分页数加载阀值(视口高度的倍数)
    public float m_PullThreshold = 1.0f;
    public GameMessages.FollowType m_FollowType;
    public Transform m_Content;
    public GameObject m_ItemTemplate;
    public InputField m_SearchAccountName;
    //可选的分页数据加载(如果有分页组件则会显示分页按钮而不会动态加载下一页)
    public UIPageSelector m_PageSelector;

    RectTransform m_ContentRect;
    RectTransform m_ViewportRect;
    List<RectTransform> m_Items = new List<RectTransform>();

    /// <summary>
    /// True from sending a request until UpdateContent handles the reply; while true, no pull
    /// request is sent.
    /// </summary>
    bool m_IsRequesting;
    //无更多列表数据
    bool m_IsListEnd;
    //需要重置和重新加载数据
    bool m_NeedReset;

    void Awake()
    {
        InitializeComponents();
        m_ItemTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Filled lazily so ClearItems can use the rects even before Awake; the viewport is taken to be
    /// the content's parent.
    /// </summary>
    void InitializeComponents()
    {
        if (m_ContentRect == null)
        {
            m_ContentRect = m_Content.GetComponent<RectTransform>();
        }
        if (m_ViewportRect == null)
        {
            m_ViewportRect = m_Content.parent.GetComponent<RectTransform>();
        }
    }

    void Update()
    {
        if (m_PageSelector != null)
        {
            if (m_NeedReset)
            {
                UpdatePageInfo();
                if (m_PageSelector.m_MaxPageNum > 0)
                {
                    // Indices are 1-based and inclusive: page 3 with 5 rows per page requests rows
                    // 11 to 15.
                    var startIndex = (m_PageSelector.m_CurrentPageIndex - 1) * m_ItemNumPerPage + 1;
                    var endIndex = startIndex + m_ItemNumPerPage - 1;
                    RequestPageContent(startIndex, endIndex);
                }
                // Cleared even when there are no pages, so each reset triggers at most one
                // request.
                m_NeedReset = false;
            }
        }
        else if (!m_IsRequesting && !m_IsListEnd)
        {
            // With content 2000 high, viewport 500 and threshold 1, contentTop is 1000, so a
            // request goes out once the content scrolls up past 1000. While the list is empty
            // contentTop is negative, so the first Update fetches the first batch.
            var contentTop = m_ContentRect.rect.height - m_ViewportRect.rect.height * (1.0f + m_PullThreshold);
            if (m_ContentRect.anchoredPosition.y > contentTop)
            {
                // The next m_PullCount rows, 1-based like the paged request.
                RequestPageContent(m_Items.Count + 1, m_Items.Count + m_PullCount);
            }
        }
    }

    public override void OnEnterUI()
    {
        LocalPlayerDatabase.OnFollowListChanged += ClearItems;
        LocalPlayerDatabase.OnPlayerInfoChanged += UpdatePageInfo;
        LocalPlayerDatabase.RefreshRelationCount();
    }

    public override void OnExitUI()
    {
        LocalPlayerDatabase.OnFollowListChanged -= ClearItems;
        LocalPlayerDatabase.OnPlayerInfoChanged -= UpdatePageInfo;
        ClearItems();
    }

    void RequestPageContent(int startIndex, int endIndex)
    {
        // With FollowType NONE nothing is sent and m_IsRequesting stays false.
        if (m_FollowType != GameMessages.FollowType.NONE)
        {
            var request = new GameMessages.HttpRequestFollowDetails();
            request.followType = (int)m_FollowType;
            request.startID = startIndex;
            request.endID = endIndex;
            m_IsRequesting = true;
            GameHttpManager.Inst.Send<GameMessages.HttpResponseFollowDetails>(request, UpdateContent);
        }
    }

    public void OnListVauleChange()
    {
        var viewportTop = m_ViewportRect.rect.height;
        for (var i = 0; i < m_Items.Count; i++)
        {
            // Adding the scroll position puts the row edges in viewport terms, where 0 is the top
            // and -viewportTop the bottom. A row is hidden when its lower edge is above the top or
            // its upper edge is below the bottom.
            var itemMinPosition = m_Items[i].offsetMin.y + m_ContentRect.anchoredPosition.y;
            var itemMaxPosition = m_Items[i].offsetMax.y + m_ContentRect.anchoredPosition.y;
            var overflow = itemMinPosition > 0f || itemMaxPosition < -viewportTop;

            ActiveItem(m_Items[i].gameObject, !overflow);
        }
    }

    void ActiveItem(GameObject item, bool enabled)
    {
        var background = item.transform.GetChild(0).gameObject;
        // Toggles only on a change, because this runs for every row on each call.
        if (background.activeSelf != enabled)
        {
            background.SetActive(enabled);
        }
    }

    void UpdateContent(GameMessages.HttpResponseFollowDetails response)
    {
        if (response.roleID == null)
        {
            return;
        }

        for (var i = 0; i < response.roleID.Length; i++)
        {
            var item = GameObject.Instantiate(m_ItemTemplate);
            int index;
            if (m_PageSelector != null)
            {
                // Paged rows are numbered from the page start, 0-based: page 2 with 5 rows per
                // page gives 5 to 9. Pulled rows continue from the current count.
                index = (m_PageSelector.m_CurrentPageIndex - 1) * m_ItemNumPerPage + i;
            }
            else
            {
                index = m_Items.Count;
            }
            item.GetComponent<SocialItem>().SetInfo(response, i, index, m_FollowType);
            item.gameObject.SetActive(true);
            item.gameObject.transform.SetParent(m_Content, false);
            m_Items.Add(item.GetComponent<RectTransform>());
        }

        // A batch shorter than m_PullCount is taken as the end of the list, and pulling stops
        // until ClearItems.
        if (response.roleID.Length < m_PullCount)
        {
            m_IsListEnd = true;
        }

        m_IsRequesting = false;
        Debug.Log(this.name + ":UpdateContent");
    }

    public void ClearItems()
    {
        InitializeComponents();
        m_IsListEnd = false;
        m_IsRequesting = false;
        m_NeedReset = true;
        m_ContentRect.anchoredPosition = Vector2.zero;

        for (var i = 0; i < m_Items.Count; i++)
        {
            GameObject.Destroy(m_Items[i].gameObject);
        }
        m_Items.Clear();
    }

    public void ResetPageIndex()
    {
        if (m_PageSelector != null)
        {
            m_PageSelector.SetPageNum(1, m_PageSelector.m_MaxPageNum);
        }
    }

    void UpdatePageInfo()
    {
        if (m_PageSelector != null)
        {
            var maxPageNum = 0;
            if (m_FollowType == GameMessages.FollowType.FOLLOW)
            {
                // Ceiling division: 12 follows at 5 per page gives (12 + 4) / 5 = 3 pages.
                maxPageNum = (LocalPlayerDatabase.PlayerInfo.followNum + m_ItemNumPerPage - 1) / m_ItemNumPerPage;
            }
            else if (m_FollowType == GameMessages.FollowType.FANS)
            {
                maxPageNum = (LocalPlayerDatabase.PlayerInfo.fansNum + m_ItemNumPerPage - 1) / m_ItemNumPerPage;
            }
            else
            {
                maxPageNum = 0;
            }

            m_PageSelector.SetPageNum(m_PageSelector.m_CurrentPageIndex, maxPageNum);
            // The selector is hidden when there are zero pages.
            m_PageSelector.gameObject.SetActive(maxPageNum > 0);
        }
    }

    public void OnClickSearch()
    {
        if (GameSettings.Inst.ValidateName(m_SearchAccountName.text))
        {
            ClearItems();
            // Marked as a request in flight, with no reset pending, so Update loads no follow rows
            // into the results.
            m_IsRequesting = true;
            m_NeedReset = false;
            var request = new GameMessages.HttpRequestSearchAccount();
            request.searchAccountName = m_SearchAccountName.text;
            GameHttpManager.Inst.Send<GameMessages.HttpResponseFollowDetails>(request, UpdateContent);
        }
    }
}

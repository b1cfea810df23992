/*
 * In LateUpdate, copies the target's offsets to its own RectTransform whenever the target's
 * transform reports hasChanged. Anchors are not copied, so both need the same anchors for the
 * rects to line up.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchRectTransform : MonoBehaviour
{
    public RectTransform m_Target;

    private RectTransform thisTransform;

    private void Awake()
    {
        thisTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        Match();
    }

    void Match()
    {
        // Nothing here clears hasChanged, so once it is set the copy repeats until other code
        // resets it.
        if (m_Target.transform.hasChanged)
        {
            thisTransform.offsetMin = m_Target.offsetMin;
            thisTransform.offsetMax = m_Target.offsetMax;
        }
    }
}

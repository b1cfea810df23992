/*
 * On destroy, kills any DOTween tweens whose target is this object's CanvasGroup, RectTransform or
 * transform, so no tween keeps running against the destroyed object. Components missing in Awake
 * are skipped.
 */
using UnityEngine;
using DG.Tweening;

public class UIAutoDestoryTweens : MonoBehaviour {
    private CanvasGroup  mCanvasGroup;
    private RectTransform mRect;

    void Awake()
    {
        mCanvasGroup = GetComponent<CanvasGroup>();
        mRect        = GetComponent<RectTransform>();
    }

    void OnDestroy()
    {
        if (mCanvasGroup != null)
        {
            mCanvasGroup.DOKill();
        }
        if (mRect != null)
        {
            mRect.DOKill();
        }
        this.transform.DOKill();
    }

}

/*
 * Polls the local player's kill counts every frame and rewrites a text only when its count
 * changes. A change in total kills also plays a pulse: the text turns green, scales up to 2 over
 * 0.25 s, scales back to 1 over 0.25 s after a 0.12 s delay, then turns white again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InGameKillUI : MonoBehaviour
{
    public Text m_TotalKill;
    public Text m_ContinuousKill;

    private int m_CachedTotalKill = 0;
    private int m_CachedContinousKill = 0;

    void Update()
    {
        // While there is no local player, the texts and cached counts stay as they were.
        if (InGameScene.Inst.LocalSlither != null)
        {
            int continuousKill = InGameScene.Inst.LocalSlither.KillCount;
            if (continuousKill != m_CachedContinousKill)
            {
                m_ContinuousKill.text = string.Format(Localization.ContinuousKill, continuousKill);
                m_CachedContinousKill = continuousKill;
            }

            int totalKill = InGameScene.Inst.LocalSlither.GetTotalKill;
            if (totalKill != m_CachedTotalKill)
            {
                m_TotalKill.text = string.Format(Localization.TotalKill, totalKill);
                m_CachedTotalKill = totalKill;

                this.TweenTotalKill();
            }
        }
    }


    void TweenTotalKill()
    {
        m_TotalKill.color = Color.green;

        m_TotalKill.transform.DOScale(2f, 0.25f).SetEase(Ease.InBack)
            .OnComplete(() =>
            {
                m_TotalKill.transform.DOScale(1f, 0.25f).SetDelay(0.12f)
                .OnComplete(() =>
                {
                    m_TotalKill.color = Color.white;
                });
            });
    }
}

/*
 * A counter for one sender's flowers that counts gifts up to five directly and plays a scale pulse
 * for each gift past that. AddNum restarts the RemoveSelf timer, so the item disappears
 * m_RemoveTime seconds after its last gift. Update starts the DoTween chain when gifts are
 * pending, and tweenLock keeps a second chain from starting.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InGameFlowerItem : MonoBehaviour
{
    public uint m_ID = 0;
    public string m_SenderName = string.Empty;
    public int m_Num = 0;
    public Text m_NameText;
    public Text m_NumText;
    public float m_RemoveTime = 5f;
    Tweener tw;

    int addNum = 0;
    bool tweenLock = false;

    public void Show()
    {
        this.gameObject.SetActive(true);
        this.m_NameText.text = this.m_SenderName;

        // Up to five the count is written directly; from five on AddNum queues gifts in addNum and
        // the scale tween counts them up.
        if (this.m_Num <= 5)
        {
            this.m_NumText.text = this.m_Num.ToString();
        }

        this.Invoke("RemoveSelf", m_RemoveTime);
    }

    public void AddNum()
    {
        this.CancelInvoke("RemoveSelf");
        this.Invoke("RemoveSelf", m_RemoveTime);

        if (this.m_Num >= 5)
        {
            // Pending gifts are not shown until DoTween adds them one at a time.
            ++this.addNum;
        }
        else
        {
            ++this.m_Num;
        }
    }

    void DoTween()
    {
        if (this.addNum <= 0)
        {
            // Releasing the lock lets Update start a new chain when more gifts arrive.
            this.tweenLock = false;
            return;
        }

        if (null != tw && tw.IsPlaying())
        {
            return;
        }

        // Each round takes 0.25 s up to scale 3, bumps the count, takes 0.25 s back, then
        // recurses: with m_Num 5 and three gifts pending, the text reads 6, 7, 8 over 1.5 s.
        tw = this.m_NumText.transform.DOScale(3f, 0.25f).SetEase(Ease.InBack)
            .OnComplete(() =>
            {
                this.m_NumText.text = (++this.m_Num).ToString();
                this.m_NumText.transform.DOScale(1f, 0.25f)
                .OnComplete(() =>
                {
                    --this.addNum;
                    this.DoTween();
                });
            });
    }

    void Update()
    {
        if (this.addNum > 0 && !this.tweenLock)
        {
            this.tweenLock = true;
            this.DoTween();
        }
    }

    void OnDisable()
    {
        if (null != tw)
        {
            tw.Kill();
        }
    }

    public void InitData(uint id, string name, int num)
    {
        this.m_ID = id;
        this.m_SenderName = name;
        this.m_Num = num;
    }

    public void RemoveSelf()
    {
        // The panel forgets this item before it is destroyed.
        InGameFlowerPanel.Inst.ClearFlowerItem(m_ID);
        this.CancelInvoke("RemoveSelf");
        GameObject.Destroy(this.gameObject);
    }
}

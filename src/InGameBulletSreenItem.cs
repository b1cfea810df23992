/*
 * Scrolls its rect left at m_Speed pixels per second and destroys itself once its right edge
 * passes x 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameBulletSreenItem : MonoBehaviour
{
    public float m_Speed = 500f;

    private RectTransform m_ItemRect;
    void Start()
    {
        this.m_ItemRect = this.transform.GetComponent<RectTransform>();
    }

    void Update()
    {
        // An item 300 wide that starts at x 800 is destroyed after about 1100 / 500 = 2.2 s.
        if (this.m_ItemRect.anchoredPosition.x + this.m_ItemRect.rect.width >= 0)
        {
            float length = m_Speed * Time.deltaTime;
            this.m_ItemRect.anchoredPosition -= new Vector2(length, 0);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}

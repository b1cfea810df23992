/*
 * Queues witness word messages as they arrive and turns at most one into a scrolling text item
 * every m_ShowTimeInterval seconds. Each item is a copy of the inactive template placed at the
 * right edge of this rect, and from then on InGameBulletSreenItem moves and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InGameBulletScreenArea : GameNetBehaviour
{
    public GameObject m_InGameBulletSreenItem;

    public float m_ShowTimeInterval = 2.0f;

    private RectTransform m_BulletScreenRect;

    private Queue<GameMessages.RpcWitnessWords> witnessMsgQueue = new Queue<GameMessages.RpcWitnessWords>();
    void Start()
    {
        this.m_InGameBulletSreenItem.SetActive(false);
        this.m_BulletScreenRect = this.GetComponent<RectTransform>();
        // The repeat rate is read once here, so later changes to m_ShowTimeInterval do not alter
        // it.
        InvokeRepeating("ShowMsg", 0f, m_ShowTimeInterval);
    }

    void ShowMsg()
    {
        if (this.witnessMsgQueue.Count > 0) {
            GameMessages.RpcWitnessWords msg = this.witnessMsgQueue.Dequeue();
            if (null != m_InGameBulletSreenItem)
            {
                var item = Object.Instantiate(m_InGameBulletSreenItem);

                var rect = m_BulletScreenRect.rect;

                item.SetActive(true);
                item.transform.SetParent(this.transform, false);

                float height = 0;
                if (GameRuntimeMP.WitnessMode)
                {
                    // In witness mode items start at the top edge, otherwise at y 0.
                    height = rect.height;
                }

                item.GetComponent<RectTransform>().anchoredPosition = new Vector2(rect.width, height);     // 起点是 rect.height

                // The table entry for the word ID supplies a format string, and the sender's name
                // fills its {0}.
                string msgOther = string.Format(LocalResources.BulletScreenTable.Get(msg.wordID).ContentOther, msg.name);
                item.transform.GetComponentInChildren<Text>().text = msgOther;
            }
        }        
    }

    public override void OnRpcWitnessWords(GameMessages.RpcWitnessWords msg)
    {
        this.witnessMsgQueue.Enqueue(msg);
    }
}
